// Stand-in for Plugin.Toasts' Android ToastNotificatorImplementation (Toasts.Forms.Plugin 2.x).
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using Xamarin.Forms;

[assembly: Dependency(typeof(Plugin.Toasts.ToastNotificatorImplementation))]

namespace Plugin.Toasts
{
    /// <summary>
    /// Builds a toast's view with the app's layout renderer; its text is what the phone shows.
    /// </summary>
    public interface IToastLayoutCustomRenderer
    {
        Android.Views.View Render(Activity activity, ToastNotificationType type, string title, string description, object context);
    }

    public class ToastNotificatorImplementation : IToastNotificator
    {
        static Activity _activity;
        static IToastLayoutCustomRenderer _renderer;

        public static void Init(Activity activity, IToastLayoutCustomRenderer renderer)
        {
            _activity = activity;
            _renderer = renderer;
        }

        /// <summary>
        /// No one can tap a printed line, so the toast always ends by its time running out.
        /// </summary>
        public async Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true)
        {
            var shown = (_renderer?.Render(_activity, type, title, description, context) as TextView)?.Text;
            Console.WriteLine($"[toast] {type}: {shown ?? title + " - " + description}");
            await Task.Delay(duration);
            return false;
        }
    }
}
