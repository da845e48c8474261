// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Plane, Ray, ContainmentType, PlaneIntersectionType.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    public enum ContainmentType
    {
        Disjoint,
        Contains,
        Intersects
    }

    public enum PlaneIntersectionType
    {
        Front,
        Back,
        Intersecting
    }

    /// <summary>The points p with Normal . p + D = 0; Front is the side the normal points to.</summary>
    [Serializable]
    public struct Plane : IEquatable<Plane>
    {
        public Vector3 Normal;
        public float D;

        public Plane(float a, float b, float c, float d)
        {
            Normal = new Vector3(a, b, c);
            D = d;
        }

        public Plane(Vector3 normal, float d)
        {
            Normal = normal;
            D = d;
        }

        public Plane(Vector4 value)
        {
            Normal = new Vector3(value.X, value.Y, value.Z);
            D = value.W;
        }

        public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            Normal = Vector3.Normalize(Vector3.Cross(point2 - point1, point3 - point1));
            D = -Vector3.Dot(Normal, point1);
        }

        public void Normalize()
        {
            // This stub always rescales, even when Normal already has unit length; XNA's
            // Plane.Normalize leaves the plane untouched when the squared length of Normal is
            // already within about 1.2e-7 of one.
            float inv = 1.0f / Normal.Length();
            Normal *= inv;
            D *= inv;
        }

        public static Plane Normalize(Plane value)
        {
            value.Normalize();
            return value;
        }

        public float Dot(Vector4 value)
        {
            return Normal.X * value.X + Normal.Y * value.Y + Normal.Z * value.Z + D * value.W;
        }

        public float DotCoordinate(Vector3 value)
        {
            return Vector3.Dot(Normal, value) + D;
        }

        public float DotNormal(Vector3 value)
        {
            return Vector3.Dot(Normal, value);
        }

        public PlaneIntersectionType Intersects(BoundingBox box)
        {
            return box.Intersects(this);
        }

        public PlaneIntersectionType Intersects(BoundingSphere sphere)
        {
            return sphere.Intersects(this);
        }

        public static bool operator ==(Plane lhs, Plane rhs)
        {
            return lhs.Normal == rhs.Normal && lhs.D == rhs.D;
        }

        public static bool operator !=(Plane lhs, Plane rhs)
        {
            return !(lhs == rhs);
        }

        public bool Equals(Plane other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Plane && this == (Plane)obj;
        }

        public override int GetHashCode()
        {
            return Normal.GetHashCode() + D.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{Normal:{0} D:{1}}}", Normal, D.ToString(CultureInfo.CurrentCulture));
        }
    }

    [Serializable]
    public struct Ray : IEquatable<Ray>
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }

        /// <summary>Distance along the ray, in units of Direction's length; null when the plane is behind or parallel.</summary>
        public float? Intersects(Plane plane)
        {
            float den = Vector3.Dot(plane.Normal, Direction);
            if (Math.Abs(den) < 1e-05f)
            {
                return null;
            }
            float t = (-plane.D - Vector3.Dot(plane.Normal, Position)) / den;
            if (t < 0.0f)
            {
                if (t < -1e-05f)
                {
                    return null;
                }
                t = 0.0f;
            }
            return t;
        }

        public float? Intersects(BoundingSphere sphere)
        {
            Vector3 toCentre = sphere.Center - Position;
            float distSq = toCentre.LengthSquared();
            float rSq = sphere.Radius * sphere.Radius;
            if (distSq <= rSq)
            {
                return 0.0f;
            }
            float along = Vector3.Dot(toCentre, Direction);
            if (along < 0.0f)
            {
                return null;
            }
            // Dividing by Direction's squared length makes the result a parameter t along any
            // Direction, so the hit point is Position + t * Direction. XNA's Ray does this sum as
            // if Direction had unit length, so the two give the same distance only for a unit
            // Direction.
            float dirSq = Direction.LengthSquared();
            float offSq = distSq - along * along / dirSq;
            if (offSq > rSq)
            {
                return null;
            }
            // Solve |Position + t Direction - Center|^2 = r^2 for the nearer root.
            float t = (along - (float)Math.Sqrt((rSq - offSq) * dirSq)) / dirSq;
            return t;
        }

        public float? Intersects(BoundingBox box)
        {
            float tMin = 0.0f;
            float tMax = float.MaxValue;
            if (!Slab(Position.X, Direction.X, box.Min.X, box.Max.X, ref tMin, ref tMax)
                || !Slab(Position.Y, Direction.Y, box.Min.Y, box.Max.Y, ref tMin, ref tMax)
                || !Slab(Position.Z, Direction.Z, box.Min.Z, box.Max.Z, ref tMin, ref tMax))
            {
                return null;
            }
            return tMin;
        }

        private static bool Slab(float pos, float dir, float min, float max, ref float tMin, ref float tMax)
        {
            if (Math.Abs(dir) < 1e-06f)
            {
                return pos >= min && pos <= max;
            }
            float t1 = (min - pos) / dir;
            float t2 = (max - pos) / dir;
            if (t1 > t2)
            {
                float t = t1;
                t1 = t2;
                t2 = t;
            }
            tMin = Math.Max(tMin, t1);
            tMax = Math.Min(tMax, t2);
            return tMin <= tMax;
        }

        public float? Intersects(BoundingFrustum frustum)
        {
            return frustum.Intersects(this);
        }

        public static bool operator ==(Ray a, Ray b)
        {
            return a.Position == b.Position && a.Direction == b.Direction;
        }

        public static bool operator !=(Ray a, Ray b)
        {
            return !(a == b);
        }

        public bool Equals(Ray other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Ray && this == (Ray)obj;
        }

        public override int GetHashCode()
        {
            return Position.GetHashCode() + Direction.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{Position:{0} Direction:{1}}}", Position, Direction);
        }
    }
}
