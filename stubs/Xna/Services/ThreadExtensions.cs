// Stand-in for XNA Game Studio 3.1 on the Xbox 360: Thread.SetProcessorAffinity (does nothing here).
using System.Threading;

namespace Microsoft.Xna.Framework
{
    public static class ThreadExtensions
    {
        /// <summary>
        /// The Xbox pins a thread to hardware threads; a desktop leaves scheduling to the system.
        /// </summary>
        public static void SetProcessorAffinity(this Thread thread, params int[] processorIds)
        {
        }
    }
}
