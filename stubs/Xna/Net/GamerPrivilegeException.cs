// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.GamerServices.GamerPrivilegeException (thrown by network calls).
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException()
        {
        }

        public GamerPrivilegeException(string message) : base(message)
        {
        }
    }
}
