// Stand-in for XamSvg.XamForms' SvgImageSource: an image source whose picture is SVG art, made into a bitmap by the platform's handler.
using Xamarin.Forms;
using XamSvg.Shared.Cross;

namespace XamSvg.XamForms
{
    public class SvgImageSource : ImageSource
    {
        const string Prefix = "xamsvg:";

        /// <summary>
        /// A file source named "xamsvg:ART" stands for the art ART, e.g. "xamsvg:res:images.Logo".
        /// </summary>
        public SvgImageSource(FileImageSource source)
        {
            var file = source?.File ?? string.Empty;
            Svg = file.StartsWith(Prefix) ? file.Substring(Prefix.Length) : file;
        }

        public string Svg { get; set; }

        public string ColorMapping { get; set; }

        /// <summary>
        /// The bitmap's size in pixels; 0 takes the art's own size.
        /// </summary>
        public double Width { get; set; }

        public double Height { get; set; }

        public SvgFillMode FillMode { get; set; }
    }
}
