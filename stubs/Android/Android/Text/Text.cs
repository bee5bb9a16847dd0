// Stand-in for Android.Text (Mono.Android: TextPaint, Layout, StaticLayout, Format.DateFormat).
// Laying out and drawing text is the renderer's business and is not rebuilt.
using Android.Graphics;

namespace Android.Text
{
    public class TextPaint : Paint
    {
        public TextPaint()
        {
        }

        public TextPaint(PaintFlags flags) : base(flags)
        {
        }
    }

    public abstract class Layout : Java.Lang.Object
    {
        public enum Alignment
        {
            AlignNormal,
            AlignOpposite,
            AlignCenter,
        }

        protected Layout(string text, TextPaint paint, int width, Alignment align, float spacingMult, float spacingAdd)
        {
            Text = text;
            Paint = paint;
            Width = width;
        }

        public string Text { get; }

        public TextPaint Paint { get; }

        public int Width { get; }

        /// <summary>Draws the laid-out lines on the canvas; drawing is not rebuilt.</summary>
        public void Draw(Canvas canvas)
        {
        }
    }

    public class StaticLayout : Layout
    {
        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
            : base(source, paint, width, align, spacingmult, spacingadd)
        {
        }
    }
}

namespace Android.Text.Format
{
    public static class DateFormat
    {
        /// <summary>The phone's 12/24-hour setting ("12" or "24"); unset, the locale's default applies.</summary>
        public static string Time1224 { get; set; }

        /// <summary>Whether the user's clock shows 24-hour time: the phone's setting, else the current culture's time pattern.</summary>
        public static bool Is24HourFormat(Android.Content.Context context) => Time1224 != null ? Time1224 == "24" : System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H");
    }
}
