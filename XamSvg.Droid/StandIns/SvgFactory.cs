// Stand-in for XamSvg's Android SvgFactory: finds the SVG, reads its size (viewBox, else width/height) and gives a drawable or bitmap of that size; the library's parser and painter are not in the repo, so the art itself stays blank.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using XamSvg.Shared;
using XamSvg.Shared.Cross;
using XamSvg.Shared.Utils;
using Size = System.Drawing.Size;

namespace XamSvg
{
	public static class SvgFactory
	{
		/// <summary>
		/// Art embedded in Config.ResourceAssembly, e.g. "res:images.Logo" for ...images.Logo.svg.
		/// </summary>
		const string ResourcePrefix = "res:";

		/// <summary>
		/// SVG text given inline, e.g. "string:&lt;svg ...".
		/// </summary>
		const string StringPrefix = "string:";

		static readonly Regex Number = new Regex(@"^\s*([-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?)\s*(px)?\s*$");

		/// <summary>
		/// Null when the SVG can't be found or read, or when cancelled.
		/// </summary>
		public static SvgPictureDrawable GetDrawable(Context context, string svg, CancellationToken cancel, ISvgColorMapper colorMapper, SvgFillMode fillMode, IMatrix viewportTransform)
			=> CreateDrawable(ReadBounds(svg, cancel), fillMode, cancel);

		/// <summary>
		/// The app's raw resources are not on this machine, so a raw resource is never found (null).
		/// </summary>
		public static SvgPictureDrawable GetDrawable(Context context, int svgRawResourceId, CancellationToken cancel, ISvgColorMapper colorMapper, SvgFillMode fillMode, IMatrix viewportTransform)
			=> null;

		/// <summary>
		/// As GetDrawable, shown at width x height when both are positive.
		/// </summary>
		public static Drawable GetDrawableForDesigner(Context context, string svg, int width, int height, CancellationToken cancel, ISvgColorMapper colorMapper, SvgFillMode fillMode, IMatrix viewportTransform)
		{
			var drawable = GetDrawable(context, svg, cancel, colorMapper, fillMode, viewportTransform);
			if (drawable != null && width > 0 && height > 0)
				drawable.ForcedSize = new Size(width, height);
			return drawable;
		}

		/// <summary>
		/// The SVG's size fitted into width x height by fillMode (0 does not constrain, so 0 x 0
		/// gives the SVG's own size); empty when it can't be found or read.
		/// </summary>
		public static SizeF GetBounds(Context context, string svg, int width, int height, SvgFillMode fillMode, CancellationToken cancel)
		{
			var bounds = ReadBounds(svg, cancel);
			if (bounds == null)
				return SizeF.Empty;
			double w = bounds.Width(), h = bounds.Height();
			DimensionExtensions.Scale(ref w, ref h, width, height, fillMode);
			return new SizeF((float)w, (float)h);
		}

		/// <summary>
		/// A blank bitmap of the fitted size (see GetBounds); null when the SVG can't be read or the
		/// size rounds to nothing.
		/// </summary>
		public static Bitmap GetBitmap(Context context, string svg, int width, int height, CancellationToken cancel, ISvgColorMapper colorMapper, SvgFillMode fillMode)
		{
			var size = GetBounds(context, svg, width, height, fillMode, cancel);
			int w = (int)Math.Round(size.Width), h = (int)Math.Round(size.Height);
			if (w < 1 || h < 1 || cancel.IsCancellationRequested)
				return null;
			return Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
		}

		static SvgPictureDrawable CreateDrawable(RectF bounds, SvgFillMode fillMode, CancellationToken cancel)
		{
			if (bounds == null || cancel.IsCancellationRequested)
				return null;
			return new SvgPictureDrawable(new Picture(), bounds) { FillMode = fillMode };
		}

		/// <summary>
		/// The viewBox, else (0, 0, width, height); null when the SVG is not found, not XML, not an
		/// svg element or has no usable size.
		/// </summary>
		static RectF ReadBounds(string svg, CancellationToken cancel)
		{
			if (cancel.IsCancellationRequested)
				return null;
			using (var reader = Open(svg))
			{
				if (reader == null)
					return null;
				try
				{
					using (var xml = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
					{
						if (xml.MoveToContent() != XmlNodeType.Element || xml.LocalName != "svg")
							return null;
						var viewBox = xml.GetAttribute("viewBox")?.Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
						if (viewBox?.Length == 4 && viewBox.All(v => ParseLength(v) != null))
						{
							float x = ParseLength(viewBox[0]).Value, y = ParseLength(viewBox[1]).Value;
							float w = ParseLength(viewBox[2]).Value, h = ParseLength(viewBox[3]).Value;
							return w > 0 && h > 0 ? new RectF(x, y, x + w, y + h) : null;
						}
						float? width = ParseLength(xml.GetAttribute("width")), height = ParseLength(xml.GetAttribute("height"));
						return width > 0 && height > 0 ? new RectF(0, 0, width.Value, height.Value) : null;
					}
				}
				catch (XmlException e)
				{
					Config.NativeLogger?.Trace(() => $"svg unreadable: {e.Message}", true);
					return null;
				}
			}
		}

		/// <summary>
		/// "string:" text, "res:" art or plain SVG text; null for anything else or art not found.
		/// </summary>
		static TextReader Open(string svg)
		{
			if (string.IsNullOrWhiteSpace(svg))
				return null;
			if (svg.StartsWith(StringPrefix))
				return new StringReader(svg.Substring(StringPrefix.Length));
			if (svg.TrimStart().StartsWith("<"))
				return new StringReader(svg);
			if (!svg.StartsWith(ResourcePrefix))
				return null;

			var assembly = Config.ResourceAssembly;
			var name = svg.Substring(ResourcePrefix.Length);
			var resource = assembly?.GetManifestResourceNames().FirstOrDefault(n => n == name + ".svg" || n.EndsWith("." + name + ".svg"));
			if (resource == null)
			{
				Config.NativeLogger?.Trace(() => $"svg art not found: {svg}", true);
				return null;
			}
			return new StreamReader(assembly.GetManifestResourceStream(resource));
		}

		/// <summary>
		/// A number with no unit or "px"; percentages and other units give null.
		/// </summary>
		static float? ParseLength(string text)
		{
			var match = text == null ? null : Number.Match(text);
			if (match == null || !match.Success)
				return null;
			return float.Parse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}
}
