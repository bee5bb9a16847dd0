/*
 * Renders the SVG straight into a bitmap of fixed pixel size. BeginRecording allocates an ARGB
 * bitmap and scales the canvas so the rounded SVG bounds fill it, then moves the bounds' top-left
 * to the origin. SvgBitmap stays null until parsing succeeds.
 */
using Android.Graphics;

namespace XamSvg
{
	internal class DroidDesignerSvgHandler : BaseDroidSvgHandler
	{
		readonly int bitmapWidth, bitmapHeight;
		Bitmap svgBitmap;
		public Bitmap SvgBitmap
		{
			get
			{
				if (!ParseSucceeded) return null;
				return svgBitmap;
			}
		}

		public DroidDesignerSvgHandler(int width, int height)
		{
			bitmapWidth = width;
			bitmapHeight = height;
		}

		public override void BeginRecording()
		{
			svgBitmap = Bitmap.CreateBitmap(bitmapWidth, bitmapHeight, Bitmap.Config.Argb8888);
			mCanvas = new Canvas(svgBitmap);
			mCanvas.DrawColor(Color.Transparent);

			// Bounds are rounded to whole units first, e.g. a 200-pixel bitmap over a 49.6-wide
			// SVG gives 200 / 50 = 4.
			float scaleW = (float)bitmapWidth / (int)(bounds.Width + .5f);
			float scaleH = (float)bitmapHeight / (int)(bounds.Height + .5f);
			mCanvas.Scale(scaleW, scaleH);

			// Scale is applied before translate, so the shift is in SVG units.
			if(bounds.Left != 0 || bounds.Top != 0)
				mCanvas.Translate(-bounds.Left, -bounds.Top);			
		}

		public override void EndRecording()
		{}
	}
}
