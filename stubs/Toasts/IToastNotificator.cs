// Stand-in for Plugin.Toasts' IToastNotificator and ToastNotificationType (Toasts.Forms.Plugin 2.x).
using System;
using System.Threading.Tasks;

namespace Plugin.Toasts
{
    public enum ToastNotificationType
    {
        Info,
        Success,
        Error
    }

    public interface IToastNotificator
    {
        /// <summary>
        /// Completes when the toast goes away: true if the user tapped it, false if its time ran out.
        /// </summary>
        Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true);
    }
}
