// Stand-in for Android.Graphics.Color (Mono.Android): an ARGB colour value.
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            _argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        public static int GetAlphaComponent(int color) => (color >> 24) & 0xff;
        public static int GetRedComponent(int color) => (color >> 16) & 0xff;
        public static int GetGreenComponent(int color) => (color >> 8) & 0xff;
        public static int GetBlueComponent(int color) => color & 0xff;

        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

        /// <summary>#RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            // Colour names such as "red", which Android accepts, throw a FormatException here, and
            // a string of any length but 7 or 9 is read as a raw value instead of being rejected.
            var v = uint.Parse(colorString.TrimStart('#'), NumberStyles.HexNumber);
            return new Color((int)(colorString.Length == 7 ? v | 0xff000000 : v));
        }

        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color White => new Color(unchecked((int)0xffffffff));
        public static Color Red => new Color(unchecked((int)0xffff0000));
        public static Color Gray => new Color(unchecked((int)0xff808080));
        public static Color DarkGray => new Color(unchecked((int)0xffa9a9a9));
        public static Color LightGray => new Color(unchecked((int)0xffd3d3d3));
        public static Color DarkBlue => new Color(unchecked((int)0xff00008b));
        public static Color Orange => new Color(unchecked((int)0xffffa500));
        public static Color OrangeRed => new Color(unchecked((int)0xffff4500));
    }
}
