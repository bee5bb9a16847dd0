using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.WebView
{
    /// <summary>
    /// Binds a WebViewPageX to the given address: the view model makes itself the page's binding
    /// context, so callers only keep the page.
    /// </summary>
    public class WebViewPageXViewModel : BaseViewModel
    {
        public string Url { get; }

        public WebViewPageXViewModel(Page page, string url)
        {
            Url = url;
            page.BindingContext = this;
        }
    }
}
