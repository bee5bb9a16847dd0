/*
 * Records the SVG as a Picture rather than pixels. Parse creates a fresh Picture before base
 * parsing so BeginRecording can record into it at the rounded bounds size. Svg wraps the picture
 * with the declared and computed bounds, or is null if parsing failed.
 */
using System.Xml;
using System.Threading;
using Android.Graphics;

namespace XamSvg
{
	internal class DroidSvgHandler : BaseDroidSvgHandler
	{
		Picture picture;
		public Svg Svg => !ParseSucceeded ? null : new Svg(picture, new RectF(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom),
			new RectF(computedBounds.Left, computedBounds.Top, computedBounds.Right, computedBounds.Bottom));

		public override void Parse(XmlReader xmlReader, CancellationToken cancel)
		{
			picture = new Picture();
			base.Parse(xmlReader, cancel);
		}

		public override void BeginRecording()
		{
			mCanvas = picture.BeginRecording((int)(bounds.Width + .5f), (int)(bounds.Height + .5f));
			// Shifts the content so the bounds' top-left lands at the picture's origin.
			if(bounds.Left != 0 || bounds.Top != 0)
				mCanvas.Translate(-bounds.Left, -bounds.Top);
		}

		public override void EndRecording() => picture.EndRecording();
	}
}
