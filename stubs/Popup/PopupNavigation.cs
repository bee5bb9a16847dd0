// Stand-in for Rg.Plugins.Popup.Services' PopupNavigation: the stack of open popups, changed on the main thread.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// Unlike Rg.Plugins.Popup's PopupNavigation, this stub has no RemovePageAsync and raises no
    /// Pushing, Pushed, Popping or Popped events.
    /// </summary>
    public class PopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        /// <summary>
        /// A copy, bottom first; the last page is the one on top.
        /// </summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_stack) return _stack.ToArray(); }
        }

        /// <summary>
        /// Animations are not drawn here, so animate changes nothing.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                lock (_stack)
                {
                    if (_stack.Contains(page))
                        throw new InvalidOperationException("The page has already been pushed.");
                    _stack.Add(page);
                }
                page.SendAppearing();
            });
        }

        public Task PopAsync(bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                if (!PopTop())
                    throw new InvalidOperationException("There is no page in the popup stack.");
            });
        }

        public Task PopAllAsync(bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                while (PopTop())
                {
                }
            });
        }

        bool PopTop()
        {
            PopupPage page;
            lock (_stack)
            {
                if (_stack.Count == 0)
                    return false;
                page = _stack[_stack.Count - 1];
                _stack.RemoveAt(_stack.Count - 1);
            }
            page.SendDisappearing();
            return true;
        }
    }
}
