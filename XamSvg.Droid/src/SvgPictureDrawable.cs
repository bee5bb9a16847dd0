/*
 * Draws a recorded Picture, or its pressed variant, inside the drawable's bounds. Bounds changes
 * and the ForcedSize and FillMode setters recompute a cached target rectangle that Draw reads.
 * Draw mirrors the output for right-to-left layouts when AutoMirrored is on. On
 * hardware-accelerated canvases below API 28 it first rasterizes the picture into a bitmap. State
 * changes switch the pressed flag and redraw.
 */
using System;
using System.Linq;
using Size = System.Drawing.Size;
using XamSvg.Shared;
using XamSvg.Shared.Cross;
using XamSvg.Shared.Utils;

using Android.OS;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace XamSvg
{
	public class SvgPictureDrawable : Drawable
	{
		/// <summary>
		/// Shared counter; each instance takes the next value as its id in trace messages.
		/// </summary>
		private static int lastDrawableId = 1;

		private readonly int drawableId = lastDrawableId++;
		private Rect lastBound;
		private readonly RectF svgBounds;
		/// <summary>
		/// Target offset and size computed by ComputeCachedBounds and read by Draw.
		/// </summary>
		private int cachedOffsetX;
		private int cachedOffsetY;
		private float cachedBoundsW;
		private float cachedBoundsH;

		private readonly ILogger logger = Config.NativeLogger;

		public bool TraceEnabled { get; set; }

		private bool autoMirrored;
		public int SvgId { get; set; }

		public Picture Picture { get; }
		public Picture PicturePressed { get; }

		public bool IsPressed { get; private set; }
		public override bool AutoMirrored
		{
			get => this.autoMirrored;
			set => this.autoMirrored = value;
		}
		public Android.Views.LayoutDirection MyLayoutDirection { get; set; }

		private readonly Paint paint = new Paint();

		private readonly Matrix matrix = new Matrix();

		public SvgPictureDrawable(Picture pic, RectF svgBounds, Picture picPressed = null)
		{
			this.Picture = pic;
			this.PicturePressed = picPressed;
			this.svgBounds = svgBounds;
		}

		protected SvgPictureDrawable(IntPtr ptr, JniHandleOwnership owner) : base(ptr, owner)
		{ }

		private Size? forcedSize;
		public Size? ForcedSize
		{
			get => this.forcedSize;
			set
			{
				this.forcedSize = value;
				ComputeCachedBounds();
			}
		}

		private SvgFillMode fillMode;
		public SvgFillMode FillMode
		{
			get => this.fillMode;
			set
			{
				this.fillMode = value;
				ComputeCachedBounds();
			}
		}

		/// <summary>
		/// The target size comes from ForcedSize, else the last bounds, else 0. In non-Fill modes
		/// the rounded SVG size is scaled to the target and centered, e.g. left 10, target width
		/// 300, scaled width 200 gives an X offset of 10 + (int)(50 + 0.5) = 60. In Fill mode the
		/// picture stretches over the whole target.
		/// </summary>
		private void ComputeCachedBounds()
		{
			int dstW = ForcedSize?.Width ?? lastBound?.Width() ?? 0;
			int dstH = ForcedSize?.Height ?? lastBound?.Height() ?? 0;

			if (FillMode != SvgFillMode.Fill)
			{
				// Null SVG bounds count as size 0.
				double w = Math.Round(svgBounds?.Width() ?? 0), h = Math.Round(svgBounds?.Height() ?? 0);
				var scale = DimensionExtensions.Scale(ref w, ref h, dstW, dstH, FillMode);
				cachedBoundsW = (float)w;
				cachedBoundsH = (float)h;
				cachedOffsetX = (lastBound?.Left ?? 0)  + (int)((dstW - cachedBoundsW) / 2.0f + 0.5f);
				cachedOffsetY = (lastBound?.Top ?? 0) + (int)((dstH - cachedBoundsH) / 2.0f + 0.5f);
			}
			else
			{
				cachedOffsetX = lastBound?.Left ?? 0;
				cachedOffsetY = lastBound?.Top ?? 0;
				cachedBoundsW = dstW;
				cachedBoundsH = dstH;
			}
		}

		public override void Draw(Canvas canvas)
		{
			// Nothing is drawn until non-empty bounds are known.
			if (lastBound == null || lastBound.IsEmpty || this.Picture == null)
				return;

			var isMirrored = this.AutoMirrored && MyLayoutDirection == Android.Views.LayoutDirection.Rtl;

			logger.Trace(() => $"svg{SvgId} drawable{drawableId} fillMode:{this.FillMode} cachedBounds:{cachedBoundsW}x{cachedBoundsH} cachedOffset:{cachedOffsetX}x{cachedOffsetY} svgBounds:{svgBounds.Width()}x{svgBounds.Height()} RTL:{isMirrored} autoMirrored:{this.AutoMirrored} LayoutDirection:{MyLayoutDirection}", TraceEnabled);

			int checkpoint = canvas.Save();

			// Mirroring flips horizontally about the bounds: x becomes left plus right minus x.
			if (isMirrored)
			{
				this.matrix.Reset();
				// With bounds 10 to 110, x = 10 maps to 110 and x = 110 maps to 10.
				this.matrix.PostTranslate((float)(lastBound.Left + lastBound.Right), 0);
				this.matrix.PreScale(-1, 1);
				// The flip is combined with any transform the caller had already applied;
				// RestoreToCount below puts it back.
				canvas.Concat(this.matrix);
			}

			if (canvas.IsHardwareAccelerated && (int)Build.VERSION.SdkInt < 28)
			{
				//In HardwareAccelertaed mode picture drawing instructions are not rendered.
				//Software rendering is recommended. If you want to use hardware acceleration you should convert to Bitmap first
				logger.Trace(() => $"svg{SvgId} drawable{drawableId} The owning View is HardwareAccelerated and ApiLevel < 28. Svg will draw slowly. Use SetLayerType(LayerType.Software, null); to disable hardware acceleration on the view and avoid this message", TraceEnabled);

				using (var bitmap = Bitmap.CreateBitmap((int)Math.Floor(cachedBoundsW), (int)Math.Floor(cachedBoundsH), Bitmap.Config.Argb8888))
				{

					// The canvas density is copied so that DrawBitmap does not rescale the bitmap
					// between densities.
					bitmap.Density = canvas.Density;
					using (var bitmapCanvas = new Canvas(bitmap))
					{
						bitmapCanvas.DrawColor(Color.Transparent);
						var box = new Rect(0, 0, (int)Math.Floor(cachedBoundsW), (int)Math.Floor(cachedBoundsH));


						// The pressed picture is used only when pressed and one was supplied.
						var pic = IsPressed && PicturePressed != null ? PicturePressed : Picture;

						bitmapCanvas.DrawPicture(pic, box);
					}

					// Only this path uses paint, so SetAlpha and SetColorFilter take effect only
					// when drawing through the bitmap.
					canvas.DrawBitmap(bitmap, cachedOffsetX, cachedOffsetY, paint);
					bitmap.Recycle();
				}
			}
			else
			{
				canvas.DrawColor(Color.Transparent);
				// DrawPicture stretches the picture to fill this box in canvas coordinates.
				var box = new Rect(cachedOffsetX, cachedOffsetY, (int)Math.Floor(cachedOffsetX + cachedBoundsW), (int)Math.Floor(cachedOffsetY + cachedBoundsH));

				var pic = IsPressed && PicturePressed != null ? PicturePressed : Picture;
				canvas.DrawPicture(pic, box);
			}

			// Undoes the mirror matrix and any other changes made since the Save.
			canvas.RestoreToCount(checkpoint);
		}

		public override void SetBounds(int left, int top, int right, int bottom)
		{
			logger.Trace(() => $"svg{SvgId} drawable{drawableId} SetBounds to {left},{top},{right},{bottom}", TraceEnabled);

			// base.SetBounds can trigger OnBoundsChange; the copy stored next then replaces the
			// reference kept there.
			base.SetBounds(left, top, right, bottom);
			var r = new Rect(left, top, right, bottom);
			this.lastBound = r;
			ComputeCachedBounds();
		}

		protected override void OnBoundsChange(Rect bounds)
		{
			logger.Trace(() => $"svg{SvgId} drawable{drawableId} OnBoundsChange {bounds.Left},{bounds.Top},{bounds.Right},{bounds.Bottom}", TraceEnabled);

			// Keeps the passed Rect itself, not a copy.
			this.lastBound = bounds;
			ComputeCachedBounds();
		}

		/// <summary>
		/// Returning true lets OnStateChange receive state updates.
		/// </summary>
		public override bool IsStateful => true;

		/// <summary>
		/// -3 is PixelFormat.Translucent.
		/// </summary>
		public override int Opacity => -3;

		public override int IntrinsicWidth
		{
			get
			{
				var rect = new Rect();
				GetPadding(rect);
				// Rounds to the nearest pixel, e.g. 99.6 becomes 100, then adds the padding
				// rectangle's width.
				return (int)(0.5f + (ForcedSize?.Width ?? svgBounds.Width())) + rect.Width();
			}
		}

		public override int IntrinsicHeight
		{
			get
			{
				var rect = new Rect();
				GetPadding(rect);
				return (int)(0.5f + (ForcedSize?.Height ?? svgBounds.Height())) + rect.Height();
			}
		}

		public override void SetColorFilter(ColorFilter cf) => this.paint.SetColorFilter(cf);

		public override void SetAlpha(int alpha) => this.paint.Alpha = alpha;

		protected override bool OnStateChange(int[] states)
		{
			// Focused counts as pressed too; it redraws and returns true only when the flag
			// changes.
			var pressed = states.Any(state => state == Android.Resource.Attribute.StatePressed || state == Android.Resource.Attribute.StateFocused);
			if (pressed != IsPressed)
			{
				IsPressed = pressed;
				InvalidateSelf();
				return true;
			}
			return false;
		}
	}
}
