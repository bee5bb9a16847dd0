/*
 * Returns the WebView URL prefix for files packaged in the APK's assets folder, against which
 * local web content resolves.
 */
using VesselViewMobile.UI.Controls.Web;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.Web.BaseURL_Android))]

namespace VesselViewMobile.Droid.Web
{
    public class BaseURL_Android : IBaseUrl
    {
        public string Get()
        {
            return "file:///android_asset/";
        }
    }
}
