// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.PackedVector (HalfVector2, IEEE half floats).
using System;

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    /// <summary>Two 16-bit floats: X in the low half of PackedValue, Y in the high half.</summary>
    public struct HalfVector2 : IEquatable<HalfVector2>
    {
        private uint packedValue;

        public HalfVector2(float x, float y)
        {
            packedValue = HalfFloat.Pack(x) | ((uint)HalfFloat.Pack(y) << 16);
        }

        public HalfVector2(Vector2 vector)
            : this(vector.X, vector.Y)
        {
        }

        public uint PackedValue
        {
            get { return packedValue; }
            set { packedValue = value; }
        }

        public Vector2 ToVector2()
        {
            return new Vector2(HalfFloat.Unpack((ushort)packedValue), HalfFloat.Unpack((ushort)(packedValue >> 16)));
        }

        public Vector4 ToVector4()
        {
            Vector2 v = ToVector2();
            return new Vector4(v.X, v.Y, 0.0f, 1.0f);
        }

        public static bool operator ==(HalfVector2 a, HalfVector2 b)
        {
            return a.packedValue == b.packedValue;
        }

        public static bool operator !=(HalfVector2 a, HalfVector2 b)
        {
            return a.packedValue != b.packedValue;
        }

        public bool Equals(HalfVector2 other)
        {
            return packedValue == other.packedValue;
        }

        public override bool Equals(object obj)
        {
            return obj is HalfVector2 && Equals((HalfVector2)obj);
        }

        public override int GetHashCode()
        {
            return packedValue.GetHashCode();
        }

        public override string ToString()
        {
            return ToVector2().ToString();
        }
    }

    /// <summary>IEEE 754 binary16 conversion, rounding to nearest.</summary>
    internal static class HalfFloat
    {
        public static ushort Pack(float value)
        {
            int bits = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
            uint sign = (uint)(bits >> 16) & 0x8000u;
            int rawExp = (bits >> 23) & 0xFF;
            int mant = bits & 0x7FFFFF;
            if (rawExp == 0xFF)
            {
                // Infinity stays infinity; NaN stays NaN.
                return (ushort)(sign | 0x7C00u | (mant != 0 ? 0x200u : 0u));
            }
            int exp = rawExp - 127 + 15;
            if (exp >= 31)
            {
                return (ushort)(sign | 0x7C00u);
            }
            if (exp <= 0)
            {
                if (exp < -10)
                {
                    return (ushort)sign;
                }
                mant |= 0x800000;
                int shift = 14 - exp;
                int half = mant >> shift;
                if (((mant >> (shift - 1)) & 1) != 0)
                {
                    half++;
                }
                return (ushort)(sign | (uint)half);
            }
            mant += 0x1000;
            if ((mant & 0x800000) != 0)
            {
                mant = 0;
                exp++;
                if (exp >= 31)
                {
                    return (ushort)(sign | 0x7C00u);
                }
            }
            return (ushort)(sign | ((uint)exp << 10) | ((uint)mant >> 13));
        }

        public static float Unpack(ushort value)
        {
            int sign = (value & 0x8000) << 16;
            int exp = (value >> 10) & 0x1F;
            int mant = value & 0x3FF;
            int bits;
            if (exp == 0)
            {
                if (mant == 0)
                {
                    bits = sign;
                }
                else
                {
                    // Subnormal: shift the mantissa up until its leading one is the hidden bit.
                    exp = 1;
                    while ((mant & 0x400) == 0)
                    {
                        mant <<= 1;
                        exp--;
                    }
                    mant &= 0x3FF;
                    bits = sign | ((exp - 15 + 127) << 23) | (mant << 13);
                }
            }
            else if (exp == 31)
            {
                bits = sign | 0x7F800000 | (mant << 13);
            }
            else
            {
                bits = sign | ((exp - 15 + 127) << 23) | (mant << 13);
            }
            return BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
        }
    }
}
