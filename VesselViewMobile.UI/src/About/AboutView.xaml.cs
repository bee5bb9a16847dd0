/*
 * Code-behind for an About view that wires five tap recognizers declared in XAML to handlers. Each
 * handler briefly dims its matching icon and then asks the view model to run the matching social
 * action. All handlers share one boolean flag, which is checked and set before the animation and
 * cleared in a finally block. Exceptions are written to the system log rather than rethrown,
 * because async void handlers have no caller that could observe them.
 */
namespace VesselViewMobile.UI.Features.About
{
    using System;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using VesselViewMobile.Core.DeviceInfo;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView : ContentView
    {
        /// <summary>
        /// Supplied by the caller and used only to forward the five social actions once an icon's
        /// fade finishes.
        /// </summary>
        private AboutViewModel _vm;
        /// <summary>
        /// Shared by all five handlers; a handler runs its animation and action only when this is
        /// false on entry.
        /// </summary>
        private bool _tapLock;

        public AboutView(AboutViewModel vm)
        {
            _vm = vm;
            // Must run before the subscriptions below, because the tap recognizers are created
            // from XAML here and are null until then.
            InitializeComponent();
            TwitterTap.Tapped += TwitterTapOnTapped;
            FacebookTap.Tapped += FacebookTapOnTapped;
            InstagramTap.Tapped += InstagramTapOnTapped;
            YouTubeTap.Tapped += YouTubeTapOnTapped;
            TumblrTap.Tapped += TumblrTapOnTapped;
        }

        private async void TumblrTapOnTapped(object sender, EventArgs eventArgs) {
            try
            {
                if (!_tapLock)
                {
                    _tapLock = true;
                    // Two 125 ms fades, to half opacity and back to full, so the view model is
                    // called about 250 ms after the tap.
                    await IconTumblr.FadeTo(0.5, 125, Easing.SinInOut);
                    await IconTumblr.FadeTo(1, 125, Easing.SinInOut);
                    _vm.OnTumblrExecuted();
                }
            }
            catch (Exception exc)
            {
                // Only the exception message is logged; the stack trace is dropped.
                SystemLog.Instance.Error("AboutView.xaml.cs TumblrTap ex: " + exc.Message);
            }
            finally
            {
                // Runs on every exit from the handler, including when the check above skipped the
                // body.
                _tapLock = false;
            }
        }

        /// <summary>
        /// Same pattern as the Tumblr handler, applied to the YouTube icon and action.
        /// </summary>
        private async void YouTubeTapOnTapped(object sender, EventArgs eventArgs)
        {
            try
            {
                if (!_tapLock)
                {
                    _tapLock = true;
                    await IconYouTube.FadeTo(0.5, 125, Easing.SinInOut);
                    await IconYouTube.FadeTo(1, 125, Easing.SinInOut);
                    _vm.OnYouTubeExecuted();
                }
            }
            catch (Exception exc)
            {
                SystemLog.Instance.Error("AboutView.xaml.cs YouTubeTap ex: " + exc.Message);
            }
            finally
            {
                _tapLock = false;
            }
        }

        /// <summary>
        /// Same pattern, applied to the Instagram icon and action.
        /// </summary>
        private async void InstagramTapOnTapped(object sender, EventArgs eventArgs)
        {
            try
            {
                if (!_tapLock)
                {
                    _tapLock = true;
                    await IconInstagram.FadeTo(0.5, 125, Easing.SinInOut);
                    await IconInstagram.FadeTo(1, 125, Easing.SinInOut);
                    _vm.OnInstagramExecuted();
                }
            }
            catch (Exception exc)
            {
                SystemLog.Instance.Error("AboutView.xaml.cs InstagramTap ex: " + exc.Message);
            }
            finally
            {
                _tapLock = false;
            }
        }

        /// <summary>
        /// Same pattern, applied to the Facebook icon and action.
        /// </summary>
        private async void FacebookTapOnTapped(object sender, EventArgs eventArgs)
        {
            try
            {
                if (!_tapLock)
                {
                    _tapLock = true;
                    await IconFacebook.FadeTo(0.5, 125, Easing.SinInOut);
                    await IconFacebook.FadeTo(1, 125, Easing.SinInOut);
                    _vm.OnFacebookExecuted();
                }
            }
            catch (Exception exc)
            {
                SystemLog.Instance.Error("AboutView.xaml.cs FacebookTap ex: " + exc.Message);
            }
            finally
            {
                _tapLock = false;
            }
        }

        /// <summary>
        /// Same pattern, applied to the Twitter icon and action.
        /// </summary>
        private async void TwitterTapOnTapped(object sender, EventArgs eventArgs)
        {
            try
            {
                if (!_tapLock)
                {
                    _tapLock = true;
                    await IconTwitter.FadeTo(0.5, 125, Easing.SinInOut);
                    await IconTwitter.FadeTo(1, 125, Easing.SinInOut);
                    _vm.OnTwitterExecuted();
                }
            }
            catch (Exception exc)
            {
                SystemLog.Instance.Error("AboutView.xaml.cs TwitterTap ex: " + exc.Message);
            }
            finally
            {
                _tapLock = false;
            }

        }
    }

}
