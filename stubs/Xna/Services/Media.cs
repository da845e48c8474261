// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Media (the game names the namespace but calls nothing in it).
namespace Microsoft.Xna.Framework.Media
{
    // A namespace reaches other assemblies only through a type declared in it.
    internal static class NamespaceMarker
    {
    }
}
