// Stand-in for Plugin.Toasts' Android ToastNotificatorImplementation (Toasts.Forms.Plugin 2.x): a toast
// shows on the screen for its duration and can be tapped.
using System;
using System.Collections.Generic;
using System.Linq;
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

        static readonly List<(string Text, TaskCompletionSource<bool> Tapped)> _showing = new List<(string, TaskCompletionSource<bool>)>();

        /// <summary>The texts of the toasts on screen now, oldest first.</summary>
        public static IReadOnlyList<string> Showing
        {
            get { lock (_showing) return _showing.Select(t => t.Text).ToList(); }
        }

        /// <summary>The user taps the showing toast with that text (a clickable one); false if none shows.</summary>
        public static bool Tap(string text)
        {
            TaskCompletionSource<bool> toast;
            lock (_showing)
                toast = _showing.FirstOrDefault(t => t.Text == text).Tapped;
            return toast != null && toast.TrySetResult(true);
        }

        /// <summary>
        /// Shows the toast for its duration: true if the user taps it (and it is clickable) before, false when its time runs out.
        /// </summary>
        public async Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true)
        {
            var shown = (_renderer?.Render(_activity, type, title, description, context) as TextView)?.Text ?? title + " - " + description;
            Console.WriteLine($"[toast] {type}: {shown}");
            var toast = (shown, new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously));
            lock (_showing)
                _showing.Add(toast);
            var tapped = await Task.WhenAny(toast.Item2.Task, Task.Delay(duration)) == toast.Item2.Task && clickable;
            lock (_showing)
                _showing.Remove(toast);
            return tapped;
        }
    }
}
