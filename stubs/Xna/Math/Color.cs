// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.Color (packed 0xAARRGGBB, real conversions).
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        private uint packedValue;

        private Color(uint packed)
        {
            packedValue = packed;
        }

        public Color(byte r, byte g, byte b)
        {
            packedValue = Pack(r, g, b, 255);
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            packedValue = Pack(r, g, b, a);
        }

        public Color(float r, float g, float b)
        {
            packedValue = Pack(ToByte(r), ToByte(g), ToByte(b), 255);
        }

        public Color(float r, float g, float b, float a)
        {
            packedValue = Pack(ToByte(r), ToByte(g), ToByte(b), ToByte(a));
        }

        public Color(Vector3 vector)
        {
            packedValue = Pack(ToByte(vector.X), ToByte(vector.Y), ToByte(vector.Z), 255);
        }

        public Color(Vector4 vector)
        {
            packedValue = Pack(ToByte(vector.X), ToByte(vector.Y), ToByte(vector.Z), ToByte(vector.W));
        }

        public Color(Color rgb, byte a)
        {
            packedValue = Pack(rgb.R, rgb.G, rgb.B, a);
        }

        public Color(Color rgb, float a)
        {
            packedValue = Pack(rgb.R, rgb.G, rgb.B, ToByte(a));
        }

        private static uint Pack(byte r, byte g, byte b, byte a)
        {
            return ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b;
        }

        private static byte ToByte(float value)
        {
            if (value < 0.0f || float.IsNaN(value))
            {
                value = 0.0f;
            }
            if (value > 1.0f)
            {
                value = 1.0f;
            }
            return (byte)(value * 255.0f + 0.5f);
        }

        public byte R
        {
            get { return (byte)(packedValue >> 16); }
            set { packedValue = (packedValue & 0xFF00FFFFu) | ((uint)value << 16); }
        }

        public byte G
        {
            get { return (byte)(packedValue >> 8); }
            set { packedValue = (packedValue & 0xFFFF00FFu) | ((uint)value << 8); }
        }

        public byte B
        {
            get { return (byte)packedValue; }
            set { packedValue = (packedValue & 0xFFFFFF00u) | value; }
        }

        public byte A
        {
            get { return (byte)(packedValue >> 24); }
            set { packedValue = (packedValue & 0x00FFFFFFu) | ((uint)value << 24); }
        }

        /// <summary>0xAARRGGBB. Not written by XmlSerializer: R, G, B and A carry the value.</summary>
        [XmlIgnore]
        public uint PackedValue
        {
            get { return packedValue; }
            set { packedValue = value; }
        }

        public Vector3 ToVector3()
        {
            return new Vector3(R / 255.0f, G / 255.0f, B / 255.0f);
        }

        public Vector4 ToVector4()
        {
            return new Vector4(R / 255.0f, G / 255.0f, B / 255.0f, A / 255.0f);
        }

        public static Color Lerp(Color value1, Color value2, float amount)
        {
            return new Color(
                (byte)(value1.R + (value2.R - value1.R) * amount),
                (byte)(value1.G + (value2.G - value1.G) * amount),
                (byte)(value1.B + (value2.B - value1.B) * amount),
                (byte)(value1.A + (value2.A - value1.A) * amount));
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.packedValue == b.packedValue;
        }

        public static bool operator !=(Color a, Color b)
        {
            return a.packedValue != b.packedValue;
        }

        public bool Equals(Color other)
        {
            return packedValue == other.packedValue;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            return packedValue.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);
        }

        public static Color TransparentBlack { get { return new Color(0x00000000u); } }
        public static Color TransparentWhite { get { return new Color(0x00FFFFFFu); } }
        public static Color Beige { get { return new Color(0xFFF5F5DCu); } }
        public static Color Black { get { return new Color(0xFF000000u); } }
        public static Color Blue { get { return new Color(0xFF0000FFu); } }
        public static Color CornflowerBlue { get { return new Color(0xFF6495EDu); } }
        public static Color DarkBlue { get { return new Color(0xFF00008Bu); } }
        public static Color DarkRed { get { return new Color(0xFF8B0000u); } }
        public static Color Gray { get { return new Color(0xFF808080u); } }
        public static Color Green { get { return new Color(0xFF008000u); } }
        public static Color LightBlue { get { return new Color(0xFFADD8E6u); } }
        public static Color Orange { get { return new Color(0xFFFFA500u); } }
        public static Color Red { get { return new Color(0xFFFF0000u); } }
        public static Color Wheat { get { return new Color(0xFFF5DEB3u); } }
        public static Color White { get { return new Color(0xFFFFFFFFu); } }
        public static Color Yellow { get { return new Color(0xFFFFFF00u); } }
    }
}
