/*
 * Shows the binding context's Url in a full-page web view. Navigating sets the page's IsBusy and
 * Navigated clears it. A spinner placed over the web view is bound to IsBusy, so it runs only
 * while a page loads.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace VesselViewMobile.UI.Features.WebView
{
    /// <summary>
    /// A page showing one web address inside the app, with a spinner while it loads. The address
    /// comes from the binding context (WebViewPageXViewModel).
    /// </summary>
    public class WebViewPageX : ContentPage
    {
        public WebViewPageX()
        {
            BackgroundColor = Color.Black;
            On<iOS>().SetUseSafeArea(true);

            var webView = new Xamarin.Forms.WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            webView.SetBinding(Xamarin.Forms.WebView.SourceProperty, "Url");
            webView.Navigating += (sender, e) => IsBusy = true;
            webView.Navigated += (sender, e) => IsBusy = false;

            var spinner = new ActivityIndicator { Color = Color.Red, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            // The source is this page, because BindingContext is the view model while IsBusy
            // belongs to the page.
            spinner.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(IsBusy), source: this));
            spinner.SetBinding(IsVisibleProperty, new Binding(nameof(IsBusy), source: this));

            var grid = new Grid();
            // The grid has no row or column definitions, so both children share one cell. The
            // spinner, added later, is drawn on top and centred.
            grid.Children.Add(webView);
            grid.Children.Add(spinner);
            Content = grid;
        }
    }
}
