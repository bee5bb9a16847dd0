// Stand-in for Android.Webkit.WebView (Mono.Android): the native web view behind the Forms WebView.
// Page loading and drawing are the renderer's business and are not rebuilt.
using Android.Content;

namespace Android.Webkit
{
    public class WebView : Android.Views.ViewGroup
    {
        public WebView(Context context) : base(context)
        {
        }
    }
}
