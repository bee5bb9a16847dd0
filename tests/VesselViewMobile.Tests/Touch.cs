using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// The user's touches on what the app shows, on the main thread as on the phone.
    /// </summary>
    static class Touch
    {
        public static Task<T> Main<T>(Func<T> action) => Device.InvokeOnMainThreadAsync(action);

        public static Task Main(Action action) => Device.InvokeOnMainThreadAsync(action);

        /// <summary>
        /// The app on the phone's screen: made once, as the activity loads it.
        /// </summary>
        public static Task<App> Shown() => Main(() =>
        {
            if (!(Application.Current is App app))
            {
                Application.Current = app = new App();
                app.MainPage.IsPlatformEnabled = true;
            }
            return app;
        });

        /// <summary>
        /// The page on top of the app's navigation.
        /// </summary>
        public static Page Top => Application.Current.MainPage.Navigation.NavigationStack.Last();

        /// <summary>
        /// The screen as the user leaves it between uses: no popup, the app's main page.
        /// </summary>
        public static Task ClearScreen() => Main(async () =>
        {
            await PopupNavigation.Instance.PopAllAsync(false);
            await Application.Current.MainPage.Navigation.PopToRootAsync(false);
        });

        public static Task Push(Page page) => Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.Navigation.PushAsync(page));

        public static async Task Until(Func<bool> condition, string what = "the app")
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (!await Main(condition))
            {
                Assert.True(DateTime.UtcNow < deadline, what + " did not answer in time.");
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// The popup of that kind on top, once it is shown.
        /// </summary>
        public static async Task<T> Popup<T>() where T : PopupPage
        {
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is T, typeof(T).Name);
            return await Main(() => (T)PopupNavigation.Instance.PopupStack.Last());
        }

        public static IEnumerable<Element> All(Element root) =>
            new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(All));

        /// <summary>
        /// The visible texts, as the screen shows them.
        /// </summary>
        public static IEnumerable<string> Texts(Element root) =>
            All(root).OfType<VisualElement>().Where(v => v.IsVisible).Select(v => (v as Label)?.Text ?? (v as Button)?.Text).Where(t => t != null);

        public static Task Tap(Element root, string text) =>
            Main(() => All(root).OfType<Button>().First(b => b.Text == text).SendClicked());

        /// <summary>
        /// Types the text into the first field, then taps the button.
        /// </summary>
        public static Task Enter(Element root, string text, string button) => Main(() =>
        {
            All(root).OfType<Entry>().First().Text = text;
            All(root).OfType<Button>().First(b => b.Text == button).SendClicked();
        });
    }
}
