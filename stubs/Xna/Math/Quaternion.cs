// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Quaternion (real maths).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public Quaternion(Vector3 vectorPart, float scalarPart)
        {
            X = vectorPart.X;
            Y = vectorPart.Y;
            Z = vectorPart.Z;
            W = scalarPart;
        }

        public static Quaternion Identity { get { return new Quaternion(0.0f, 0.0f, 0.0f, 1.0f); } }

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

        public static Quaternion Normalize(Quaternion quaternion)
        {
            quaternion.Normalize();
            return quaternion;
        }

        public static void Normalize(ref Quaternion quaternion, out Quaternion result)
        {
            result = quaternion;
            result.Normalize();
        }

        public void Conjugate()
        {
            X = -X;
            Y = -Y;
            Z = -Z;
        }

        public static Quaternion Conjugate(Quaternion value)
        {
            value.Conjugate();
            return value;
        }

        public static Quaternion Inverse(Quaternion quaternion)
        {
            float inv = 1.0f / quaternion.LengthSquared();
            return new Quaternion(-quaternion.X * inv, -quaternion.Y * inv, -quaternion.Z * inv, quaternion.W * inv);
        }

        public static float Dot(Quaternion quaternion1, Quaternion quaternion2)
        {
            return quaternion1.X * quaternion2.X + quaternion1.Y * quaternion2.Y + quaternion1.Z * quaternion2.Z + quaternion1.W * quaternion2.W;
        }

        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float half = angle * 0.5f;
            float s = (float)Math.Sin(half);
            return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, (float)Math.Cos(half));
        }

        public static void CreateFromAxisAngle(ref Vector3 axis, float angle, out Quaternion result)
        {
            result = CreateFromAxisAngle(axis, angle);
        }

        /// <summary>Roll about Z, then pitch about X, then yaw about Y.</summary>
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            float sr = (float)Math.Sin(roll * 0.5f);
            float cr = (float)Math.Cos(roll * 0.5f);
            float sp = (float)Math.Sin(pitch * 0.5f);
            float cp = (float)Math.Cos(pitch * 0.5f);
            float sy = (float)Math.Sin(yaw * 0.5f);
            float cy = (float)Math.Cos(yaw * 0.5f);
            return new Quaternion(
                cy * sp * cr + sy * cp * sr,
                sy * cp * cr - cy * sp * sr,
                cy * cp * sr - sy * sp * cr,
                cy * cp * cr + sy * sp * sr);
        }

        public static Quaternion CreateFromRotationMatrix(Matrix matrix)
        {
            float trace = matrix.M11 + matrix.M22 + matrix.M33;
            Quaternion q;
            if (trace > 0.0f)
            {
                float s = (float)Math.Sqrt(trace + 1.0f);
                q.W = s * 0.5f;
                s = 0.5f / s;
                q.X = (matrix.M23 - matrix.M32) * s;
                q.Y = (matrix.M31 - matrix.M13) * s;
                q.Z = (matrix.M12 - matrix.M21) * s;
            }
            else if (matrix.M11 >= matrix.M22 && matrix.M11 >= matrix.M33)
            {
                float s = (float)Math.Sqrt(1.0f + matrix.M11 - matrix.M22 - matrix.M33);
                float inv = 0.5f / s;
                q.X = 0.5f * s;
                q.Y = (matrix.M12 + matrix.M21) * inv;
                q.Z = (matrix.M13 + matrix.M31) * inv;
                q.W = (matrix.M23 - matrix.M32) * inv;
            }
            else if (matrix.M22 > matrix.M33)
            {
                float s = (float)Math.Sqrt(1.0f + matrix.M22 - matrix.M11 - matrix.M33);
                float inv = 0.5f / s;
                q.X = (matrix.M21 + matrix.M12) * inv;
                q.Y = 0.5f * s;
                q.Z = (matrix.M32 + matrix.M23) * inv;
                q.W = (matrix.M31 - matrix.M13) * inv;
            }
            else
            {
                float s = (float)Math.Sqrt(1.0f + matrix.M33 - matrix.M11 - matrix.M22);
                float inv = 0.5f / s;
                q.X = (matrix.M31 + matrix.M13) * inv;
                q.Y = (matrix.M32 + matrix.M23) * inv;
                q.Z = 0.5f * s;
                q.W = (matrix.M12 - matrix.M21) * inv;
            }
            return q;
        }

        public static void CreateFromRotationMatrix(ref Matrix matrix, out Quaternion result)
        {
            result = CreateFromRotationMatrix(matrix);
        }

        public static Quaternion Slerp(Quaternion quaternion1, Quaternion quaternion2, float amount)
        {
            float cos = Dot(quaternion1, quaternion2);
            bool flip = false;
            if (cos < 0.0f)
            {
                flip = true;
                cos = -cos;
            }
            float w1;
            float w2;
            if (cos > 0.999999f)
            {
                w1 = 1.0f - amount;
                w2 = flip ? -amount : amount;
            }
            else
            {
                float angle = (float)Math.Acos(cos);
                float inv = (float)(1.0 / Math.Sin(angle));
                w1 = (float)Math.Sin((1.0f - amount) * angle) * inv;
                w2 = flip ? (float)-Math.Sin(amount * angle) * inv : (float)Math.Sin(amount * angle) * inv;
            }
            return new Quaternion(
                w1 * quaternion1.X + w2 * quaternion2.X,
                w1 * quaternion1.Y + w2 * quaternion2.Y,
                w1 * quaternion1.Z + w2 * quaternion2.Z,
                w1 * quaternion1.W + w2 * quaternion2.W);
        }

        public static void Slerp(ref Quaternion quaternion1, ref Quaternion quaternion2, float amount, out Quaternion result)
        {
            result = Slerp(quaternion1, quaternion2, amount);
        }

        public static Quaternion Lerp(Quaternion quaternion1, Quaternion quaternion2, float amount)
        {
            float w1 = 1.0f - amount;
            float w2 = Dot(quaternion1, quaternion2) >= 0.0f ? amount : -amount;
            Quaternion q = new Quaternion(
                w1 * quaternion1.X + w2 * quaternion2.X,
                w1 * quaternion1.Y + w2 * quaternion2.Y,
                w1 * quaternion1.Z + w2 * quaternion2.Z,
                w1 * quaternion1.W + w2 * quaternion2.W);
            q.Normalize();
            return q;
        }

        public static void Lerp(ref Quaternion quaternion1, ref Quaternion quaternion2, float amount, out Quaternion result)
        {
            result = Lerp(quaternion1, quaternion2, amount);
        }

        /// <summary>The rotation value1 followed by the rotation value2.</summary>
        public static Quaternion Concatenate(Quaternion value1, Quaternion value2)
        {
            return value2 * value1;
        }

        public static Quaternion Multiply(Quaternion quaternion1, Quaternion quaternion2)
        {
            return quaternion1 * quaternion2;
        }

        public static Quaternion Multiply(Quaternion quaternion1, float scaleFactor)
        {
            return quaternion1 * scaleFactor;
        }

        public static Quaternion Add(Quaternion quaternion1, Quaternion quaternion2)
        {
            return quaternion1 + quaternion2;
        }

        public static Quaternion Subtract(Quaternion quaternion1, Quaternion quaternion2)
        {
            return quaternion1 - quaternion2;
        }

        public static Quaternion Negate(Quaternion quaternion)
        {
            return -quaternion;
        }

        public static Quaternion operator *(Quaternion quaternion1, Quaternion quaternion2)
        {
            float x1 = quaternion1.X, y1 = quaternion1.Y, z1 = quaternion1.Z, w1 = quaternion1.W;
            float x2 = quaternion2.X, y2 = quaternion2.Y, z2 = quaternion2.Z, w2 = quaternion2.W;
            return new Quaternion(
                x1 * w2 + x2 * w1 + (y1 * z2 - z1 * y2),
                y1 * w2 + y2 * w1 + (z1 * x2 - x1 * z2),
                z1 * w2 + z2 * w1 + (x1 * y2 - y1 * x2),
                w1 * w2 - (x1 * x2 + y1 * y2 + z1 * z2));
        }

        public static Quaternion operator *(Quaternion quaternion1, float scaleFactor)
        {
            return new Quaternion(quaternion1.X * scaleFactor, quaternion1.Y * scaleFactor, quaternion1.Z * scaleFactor, quaternion1.W * scaleFactor);
        }

        public static Quaternion operator /(Quaternion quaternion1, Quaternion quaternion2)
        {
            return quaternion1 * Inverse(quaternion2);
        }

        public static Quaternion operator +(Quaternion quaternion1, Quaternion quaternion2)
        {
            return new Quaternion(quaternion1.X + quaternion2.X, quaternion1.Y + quaternion2.Y, quaternion1.Z + quaternion2.Z, quaternion1.W + quaternion2.W);
        }

        public static Quaternion operator -(Quaternion quaternion1, Quaternion quaternion2)
        {
            return new Quaternion(quaternion1.X - quaternion2.X, quaternion1.Y - quaternion2.Y, quaternion1.Z - quaternion2.Z, quaternion1.W - quaternion2.W);
        }

        public static Quaternion operator -(Quaternion quaternion)
        {
            return new Quaternion(-quaternion.X, -quaternion.Y, -quaternion.Z, -quaternion.W);
        }

        public static bool operator ==(Quaternion quaternion1, Quaternion quaternion2)
        {
            return quaternion1.X == quaternion2.X && quaternion1.Y == quaternion2.Y && quaternion1.Z == quaternion2.Z && quaternion1.W == quaternion2.W;
        }

        public static bool operator !=(Quaternion quaternion1, Quaternion quaternion2)
        {
            return !(quaternion1 == quaternion2);
        }

        public bool Equals(Quaternion other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Quaternion && this == (Quaternion)obj;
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
