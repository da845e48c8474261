// Stand-in for the JelloPhysics soft-body library: World (steps bodies and resolves collisions).
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JelloPhysics
{
    /// <summary>
    /// Decides whether a collision between two materials is resolved. bodyA's point bodyApm is
    /// inside bodyB, nearest to bodyB's edge from point bodyBpm1 to bodyBpm2; hitPt is the nearest
    /// point on that edge and normalVel the speed of the point relative to the edge along the
    /// edge's outward normal (negative while it moves in). Return true to push the two apart.
    /// </summary>
    public delegate bool CollisionFilter(Body bodyA, int bodyApm, Body bodyB, int bodyBpm1,
        int bodyBpm2, Vector2 hitPt, float normalVel);

    /// <summary>
    /// Holds the bodies and steps them. Each update applies spring forces and the forces put on
    /// the points, moves and damps the points, then pushes apart every point found inside another
    /// body's polygon and keeps all points inside the world limits.
    /// </summary>
    public class World
    {
        private List<Body> mBodies = new List<Body>();

        // Material 0 is the one every body starts with; addMaterial hands out 1, 2, ...
        private int mMaterialCount = 1;
        private bool[,] mCollide = new bool[1, 1] { { true } };
        private CollisionFilter[,] mFilters = new CollisionFilter[1, 1];

        private Vector2 mWorldMin = new Vector2(-20.0f, -20.0f);
        private Vector2 mWorldMax = new Vector2(20.0f, 20.0f);

        /// <summary>A body pushed deeper than this into another is flagged Penetrated.</summary>
        public float PenetrationThreshold = 0.3f;

        internal void addBody(Body b)
        {
            if (!mBodies.Contains(b))
            {
                mBodies.Add(b);
            }
        }

        public void removeBody(Body b)
        {
            mBodies.Remove(b);
        }

        public void removeAllBodies()
        {
            mBodies.Clear();
        }

        /// <summary>Makes a new material that collides with every other; returns its index.</summary>
        public int addMaterial()
        {
            int count = mMaterialCount + 1;
            bool[,] collide = new bool[count, count];
            CollisionFilter[,] filters = new CollisionFilter[count, count];
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < count; j++)
                {
                    bool old = i < mMaterialCount && j < mMaterialCount;
                    collide[i, j] = old ? mCollide[i, j] : true;
                    filters[i, j] = old ? mFilters[i, j] : null;
                }
            }
            mCollide = collide;
            mFilters = filters;
            mMaterialCount = count;
            return count - 1;
        }

        public void setMaterialPairCollide(int a, int b, bool collide)
        {
            mCollide[a, b] = collide;
            mCollide[b, a] = collide;
        }

        public void setMaterialPairFilterCallback(int a, int b, CollisionFilter filter)
        {
            mFilters[a, b] = filter;
            mFilters[b, a] = filter;
        }

        /// <summary>No moving point may leave the box from min to max.</summary>
        public void setWorldLimits(Vector2 min, Vector2 max)
        {
            mWorldMin = min;
            mWorldMax = max;
        }

        public void ClearPenetratedFlags()
        {
            for (int i = 0; i < mBodies.Count; i++)
            {
                mBodies[i].Penetrated = false;
            }
        }

        /// <summary>Debug outline drawing; this stand-in draws nothing.</summary>
        public void debugDrawAllBodies(GraphicsDevice device, Effect effect, bool drawAABBs)
        {
        }

        /// <summary>Advances the world by elapsed seconds.</summary>
        public void update(float elapsed)
        {
            for (int i = 0; i < mBodies.Count; i++)
            {
                mBodies[i].accumulateInternalForces();
            }
            for (int i = 0; i < mBodies.Count; i++)
            {
                mBodies[i].integrate(elapsed);
                mBodies[i].updateBox();
            }

            for (int i = 0; i < mBodies.Count; i++)
            {
                for (int j = i + 1; j < mBodies.Count; j++)
                {
                    Body a = mBodies[i];
                    Body b = mBodies[j];
                    if (!a.CollisionEnabled || !b.CollisionEnabled || (a.IsStatic && b.IsStatic))
                    {
                        continue;
                    }
                    if (!mCollide[a.Material, b.Material])
                    {
                        continue;
                    }
                    if (a.mBoxMax.X < b.mBoxMin.X || b.mBoxMax.X < a.mBoxMin.X
                        || a.mBoxMax.Y < b.mBoxMin.Y || b.mBoxMax.Y < a.mBoxMin.Y)
                    {
                        continue;
                    }
                    CollisionFilter filter = mFilters[a.Material, b.Material];
                    collidePoints(a, b, filter);
                    collidePoints(b, a, filter);
                }
            }

            for (int i = 0; i < mBodies.Count; i++)
            {
                keepInsideLimits(mBodies[i]);
            }
        }

        private static float inverseMass(Body b, PointMass pm)
        {
            if (b.IsStatic || float.IsPositiveInfinity(pm.Mass))
            {
                return 0.0f;
            }
            return 1.0f / pm.Mass;
        }

        // Pushes each point of a that lies inside b out through b's nearest edge.
        private void collidePoints(Body a, Body b, CollisionFilter filter)
        {
            int countB = b.PointMassCount;
            bool anticlockwise = b.signedArea2() > 0.0f;
            for (int i = 0; i < a.PointMassCount; i++)
            {
                PointMass pa = a.getPointMass(i);
                if (!b.contains(pa.Position))
                {
                    continue;
                }

                // Nearest point on b's outline.
                int edge = -1;
                float bestDistSq = float.MaxValue;
                float bestT = 0.0f;
                Vector2 bestHit = Vector2.Zero;
                for (int e = 0; e < countB; e++)
                {
                    Vector2 p1 = b.getPointMass(e).Position;
                    Vector2 p2 = b.getPointMass((e + 1) % countB).Position;
                    Vector2 along = p2 - p1;
                    float lenSq = along.LengthSquared();
                    if (lenSq < 1e-12f)
                    {
                        continue;
                    }
                    float t = MathHelper.Clamp(Vector2.Dot(pa.Position - p1, along) / lenSq, 0.0f, 1.0f);
                    Vector2 hit = p1 + along * t;
                    float distSq = (pa.Position - hit).LengthSquared();
                    if (distSq < bestDistSq)
                    {
                        bestDistSq = distSq;
                        edge = e;
                        bestT = t;
                        bestHit = hit;
                    }
                }
                if (edge < 0)
                {
                    continue;
                }

                int edge2 = (edge + 1) % countB;
                PointMass pb1 = b.getPointMass(edge);
                PointMass pb2 = b.getPointMass(edge2);
                float depth = (float)System.Math.Sqrt(bestDistSq);
                Vector2 normal;
                if (depth > 1e-6f)
                {
                    normal = (bestHit - pa.Position) / depth;
                }
                else
                {
                    Vector2 along = pb2.Position - pb1.Position;
                    normal = anticlockwise ? new Vector2(along.Y, -along.X) : new Vector2(-along.Y, along.X);
                    normal.Normalize();
                }

                float w1 = 1.0f - bestT;
                float w2 = bestT;
                Vector2 edgeVel = pb1.Velocity * w1 + pb2.Velocity * w2;
                float normalVel = Vector2.Dot(pa.Velocity - edgeVel, normal);

                if (filter != null && !filter(a, i, b, edge, edge2, bestHit, normalVel))
                {
                    continue;
                }

                if (depth > PenetrationThreshold)
                {
                    a.Penetrated = true;
                    b.Penetrated = true;
                }

                // Mass-weighted split of the push between the point and the edge's two ends.
                float invA = inverseMass(a, pa);
                float invB1 = inverseMass(b, pb1) * w1;
                float invB2 = inverseMass(b, pb2) * w2;
                float total = invA + invB1 * w1 + invB2 * w2;
                if (total <= 0.0f)
                {
                    continue;
                }

                pa.Position += normal * (depth * invA / total);
                pb1.Position -= normal * (depth * invB1 / total);
                pb2.Position -= normal * (depth * invB2 / total);

                // Remove the approaching part of the relative speed (no bounce).
                if (normalVel < 0.0f)
                {
                    float impulse = -normalVel / total;
                    pa.Velocity += normal * (impulse * invA);
                    pb1.Velocity -= normal * (impulse * invB1);
                    pb2.Velocity -= normal * (impulse * invB2);
                }
            }
        }

        private void keepInsideLimits(Body b)
        {
            if (b.IsStatic)
            {
                return;
            }
            for (int i = 0; i < b.PointMassCount; i++)
            {
                PointMass pm = b.getPointMass(i);
                if (pm.Position.X < mWorldMin.X)
                {
                    pm.Position.X = mWorldMin.X;
                    pm.Velocity.X = System.Math.Max(pm.Velocity.X, 0.0f);
                }
                else if (pm.Position.X > mWorldMax.X)
                {
                    pm.Position.X = mWorldMax.X;
                    pm.Velocity.X = System.Math.Min(pm.Velocity.X, 0.0f);
                }
                if (pm.Position.Y < mWorldMin.Y)
                {
                    pm.Position.Y = mWorldMin.Y;
                    pm.Velocity.Y = System.Math.Max(pm.Velocity.Y, 0.0f);
                }
                else if (pm.Position.Y > mWorldMax.Y)
                {
                    pm.Position.Y = mWorldMax.Y;
                    pm.Velocity.Y = System.Math.Min(pm.Velocity.Y, 0.0f);
                }
            }
        }
    }
}
