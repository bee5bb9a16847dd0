// Stand-in for Android.Graphics' Picture, RectF and ColorFilter, and the Canvas, Paint, Matrix, Rect,
// Bitmap and Color members the SVG views (XamSvg.Droid) call. Drawing is the renderer's business: a Picture
// records nothing and drawing it leaves the pixels as they are.
using System;

namespace Android.Graphics
{
    /// <summary>A recording of drawing commands (none are recorded here).</summary>
    public class Picture : Java.Lang.Object
    {
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class RectF : Java.Lang.Object
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;

        public RectF()
        {
        }

        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Width() => Right - Left;

        public float Height() => Bottom - Top;
    }

    public partial class Rect
    {
        public bool IsEmpty => Left >= Right || Top >= Bottom;
    }

    public partial struct Color
    {
        public static Color Wheat => new Color(unchecked((int)0xfff5deb3));
    }

    public partial class Paint
    {
        public int Alpha { get; set; } = 255;

        public float StrokeWidth { get; set; }

        public ColorFilter ColorFilter { get; private set; }

        public ColorFilter SetColorFilter(ColorFilter filter) => ColorFilter = filter;
    }

    public partial class Matrix
    {
        /// <summary>Applies the scale before the current transform.</summary>
        public bool PreScale(float sx, float sy)
        {
            A *= sx; D *= sx;
            B *= sy; E *= sy;
            return true;
        }
    }

    public partial class Bitmap
    {
        public int Density { get; set; } = 160;

        /// <summary>Frees the pixels; the bitmap can't be used afterwards.</summary>
        public void Recycle()
        {
            _pixels?.Dispose();
            _pixels = null;
        }
    }

    public partial class Canvas
    {
        public int Width => Bitmap?.Width ?? 0;

        public int Height => Bitmap?.Height ?? 0;

        public int Density { get; set; } = 160;

        /// <summary>A bitmap canvas is drawn by the CPU.</summary>
        public bool IsHardwareAccelerated => false;

        /// <summary>The transform; only its translation is kept (see Translate).</summary>
        public Matrix Matrix
        {
            get
            {
                var matrix = new Matrix();
                matrix.SetTranslate(TranslateX, TranslateY);
                return matrix;
            }
            set
            {
                TranslateX = value?.C ?? 0;
                TranslateY = value?.F ?? 0;
            }
        }

        /// <summary>Applies the matrix before the current transform; only its translation is kept.</summary>
        public void Concat(Matrix matrix) => Translate(matrix?.C ?? 0, matrix?.F ?? 0);

        public void DrawColor(Color color)
        {
        }

        public void DrawPicture(Picture picture, Rect dst)
        {
        }

        /// <summary>Restores the state saved by the Save call that returned saveCount, and any saved after it.</summary>
        public void RestoreToCount(int saveCount)
        {
            if (saveCount < 1)
                throw new ArgumentException("Underflow in restoreToCount - more restores than saves");
            while (_saved.Count >= saveCount)
                Restore();
        }

        /// <summary>The bitmap's area in the canvas' (translated) coordinates; false when empty.</summary>
        public bool GetClipBounds(Rect bounds)
        {
            bounds.Set((int)-TranslateX, (int)-TranslateY, (int)(Width - TranslateX), (int)(Height - TranslateY));
            return !bounds.IsEmpty;
        }
    }
}
