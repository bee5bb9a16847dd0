// Stand-in for Rg.Plugins.Popup's Popup: start-up on the activity, and the back button going to the top popup first.
using System;
using Android.Content;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        static Context _context;

        /// <summary>
        /// Keeps the activity the popups are shown over.
        /// </summary>
        public static void Init(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// With a popup open, back goes to the top one, which is closed unless it handles back
        /// itself, and the activity's handler is not called. With none open, the handler runs.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count == 0)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!stack[stack.Count - 1].SendBackButtonPressed())
                _ = PopupNavigation.Instance.PopAsync();
            return true;
        }
    }
}
