/*
 * Parses SVG XML on Android by drawing each shape element straight onto mCanvas, a canvas that a
 * subclass supplies in BeginRecording. Parse runs in a fixed order: base.Parse first, then the
 * base paint is replaced with an Android SVGPaint built from ColorMapper, then ParseInternal walks
 * the elements. ParseSucceeded is set only if ParseInternal returns without throwing, and the
 * computed bounds are read from the paint after that. Shape parse callbacks pass the same canvas
 * and paint to static or shared parsers, and transforms nest through pushTransform and
 * popTransform.
 */
using System.Xml;
using System.Threading;
using System.Collections.Generic;

using Android.Graphics;

namespace XamSvg
{
	using XamSvg.Shared.Internal;
	using XamSvg.Utils;
	using XamSvg.Internals;
	using XamSvg.Internals.Utils;
	using XamSvg.Internals.Filters;

	internal abstract class BaseDroidSvgHandler : BaseSvgHandler, IPlatformSvgHandler
	{
		/// <summary>
		/// Hides the base field with a typed view of it, so the cast fails if the base paint is not
		/// an SVGPaint.
		/// </summary>
		protected new SVGPaint mSVGPaint => (SVGPaint)base.mSVGPaint;
		protected Canvas mCanvas;

		/// <summary>
		/// Scratch rectangle reused by the ellipse and rect parsers, so one instance serves every
		/// element.
		/// </summary>
		readonly RectF mRect = new RectF();
		readonly SVGPathParser pathParser = new SVGPathParser();

		/// <summary>
		/// Stores this instance in the base class's platform field so base callbacks reach the
		/// Android implementation.
		/// </summary>
		protected BaseDroidSvgHandler() => platform = this;

		public override void Parse(XmlReader xmlReader, CancellationToken cancel)
		{
			base.Parse(xmlReader, cancel);
			base.mSVGPaint = new SVGPaint(ColorMapper);
			ParseInternal(xmlReader, cancel);
			ParseSucceeded = true;
			computedBounds = mSVGPaint.getComputedBounds();
		}

		/// <summary>
		/// Returns true only when a transform attribute parsed to a matrix and the canvas state was
		/// saved; callers should call popTransform only after a true result, because only then is
		/// there a Save to restore.
		/// </summary>
		public bool pushTransform(Dictionary<string, string> pAttributes)
		{
			string transform = pAttributes.GetStringAttribute("transform");
			if (transform == null)
			{
				return false;
			}

			Matrix matrix = SVGTransformParser.ParseTransform(transform);
			if (matrix == null)
			{
				return false;
			}

			mCanvas.Save();
			mCanvas.Concat(matrix);
			return true;
		}

		public void popTransform() => mCanvas.Restore();

		public abstract void BeginRecording();
		public abstract void EndRecording();

		protected override void parseFilterElementGaussianBlur(Dictionary<string, string> pAttributes)
		{
			// The blur is appended to whichever filter is current, which is cast to SVGFilter.
			SVGFilterElementGaussianBlur blur = mSVGPaint.ParseFilterElementGaussianBlur(pAttributes);
			((SVGFilter)mCurrentSVGFilter).AddFilterElement(blur);
		}

		/// <summary>
		/// Each shape parser draws directly onto mCanvas, so it must already be set by
		/// BeginRecording.
		/// </summary>
		protected override void ParsePath(SVGProperties properties) => pathParser.parse(properties, mCanvas, mSVGPaint);

		protected override void ParsePolygon(SVGProperties properties) => SVGPolygonParser.parse(properties, mCanvas, mSVGPaint);

		protected override void ParsePolyline(SVGProperties svgProperties) => SVGPolylineParser.parse(svgProperties, mCanvas, mSVGPaint);

		protected override void ParseEllipse(SVGProperties svgProperties) => SVGEllipseParser.parse(svgProperties, mCanvas, mSVGPaint, mRect);

		protected override void ParseCircle(SVGProperties svgProperties) => SVGCircleParser.Parse(svgProperties, mCanvas, mSVGPaint);

		protected override void ParseLine(SVGProperties svgProperties) => SVGLineParser.parse(svgProperties, mCanvas, mSVGPaint);

		protected override void ParseRect(SVGProperties svgProperties) => SvgRectParser.Parse(svgProperties, mCanvas, mSVGPaint, mRect);
	}
}
