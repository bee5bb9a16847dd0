// Stand-in for Android.Graphics (Mono.Android: Bitmap, BitmapFactory, Canvas, Paint, Typeface,
// Matrix, Rect, PorterDuff). Bitmaps are real pixels (decoded, subsampled and compressed with
// ImageSharp); drawing on a Canvas is the renderer's business and leaves the pixels as they are.
using System;
using System.Collections.Generic;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Android.Graphics
{
    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        UnderlineText = 8,
        StrikeThruText = 16,
    }

    public partial class Bitmap : Java.Lang.Object
    {
        public enum Config
        {
            Alpha8,
            Rgb565,
            Argb8888,
        }

        public enum CompressFormat
        {
            Jpeg,
            Png,
            Webp,
        }

        Image<Rgba32> _pixels;

        internal Bitmap(Image<Rgba32> pixels, bool mutable)
        {
            _pixels = pixels;
            IsMutable = mutable;
        }

        public int Width => Pixels.Width;

        public int Height => Pixels.Height;

        public bool IsMutable { get; }

        public bool HasAlpha { get; set; } = true;

        internal Image<Rgba32> Pixels => _pixels ?? throw new InvalidOperationException("Can't call on a recycled bitmap");

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(new Image<Rgba32>(width, height), true);

        /// <summary>Writes the pixels to the stream in that format (quality 0-100 counts for JPEG).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            switch (format)
            {
                case CompressFormat.Png:
                    Pixels.SaveAsPng(stream);
                    return true;
                case CompressFormat.Jpeg:
                    Pixels.SaveAsJpeg(stream, new JpegEncoder { Quality = Math.Clamp(quality, 1, 100) });
                    return true;
                default:
                    return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            _pixels?.Dispose();
            _pixels = null;
            base.Dispose(disposing);
        }
    }

    public static class BitmapFactory
    {
        /// <summary>The size a drawable stands in at when its image is not on this machine.</summary>
        const int PlaceholderWidth = 500, PlaceholderHeight = 745;

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public bool InMutable { get; set; }
            public bool InScaled { get; set; } = true;
            public Bitmap.Config InPreferredConfig { get; set; } = Bitmap.Config.Argb8888;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>
        /// The app's drawables are not on this machine: each decodes as a blank (transparent)
        /// placeholder of a share card's size.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id, Options opts)
        {
            if (opts != null)
            {
                opts.OutWidth = PlaceholderWidth;
                opts.OutHeight = PlaceholderHeight;
                if (opts.InJustDecodeBounds)
                    return null;
            }
            return new Bitmap(new Image<Rgba32>(PlaceholderWidth, PlaceholderHeight), opts != null && opts.InMutable);
        }

        /// <summary>
        /// Decodes the image bytes; with InJustDecodeBounds only OutWidth/OutHeight are filled and
        /// null is returned. InSampleSize n (rounded down to a power of two) decodes at 1/n of
        /// each side. Data that is no image gives null.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            try
            {
                using (var stream = new MemoryStream(data, offset, length, false))
                {
                    if (opts != null && opts.InJustDecodeBounds)
                    {
                        var info = Image.Identify(stream);
                        if (info == null)
                        {
                            opts.OutWidth = opts.OutHeight = -1;
                            return null;
                        }
                        opts.OutWidth = info.Width;
                        opts.OutHeight = info.Height;
                        return null;
                    }
                    var image = Image.Load<Rgba32>(stream);
                    int sample = 1;
                    while (opts != null && sample * 2 <= opts.InSampleSize)
                        sample *= 2;
                    if (sample > 1)
                        image.Mutate(x => x.Resize(Math.Max(1, image.Width / sample), Math.Max(1, image.Height / sample)));
                    if (opts != null)
                    {
                        opts.OutWidth = image.Width;
                        opts.OutHeight = image.Height;
                    }
                    return new Bitmap(image, opts != null && opts.InMutable);
                }
            }
            catch (Exception e) when (e is UnknownImageFormatException || e is InvalidImageContentException)
            {
                if (opts != null)
                    opts.OutWidth = opts.OutHeight = -1;
                return null;
            }
        }
    }

    /// <summary>A font face: a font file, or the system's default.</summary>
    public class Typeface : Java.Lang.Object
    {
        Typeface(string path)
        {
            Path = path;
        }

        /// <summary>The font file, or null for the system's default face.</summary>
        public string Path { get; }

        public static Typeface Default { get; } = new Typeface(null);

        /// <summary>A missing asset throws Java.Lang.RuntimeException, as on Android.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            var file = System.IO.Path.Combine(Android.Content.Res.AssetManager.Folder, path);
            if (!File.Exists(file))
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface(file);
        }

        /// <summary>A missing file throws Java.Lang.RuntimeException, as on Android.</summary>
        public static Typeface CreateFromFile(string path)
        {
            if (!File.Exists(path))
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface(path);
        }
    }

    public class Xfermode : Java.Lang.Object
    {
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            Clear,
            Src,
            Dst,
            SrcOver,
        }
    }

    public class PorterDuffXfermode : Xfermode
    {
        public PorterDuffXfermode(PorterDuff.Mode mode)
        {
            Mode = mode;
        }

        public PorterDuff.Mode Mode { get; }
    }

    public partial class Paint : Java.Lang.Object
    {
        /// <summary>Average advance of a character, as a share of the text size (text is not drawn here).</summary>
        const float AdvancePerEm = 0.5f;

        public enum Align
        {
            Left,
            Center,
            Right,
        }

        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            Flags = flags;
        }

        public Paint(Paint paint)
        {
            Flags = paint.Flags;
            TextSize = paint.TextSize;
            TextSkewX = paint.TextSkewX;
            Color = paint.Color;
            TextAlign = paint.TextAlign;
            Typeface = paint.Typeface;
            Xfermode = paint.Xfermode;
        }

        public PaintFlags Flags { get; set; }
        public float TextSize { get; set; } = 12f;
        public float TextSkewX { get; set; }
        public Color Color { get; set; } = Color.Black;
        public Align TextAlign { get; set; } = Align.Left;
        public Typeface Typeface { get; private set; }
        public Xfermode Xfermode { get; private set; }

        public Typeface SetTypeface(Typeface typeface) => Typeface = typeface;

        public Xfermode SetXfermode(Xfermode xfermode) => Xfermode = xfermode;

        /// <summary>The advance width of the text at this size, from an average character width.</summary>
        public float MeasureText(string text) => string.IsNullOrEmpty(text) ? 0 : text.Length * TextSize * AdvancePerEm;

        /// <summary>The box around the characters start..end, relative to the baseline at x = 0.</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            bounds.Set(0, (int)Math.Round(-TextSize * 0.75f), (int)Math.Round(MeasureText(text.Substring(start, end - start))), (int)Math.Round(TextSize * 0.2f));
        }
    }

    public partial class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Set(left, top, right, bottom);
        }

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }

    /// <summary>A 2D affine transform (the first two rows of Android's 3x3 matrix).</summary>
    public partial class Matrix : Java.Lang.Object
    {
        // x' = A*x + B*y + C; y' = D*x + E*y + F
        public float A = 1, B, C, D, E = 1, F;

        public void Reset()
        {
            A = E = 1;
            B = C = D = F = 0;
        }

        public void SetTranslate(float dx, float dy)
        {
            Reset();
            C = dx;
            F = dy;
        }

        /// <summary>Applies the scale after the current transform (about the origin).</summary>
        public bool PostScale(float sx, float sy)
        {
            A *= sx; B *= sx; C *= sx;
            D *= sy; E *= sy; F *= sy;
            return true;
        }

        /// <summary>Applies a rotation by degrees about (px, py) after the current transform.</summary>
        public bool PostRotate(float degrees, float px, float py)
        {
            double radians = degrees * Math.PI / 180;
            float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
            PostConcat(cos, -sin, px - cos * px + sin * py, sin, cos, py - sin * px - cos * py);
            return true;
        }

        public bool PostTranslate(float dx, float dy)
        {
            C += dx;
            F += dy;
            return true;
        }

        void PostConcat(float a, float b, float c, float d, float e, float f)
        {
            float na = a * A + b * D, nb = a * B + b * E, nc = a * C + b * F + c;
            float nd = d * A + e * D, ne = d * B + e * E, nf = d * C + e * F + f;
            A = na; B = nb; C = nc; D = nd; E = ne; F = nf;
        }

        /// <summary>Transforms points given as x0, y0, x1, y1, ... in place.</summary>
        public void MapPoints(float[] pts)
        {
            for (int i = 0; i + 1 < pts.Length; i += 2)
            {
                float x = pts[i], y = pts[i + 1];
                pts[i] = A * x + B * y + C;
                pts[i + 1] = D * x + E * y + F;
            }
        }
    }

    /// <summary>
    /// Draws onto a bitmap. Drawing is a renderer's work and is not rebuilt: the pixels stay as
    /// they are; the save/translate state is kept.
    /// </summary>
    public partial class Canvas : Java.Lang.Object
    {
        readonly Stack<(float x, float y)> _saved = new Stack<(float, float)>();

        public Canvas(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public float TranslateX { get; private set; }

        public float TranslateY { get; private set; }

        public void DrawText(string text, float x, float y, Paint paint)
        {
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
        }

        public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint)
        {
        }

        public int Save()
        {
            _saved.Push((TranslateX, TranslateY));
            return _saved.Count;
        }

        public void Restore()
        {
            if (_saved.Count == 0)
                throw new InvalidOperationException("Underflow in restore - more restores than saves");
            (TranslateX, TranslateY) = _saved.Pop();
        }

        public void Translate(float dx, float dy)
        {
            TranslateX += dx;
            TranslateY += dy;
        }
    }
}
