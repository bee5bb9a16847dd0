/*
 * Scales a SizeF in place by fill mode by converting it to doubles for DimensionExtensions.Scale,
 * writing the scaled size back, and returning the scale factors as a SizeF.
 */
using System.Drawing;
using Android.Graphics;
using XamSvg.Shared.Cross;
using XamSvg.Shared.Utils;

namespace XamSvg
{
	public static class GraphicsExtensions
	{
		public static SizeF Scale(ref SizeF size, float fillWidthPixels, float fillHeightPixels, SvgFillMode fillMode)
		{
			double w = size.Width, h = size.Height;
			var scale = DimensionExtensions.Scale(ref w, ref h, fillWidthPixels, fillHeightPixels, fillMode);
			size.Width = (float)w;
			size.Height = (float)h;
			return new SizeF((float)scale.Item1, (float)scale.Item2);
		}
	}
}
