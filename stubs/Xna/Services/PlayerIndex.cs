// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.PlayerIndex.
namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3
    }
}
