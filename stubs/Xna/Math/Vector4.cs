// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Vector4 (real maths).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Vector4 : IEquatable<Vector4>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public Vector4(Vector2 value, float z, float w)
        {
            X = value.X;
            Y = value.Y;
            Z = z;
            W = w;
        }

        public Vector4(Vector3 value, float w)
        {
            X = value.X;
            Y = value.Y;
            Z = value.Z;
            W = w;
        }

        public Vector4(float value)
        {
            X = value;
            Y = value;
            Z = value;
            W = value;
        }

        public static Vector4 Zero { get { return new Vector4(0.0f); } }
        public static Vector4 One { get { return new Vector4(1.0f); } }
        public static Vector4 UnitX { get { return new Vector4(1.0f, 0.0f, 0.0f, 0.0f); } }
        public static Vector4 UnitY { get { return new Vector4(0.0f, 1.0f, 0.0f, 0.0f); } }
        public static Vector4 UnitZ { get { return new Vector4(0.0f, 0.0f, 1.0f, 0.0f); } }
        public static Vector4 UnitW { get { return new Vector4(0.0f, 0.0f, 0.0f, 1.0f); } }

        public float Length()
        {
            return (float)Math.Sqrt(LengthSquared());
        }

        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z + W * W;
        }

        public void Normalize()
        {
            float inv = 1.0f / Length();
            X *= inv;
            Y *= inv;
            Z *= inv;
            W *= inv;
        }

        public static Vector4 Normalize(Vector4 vector)
        {
            vector.Normalize();
            return vector;
        }

        public static float Dot(Vector4 vector1, Vector4 vector2)
        {
            return vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z + vector1.W * vector2.W;
        }

        public static float Distance(Vector4 value1, Vector4 value2)
        {
            return (value1 - value2).Length();
        }

        public static float DistanceSquared(Vector4 value1, Vector4 value2)
        {
            return (value1 - value2).LengthSquared();
        }

        public static Vector4 Min(Vector4 value1, Vector4 value2)
        {
            return new Vector4(Math.Min(value1.X, value2.X), Math.Min(value1.Y, value2.Y),
                Math.Min(value1.Z, value2.Z), Math.Min(value1.W, value2.W));
        }

        public static Vector4 Max(Vector4 value1, Vector4 value2)
        {
            return new Vector4(Math.Max(value1.X, value2.X), Math.Max(value1.Y, value2.Y),
                Math.Max(value1.Z, value2.Z), Math.Max(value1.W, value2.W));
        }

        public static Vector4 Clamp(Vector4 value1, Vector4 min, Vector4 max)
        {
            return new Vector4(
                MathHelper.Clamp(value1.X, min.X, max.X),
                MathHelper.Clamp(value1.Y, min.Y, max.Y),
                MathHelper.Clamp(value1.Z, min.Z, max.Z),
                MathHelper.Clamp(value1.W, min.W, max.W));
        }

        public static Vector4 Lerp(Vector4 value1, Vector4 value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        public static Vector4 Transform(Vector4 vector, Matrix matrix)
        {
            return new Vector4(
                vector.X * matrix.M11 + vector.Y * matrix.M21 + vector.Z * matrix.M31 + vector.W * matrix.M41,
                vector.X * matrix.M12 + vector.Y * matrix.M22 + vector.Z * matrix.M32 + vector.W * matrix.M42,
                vector.X * matrix.M13 + vector.Y * matrix.M23 + vector.Z * matrix.M33 + vector.W * matrix.M43,
                vector.X * matrix.M14 + vector.Y * matrix.M24 + vector.Z * matrix.M34 + vector.W * matrix.M44);
        }

        public static void Transform(ref Vector4 vector, ref Matrix matrix, out Vector4 result)
        {
            result = Transform(vector, matrix);
        }

        public static Vector4 Transform(Vector3 position, Matrix matrix)
        {
            return Transform(new Vector4(position, 1.0f), matrix);
        }

        public static Vector4 Transform(Vector2 position, Matrix matrix)
        {
            return Transform(new Vector4(position, 0.0f, 1.0f), matrix);
        }

        public static Vector4 Transform(Vector4 value, Quaternion rotation)
        {
            Vector3 v = Vector3.Transform(new Vector3(value.X, value.Y, value.Z), rotation);
            return new Vector4(v, value.W);
        }

        public static Vector4 Negate(Vector4 value)
        {
            return -value;
        }

        public static Vector4 Add(Vector4 value1, Vector4 value2)
        {
            return value1 + value2;
        }

        public static Vector4 Subtract(Vector4 value1, Vector4 value2)
        {
            return value1 - value2;
        }

        public static Vector4 Multiply(Vector4 value1, Vector4 value2)
        {
            return value1 * value2;
        }

        public static Vector4 Multiply(Vector4 value1, float scaleFactor)
        {
            return value1 * scaleFactor;
        }

        public static Vector4 Divide(Vector4 value1, float divider)
        {
            return value1 / divider;
        }

        public static Vector4 operator -(Vector4 value)
        {
            return new Vector4(-value.X, -value.Y, -value.Z, -value.W);
        }

        public static Vector4 operator +(Vector4 value1, Vector4 value2)
        {
            return new Vector4(value1.X + value2.X, value1.Y + value2.Y, value1.Z + value2.Z, value1.W + value2.W);
        }

        public static Vector4 operator -(Vector4 value1, Vector4 value2)
        {
            return new Vector4(value1.X - value2.X, value1.Y - value2.Y, value1.Z - value2.Z, value1.W - value2.W);
        }

        public static Vector4 operator *(Vector4 value1, Vector4 value2)
        {
            return new Vector4(value1.X * value2.X, value1.Y * value2.Y, value1.Z * value2.Z, value1.W * value2.W);
        }

        public static Vector4 operator *(Vector4 value, float scaleFactor)
        {
            return new Vector4(value.X * scaleFactor, value.Y * scaleFactor, value.Z * scaleFactor, value.W * scaleFactor);
        }

        public static Vector4 operator *(float scaleFactor, Vector4 value)
        {
            return value * scaleFactor;
        }

        public static Vector4 operator /(Vector4 value1, Vector4 value2)
        {
            return new Vector4(value1.X / value2.X, value1.Y / value2.Y, value1.Z / value2.Z, value1.W / value2.W);
        }

        public static Vector4 operator /(Vector4 value, float divider)
        {
            return value * (1.0f / divider);
        }

        public static bool operator ==(Vector4 value1, Vector4 value2)
        {
            return value1.X == value2.X && value1.Y == value2.Y && value1.Z == value2.Z && value1.W == value2.W;
        }

        public static bool operator !=(Vector4 value1, Vector4 value2)
        {
            return !(value1 == value2);
        }

        public bool Equals(Vector4 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector4 && this == (Vector4)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode() + W.GetHashCode();
        }

        public override string ToString()
        {
            CultureInfo c = CultureInfo.CurrentCulture;
            return string.Format(c, "{{X:{0} Y:{1} Z:{2} W:{3}}}", X.ToString(c), Y.ToString(c), Z.ToString(c), W.ToString(c));
        }
    }
}
