// Stand-in for Plugin.Toasts' ToastNotificatorImplementation: the phone's toast, shown as a printed line that lasts its duration.
using System;
using System.Threading.Tasks;
using Plugin.Toasts;
using Xamarin.Forms;

[assembly: Dependency(typeof(ToastNotificatorImplementation))]

namespace Plugin.Toasts
{
    public class ToastNotificatorImplementation : IToastNotificator
    {
        /// <summary>
        /// No one can tap a printed line, so the toast always ends by its time running out.
        /// </summary>
        public async Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true)
        {
            Console.WriteLine($"[toast] {type}: {title} - {description}");
            await Task.Delay(duration);
            return false;
        }
    }
}
