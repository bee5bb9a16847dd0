using Android.App;
using Android.Widget;
using Plugin.Toasts;
using AView = Android.Views.View;

namespace VesselViewMobile.Droid.Renderers
{
    /// <summary>
    /// The app's toast layout: the title over the description in one text view. Drawing it is the
    /// renderer's work and is not rebuilt on this machine.
    /// </summary>
    public class ToastLayoutCustomRenderer : IToastLayoutCustomRenderer
    {
        public AView Render(Activity activity, ToastNotificationType type, string title, string description, object context)
        {
            var text = new TextView(activity);
            text.Text = string.IsNullOrEmpty(description) ? title : title + "\n" + description;
            return text;
        }
    }
}
