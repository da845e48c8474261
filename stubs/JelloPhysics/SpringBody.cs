// Stand-in for the JelloPhysics soft-body library: SpringBody (a body held in shape by springs).
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace JelloPhysics
{
    /// <summary>
    /// A body whose outline is kept by a damped spring along every edge, plus any internal
    /// springs added between two of its points. Each spring's rest length is the distance between
    /// its points when the spring is made. Shape matching also pulls every point towards where
    /// the undeformed shape would put it, at the body's present centre and best-fit angle, with
    /// the constructor's spring constants.
    /// </summary>
    public class SpringBody : Body
    {
        private class Spring
        {
            public int PointA;
            public int PointB;
            public float RestLength;
            public float K;
            public float Damping;
        }

        private List<Spring> mEdgeSprings = new List<Spring>();
        private List<Spring> mInternalSprings = new List<Spring>();
        private float mShapeSpringK;
        private float mShapeSpringDamp;

        public SpringBody(World w, ClosedShape shape, float massPerPoint, float edgeSpringK,
            float edgeSpringDamp, Vector2 position, float angleInRadians, Vector2 scale,
            bool kinematic)
            : base(w, shape, massPerPoint, position, angleInRadians, scale, kinematic)
        {
            mShapeSpringK = edgeSpringK;
            mShapeSpringDamp = edgeSpringDamp;
            int count = mPointMasses.Count;
            for (int i = 0; i < count; i++)
            {
                mEdgeSprings.Add(makeSpring(i, (i + 1) % count, edgeSpringK, edgeSpringDamp));
            }
        }

        /// <summary>Sets the stiffness and damping of every edge spring.</summary>
        public void setEdgeSpringConstants(float edgeSpringK, float edgeSpringDamp)
        {
            for (int i = 0; i < mEdgeSprings.Count; i++)
            {
                mEdgeSprings[i].K = edgeSpringK;
                mEdgeSprings[i].Damping = edgeSpringDamp;
            }
        }

        /// <summary>Adds a spring between points pointA and pointB at their present distance.</summary>
        public void addInternalSpring(int pointA, int pointB, float springK, float damping)
        {
            mInternalSprings.Add(makeSpring(pointA, pointB, springK, damping));
        }

        private Spring makeSpring(int pointA, int pointB, float k, float damping)
        {
            Spring s = new Spring();
            s.PointA = pointA;
            s.PointB = pointB;
            s.RestLength = (mPointMasses[pointA].Position - mPointMasses[pointB].Position).Length();
            s.K = k;
            s.Damping = damping;
            return s;
        }

        internal override void accumulateInternalForces()
        {
            applySprings(mEdgeSprings);
            applySprings(mInternalSprings);
            applyShapeMatching();
        }

        private void applyShapeMatching()
        {
            int count = mPointMasses.Count;
            if (count == 0 || mShapeSpringK == 0.0f)
            {
                return;
            }

            // Local shape (scaled, centred on its own average) and the present centre and speed.
            List<Vector2> verts = mBaseShape.Vertices;
            Vector2 localCenter = Vector2.Zero;
            for (int i = 0; i < count; i++)
            {
                localCenter += verts[i] * mScale;
            }
            localCenter /= count;
            Vector2 center = DerivedPosition;
            Vector2 velocity = DerivedVelocity;

            // Best-fit angle: the rotation that best lines the local shape up with the points.
            float dotSum = 0.0f;
            float crossSum = 0.0f;
            for (int i = 0; i < count; i++)
            {
                Vector2 r = verts[i] * mScale - localCenter;
                Vector2 q = mPointMasses[i].Position - center;
                dotSum += r.X * q.X + r.Y * q.Y;
                crossSum += r.X * q.Y - r.Y * q.X;
            }
            float angle = (float)System.Math.Atan2(crossSum, dotSum);
            float c = (float)System.Math.Cos(angle);
            float s = (float)System.Math.Sin(angle);

            for (int i = 0; i < count; i++)
            {
                Vector2 r = verts[i] * mScale - localCenter;
                Vector2 target = new Vector2(center.X + r.X * c - r.Y * s, center.Y + r.X * s + r.Y * c);
                PointMass pm = mPointMasses[i];
                pm.Force += (target - pm.Position) * mShapeSpringK - (pm.Velocity - velocity) * mShapeSpringDamp;
            }
        }

        // Hooke's law along the spring plus damping of the points' relative speed along it.
        private void applySprings(List<Spring> springs)
        {
            for (int i = 0; i < springs.Count; i++)
            {
                Spring s = springs[i];
                PointMass a = mPointMasses[s.PointA];
                PointMass b = mPointMasses[s.PointB];
                Vector2 delta = a.Position - b.Position;
                float dist = delta.Length();
                if (dist < 1e-6f)
                {
                    continue;
                }
                Vector2 dir = delta / dist;
                float relSpeed = Vector2.Dot(a.Velocity - b.Velocity, dir);
                float magnitude = (dist - s.RestLength) * s.K + relSpeed * s.Damping;
                Vector2 force = dir * magnitude;
                a.Force -= force;
                b.Force += force;
            }
        }
    }
}
