// Stand-in for the JelloPhysics soft-body library: Body (a polygon of point masses).
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace JelloPhysics
{
    /// <summary>
    /// A body: one point mass per vertex of its ClosedShape, whose outline is the polygon through
    /// those points in order. A body of infinite mass per point, or a kinematic one, is never
    /// moved by the world. The constructor adds the body to the world.
    /// </summary>
    public class Body
    {
        protected ClosedShape mBaseShape;
        protected List<PointMass> mPointMasses = new List<PointMass>();
        protected bool mKinematic;
        protected Vector2 mScale = Vector2.One;

        /// <summary>Whatever the owner wants to find again from a collision callback.</summary>
        public object ObjectTag;

        /// <summary>Material index from World.addMaterial; 0 by default.</summary>
        public int Material;

        /// <summary>False takes the body out of all collisions; it still moves.</summary>
        public bool CollisionEnabled = true;

        /// <summary>Set by World.update when another body went deeper into this one than
        /// World.PenetrationThreshold; cleared by World.ClearPenetratedFlags.</summary>
        public bool Penetrated;

        /// <summary>Each step every point's velocity is multiplied by this.</summary>
        public float VelocityDamping = 0.999f;

        // Bounding box of the points, refreshed by the world before collision tests.
        internal Vector2 mBoxMin;
        internal Vector2 mBoxMax;

        public Body(World w, ClosedShape shape, float massPerPoint, Vector2 position,
            float angleInRadians, Vector2 scale, bool kinematic)
        {
            mBaseShape = shape;
            mKinematic = kinematic;
            for (int i = 0; i < shape.Vertices.Count; i++)
            {
                mPointMasses.Add(new PointMass(massPerPoint, Vector2.Zero));
            }
            setPositionAngle(position, angleInRadians, scale);
            w.addBody(this);
        }

        /// <summary>True when the world never moves this body.</summary>
        public bool IsStatic
        {
            get
            {
                if (mKinematic)
                {
                    return true;
                }
                for (int i = 0; i < mPointMasses.Count; i++)
                {
                    if (!float.IsPositiveInfinity(mPointMasses[i].Mass))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public int PointMassCount
        {
            get { return mPointMasses.Count; }
        }

        public PointMass getPointMass(int index)
        {
            return mPointMasses[index];
        }

        /// <summary>The average of the point positions.</summary>
        public Vector2 DerivedPosition
        {
            get
            {
                Vector2 sum = Vector2.Zero;
                for (int i = 0; i < mPointMasses.Count; i++)
                {
                    sum += mPointMasses[i].Position;
                }
                return mPointMasses.Count > 0 ? sum / mPointMasses.Count : sum;
            }
        }

        /// <summary>The average of the point velocities.</summary>
        public Vector2 DerivedVelocity
        {
            get
            {
                Vector2 sum = Vector2.Zero;
                for (int i = 0; i < mPointMasses.Count; i++)
                {
                    sum += mPointMasses[i].Velocity;
                }
                return mPointMasses.Count > 0 ? sum / mPointMasses.Count : sum;
            }
        }

        /// <summary>
        /// Puts every point at its shape vertex, scaled, turned and moved to pos, and stops it.
        /// </summary>
        public void setPositionAngle(Vector2 pos, float angleInRadians, Vector2 scale)
        {
            mScale = scale;
            Vector2[] placed = mBaseShape.transformVertices(pos, angleInRadians, scale);
            for (int i = 0; i < mPointMasses.Count; i++)
            {
                mPointMasses[i].Position = placed[i];
                mPointMasses[i].Velocity = Vector2.Zero;
            }
        }

        /// <summary>Adds force to every point of the body.</summary>
        public void addGlobalForce(ref Vector2 force)
        {
            for (int i = 0; i < mPointMasses.Count; i++)
            {
                mPointMasses[i].Force += force;
            }
        }

        /// <summary>Adds this body's own internal forces to its points (none for a plain body).</summary>
        internal virtual void accumulateInternalForces()
        {
        }

        /// <summary>Moves the points by their forces over elapsed seconds, damps, clears forces.</summary>
        internal void integrate(float elapsed)
        {
            for (int i = 0; i < mPointMasses.Count; i++)
            {
                PointMass pm = mPointMasses[i];
                if (!mKinematic && !float.IsPositiveInfinity(pm.Mass))
                {
                    pm.Velocity += pm.Force * (elapsed / pm.Mass);
                    pm.Velocity *= VelocityDamping;
                    pm.Position += pm.Velocity * elapsed;
                }
                pm.Force = Vector2.Zero;
            }
        }

        internal void updateBox()
        {
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            for (int i = 0; i < mPointMasses.Count; i++)
            {
                min = Vector2.Min(min, mPointMasses[i].Position);
                max = Vector2.Max(max, mPointMasses[i].Position);
            }
            mBoxMin = min;
            mBoxMax = max;
        }

        /// <summary>Even-odd test: is pt inside the polygon through the points?</summary>
        internal bool contains(Vector2 pt)
        {
            if (pt.X < mBoxMin.X || pt.X > mBoxMax.X || pt.Y < mBoxMin.Y || pt.Y > mBoxMax.Y)
            {
                return false;
            }
            bool inside = false;
            int count = mPointMasses.Count;
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                Vector2 a = mPointMasses[i].Position;
                Vector2 b = mPointMasses[j].Position;
                if ((a.Y > pt.Y) != (b.Y > pt.Y)
                    && pt.X < (b.X - a.X) * (pt.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>Twice the signed area of the polygon (positive when anticlockwise).</summary>
        internal float signedArea2()
        {
            float sum = 0.0f;
            int count = mPointMasses.Count;
            for (int i = 0; i < count; i++)
            {
                Vector2 a = mPointMasses[i].Position;
                Vector2 b = mPointMasses[(i + 1) % count].Position;
                sum += a.X * b.Y - b.X * a.Y;
            }
            return sum;
        }
    }
}
