// Stand-in for XamSvg.XamForms' SvgImage: a view that names the SVG art it shows; drawing it is a renderer's work, so it stays blank here.
using Xamarin.Forms;

namespace XamSvg.XamForms
{
    public class SvgImage : View
    {
        /// <summary>
        /// The art, e.g. "res:images.EngineTab" for an SVG embedded in Config.ResourceAssembly.
        /// </summary>
        public static readonly BindableProperty SvgProperty =
            BindableProperty.Create(nameof(Svg), typeof(string), typeof(SvgImage));

        public string Svg
        {
            get => (string)GetValue(SvgProperty);
            set => SetValue(SvgProperty, value);
        }
    }
}
