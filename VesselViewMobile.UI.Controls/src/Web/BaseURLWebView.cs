using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Web
{
    /// <summary>
    /// The WebView the pages give HTML that loads bundled files by relative path; they set the
    /// source's BaseUrl from IBaseUrl. Apart from its type it is a plain WebView.
    /// </summary>
    public class BaseURLWebView : WebView
    {
    }
}
