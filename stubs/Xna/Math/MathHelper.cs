// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.MathHelper (real maths).
using System;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float E = (float)Math.E;
        public const float Log10E = 0.4342945f;
        public const float Log2E = 1.442695f;
        public const float Pi = (float)Math.PI;
        public const float PiOver2 = (float)(Math.PI / 2.0);
        public const float PiOver4 = (float)(Math.PI / 4.0);
        public const float TwoPi = (float)(Math.PI * 2.0);

        public static float ToRadians(float degrees)
        {
            return degrees * (Pi / 180.0f);
        }

        public static float ToDegrees(float radians)
        {
            return radians * (180.0f / Pi);
        }

        public static float Lerp(float value1, float value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        public static float Clamp(float value, float min, float max)
        {
            value = value > max ? max : value;
            value = value < min ? min : value;
            return value;
        }

        public static float Min(float value1, float value2)
        {
            return Math.Min(value1, value2);
        }

        public static float Max(float value1, float value2)
        {
            return Math.Max(value1, value2);
        }

        public static float Distance(float value1, float value2)
        {
            return Math.Abs(value1 - value2);
        }

        public static float Barycentric(float value1, float value2, float value3, float amount1, float amount2)
        {
            return value1 + (value2 - value1) * amount1 + (value3 - value1) * amount2;
        }

        public static float SmoothStep(float value1, float value2, float amount)
        {
            float t = Clamp(amount, 0.0f, 1.0f);
            return Lerp(value1, value2, t * t * (3.0f - 2.0f * t));
        }

        public static float CatmullRom(float value1, float value2, float value3, float value4, float amount)
        {
            float t2 = amount * amount;
            float t3 = t2 * amount;
            return 0.5f * (2.0f * value2 + (value3 - value1) * amount
                + (2.0f * value1 - 5.0f * value2 + 4.0f * value3 - value4) * t2
                + (3.0f * value2 - value1 - 3.0f * value3 + value4) * t3);
        }

        public static float Hermite(float value1, float tangent1, float value2, float tangent2, float amount)
        {
            float s = amount;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2.0f * s3 - 3.0f * s2 + 1.0f) * value1 + (s3 - 2.0f * s2 + s) * tangent1
                + (-2.0f * s3 + 3.0f * s2) * value2 + (s3 - s2) * tangent2;
        }

        public static float WrapAngle(float angle)
        {
            angle = (float)Math.IEEERemainder(angle, Math.PI * 2.0);
            if (angle <= -Pi)
            {
                angle += TwoPi;
            }
            else if (angle > Pi)
            {
                angle -= TwoPi;
            }
            return angle;
        }
    }
}
