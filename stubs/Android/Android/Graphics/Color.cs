// Stand-in for Android.Graphics.Color (Mono.Android): an ARGB colour value.
namespace Android.Graphics
{
    public partial struct Color
    {
        public Color(int argb)
        {
            ToArgb = argb;
        }

        public Color(int r, int g, int b, int a = 255)
        {
            ToArgb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        public int ToArgb { get; }

        public byte A => (byte)(ToArgb >> 24);
        public byte R => (byte)(ToArgb >> 16);
        public byte G => (byte)(ToArgb >> 8);
        public byte B => (byte)ToArgb;

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color White => new Color(unchecked((int)0xffffffff));
        public static Color Red => new Color(unchecked((int)0xffff0000));
        public static Color Transparent => new Color(0);

        public static implicit operator int(Color color) => color.ToArgb;

        public override string ToString() => "#" + ((uint)ToArgb).ToString("X8");
    }
}
