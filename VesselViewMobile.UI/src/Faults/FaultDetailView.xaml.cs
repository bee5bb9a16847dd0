/*
 * Fills the detail view's PropGifView web view with a small HTML page whose fixed full-size block
 * shows the rotatingProp.gif animation over a transparent background. The base URL comes from the
 * platform's IBaseUrl service, so the relative image path resolves against that location.
 */
using VesselViewMobile.UI.Controls.Web;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Faults
{
    public partial class FaultDetailView : ContentView
    {
        public FaultDetailView()
        {
            InitializeComponent();
            BuildWebView();
        }

        private void BuildWebView()
        {
            PropGifView.BackgroundColor = Color.Transparent;
            var source = new HtmlWebViewSource();
            source.Html = @"<html>
            <head>
                <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
            </head>
            <body>
            <div style = ""position:fixed; top: 0%; left: 0%; width: 100%; height: 100%"" >
            <img src = ""rotatingProp.gif"" />
            </body >
            </html>";
            source.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
            PropGifView.Source = source;

        }
    }
}
