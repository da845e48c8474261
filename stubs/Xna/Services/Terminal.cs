// Stand-in for XNA Game Studio 3.1: the terminal that replaces the pads and the Guide's dialogs (standard input).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Reads standard input one line at a time for the pads, the keyboard and the Guide's dialogs.
    /// </summary>
    internal static class Terminal
    {
        private static readonly object sLock = new object();
        private static bool sEnded;

        /// <summary>
        /// Returns the next line of standard input, or null once input has ended.
        /// </summary>
        internal static string ReadLine()
        {
            lock (sLock)
            {
                if (sEnded)
                {
                    return null;
                }
                string line = Console.In.ReadLine();
                if (line == null)
                {
                    sEnded = true;
                    return null;
                }
                return line.TrimEnd('\r');
            }
        }
    }
}
