// Stand-in for the JelloPhysics soft-body library: ClosedShape (a polygon outline in local space).
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace JelloPhysics
{
    /// <summary>
    /// The outline of a body: a closed polygon of vertices in local space. Build it with begin,
    /// addVertex for each corner in order, then finish.
    /// </summary>
    public class ClosedShape
    {
        private List<Vector2> mVertices = new List<Vector2>();

        /// <summary>The local vertices, in the order they were added.</summary>
        public List<Vector2> Vertices
        {
            get { return mVertices; }
        }

        /// <summary>Starts a new outline, dropping any vertices added before.</summary>
        public void begin()
        {
            mVertices.Clear();
        }

        /// <summary>Adds the next vertex of the outline; returns its index.</summary>
        public int addVertex(Vector2 vert)
        {
            mVertices.Add(vert);
            return mVertices.Count - 1;
        }

        /// <summary>Ends the outline and moves its centroid to the local origin.</summary>
        public void finish()
        {
            finish(true);
        }

        /// <summary>
        /// Ends the outline. With recenter true the vertices are moved so that their average
        /// lies at the local origin; with false they are kept exactly as given.
        /// </summary>
        public void finish(bool recenter)
        {
            if (!recenter || mVertices.Count == 0)
            {
                return;
            }

            Vector2 center = Vector2.Zero;
            for (int i = 0; i < mVertices.Count; i++)
            {
                center += mVertices[i];
            }
            center /= mVertices.Count;

            for (int i = 0; i < mVertices.Count; i++)
            {
                mVertices[i] -= center;
            }
        }

        /// <summary>
        /// The outline scaled, then turned by angleInRadians (anticlockwise), then moved to
        /// worldPos.
        /// </summary>
        public Vector2[] transformVertices(Vector2 worldPos, float angleInRadians, Vector2 scale)
        {
            float c = (float)System.Math.Cos(angleInRadians);
            float s = (float)System.Math.Sin(angleInRadians);
            Vector2[] result = new Vector2[mVertices.Count];
            for (int i = 0; i < mVertices.Count; i++)
            {
                float x = mVertices[i].X * scale.X;
                float y = mVertices[i].Y * scale.Y;
                result[i] = new Vector2(worldPos.X + x * c - y * s, worldPos.Y + x * s + y * c);
            }
            return result;
        }
    }
}
