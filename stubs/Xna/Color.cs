// Stand-in for XNA 3.1's Color (Microsoft.Xna.Framework.Graphics), not the real engine: a packed
// ARGB colour with the constructors, channels and named colours the game calls, with XNA's values.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        private uint packedValue;

        private Color(uint argb) { packedValue = argb; }

        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }
        public Color(byte r, byte g, byte b, byte a) { packedValue = (uint)(a << 24 | r << 16 | g << 8 | b); }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) : this(Unit(r), Unit(g), Unit(b), Unit(a)) { }
        public Color(Vector3 v) : this(v.X, v.Y, v.Z) { }
        public Color(Vector4 v) : this(v.X, v.Y, v.Z, v.W) { }
        public Color(Color rgb, byte a) : this(rgb.R, rgb.G, rgb.B, a) { }

        private static byte Unit(float v) => (byte)Math.Round((v < 0f ? 0f : v > 1f ? 1f : v) * 255f);

        public byte A { get => (byte)(packedValue >> 24); set => packedValue = packedValue & 0x00FFFFFF | (uint)value << 24; }
        public byte R { get => (byte)(packedValue >> 16); set => packedValue = packedValue & 0xFF00FFFF | (uint)value << 16; }
        public byte G { get => (byte)(packedValue >> 8); set => packedValue = packedValue & 0xFFFF00FF | (uint)value << 8; }
        public byte B { get => (byte)packedValue; set => packedValue = packedValue & 0xFFFFFF00 | value; }
        public uint PackedValue { get => packedValue; set => packedValue = value; }

        public Vector3 ToVector3() => new Vector3(R / 255f, G / 255f, B / 255f);
        public Vector4 ToVector4() => new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);

        public static bool operator ==(Color a, Color b) => a.packedValue == b.packedValue;
        public static bool operator !=(Color a, Color b) => a.packedValue != b.packedValue;

        public bool Equals(Color other) => packedValue == other.packedValue;
        public override bool Equals(object obj) => obj is Color c && c.packedValue == packedValue;
        public override int GetHashCode() => packedValue.GetHashCode();
        public override string ToString() => "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}";

        public static Color TransparentBlack => new Color(0x00000000u);
        public static Color TransparentWhite => new Color(0x00FFFFFFu);
        public static Color Bisque => new Color(0xFFFFE4C4u);
        public static Color Black => new Color(0xFF000000u);
        public static Color Blue => new Color(0xFF0000FFu);
        public static Color BlueViolet => new Color(0xFF8A2BE2u);
        public static Color Chocolate => new Color(0xFFD2691Eu);
        public static Color Crimson => new Color(0xFFDC143Cu);
        public static Color Cyan => new Color(0xFF00FFFFu);
        public static Color DarkGray => new Color(0xFFA9A9A9u);
        public static Color DarkOrange => new Color(0xFFFF8C00u);
        public static Color DarkOrchid => new Color(0xFF9932CCu);
        public static Color DarkRed => new Color(0xFF8B0000u);
        public static Color DimGray => new Color(0xFF696969u);
        public static Color Gold => new Color(0xFFFFD700u);
        public static Color Gray => new Color(0xFF808080u);
        public static Color Green => new Color(0xFF008000u);
        public static Color GreenYellow => new Color(0xFFADFF2Fu);
        public static Color LightBlue => new Color(0xFFADD8E6u);
        public static Color LightCoral => new Color(0xFFF08080u);
        public static Color LightGray => new Color(0xFFD3D3D3u);
        public static Color LightPink => new Color(0xFFFFB6C1u);
        public static Color LightSalmon => new Color(0xFFFFA07Au);
        public static Color LightYellow => new Color(0xFFFFFFE0u);
        public static Color LimeGreen => new Color(0xFF32CD32u);
        public static Color MediumSlateBlue => new Color(0xFF7B68EEu);
        public static Color MidnightBlue => new Color(0xFF191970u);
        public static Color Orange => new Color(0xFFFFA500u);
        public static Color OrangeRed => new Color(0xFFFF4500u);
        public static Color Orchid => new Color(0xFFDA70D6u);
        public static Color PaleVioletRed => new Color(0xFFDB7093u);
        public static Color PeachPuff => new Color(0xFFFFDAB9u);
        public static Color Pink => new Color(0xFFFFC0CBu);
        public static Color Red => new Color(0xFFFF0000u);
        public static Color SkyBlue => new Color(0xFF87CEEBu);
        public static Color Tomato => new Color(0xFFFF6347u);
        public static Color Wheat => new Color(0xFFF5DEB3u);
        public static Color White => new Color(0xFFFFFFFFu);
        public static Color Yellow => new Color(0xFFFFFF00u);
        public static Color YellowGreen => new Color(0xFF9ACD32u);
    }
}
