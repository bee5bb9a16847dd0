/*
 * Shows the saved faults list and opens the detail page for a tapped fault, but only for a
 * signed-in cloud user. Other users are offered a login prompt instead.
 */
using System;
using System.Linq;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.UI.Controls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Globalization.Resx;
using Plugin.Toasts;

namespace VesselViewMobile.UI.Features.Faults
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SavedFaultsView_Connected : ContentView
    {
        public SavedFaultsView_Connected()
        {
            InitializeComponent();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end raises this handler again with null, and this
            // check skips that call.
            if (e.SelectedItem != null)
            {
                ICloudService cloud = DependencyService.Get<ICloudService>();
                // Signed-out users get a popup whose Log In action runs the sign-in. The detail
                // page is not opened from this path, even when the sign-in succeeds.
                if (!cloud.IsUserAuthenticated)
                {
                    // Cloud access is required to get more fault detail
                    var loginToCloudPopup = new ModalAlertPage(AppResources.FaultDetail,
                        AppResources.FaultLogInToAccessDetailedInfo,
                        AppResources.LogInButton,
                        async () =>
                        {
                            await PopupNavigation.Instance.PushAsync(new ModalActivityIndicator(), true);
                            var (success, message) = await cloud.LoginAsync(false);
                            // The busy indicator is popped only when the popup stack is not empty,
                            // so nothing is popped if it has already been dismissed.
                            if (PopupNavigation.Instance.PopupStack.Any()) await PopupNavigation.Instance.PopAsync(false);
                            if (success)
                            {
                                await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Success,
                                    AppResources.LoggedIn,
                                    AppResources.YouHavSuccessfullyLoggedIn,
                                    TimeSpan.FromSeconds(2), null, false);
                            }
                            else if (message == "error")
                            {
                                // Only the "error" message gets the timeout alert. Other failures
                                // close the indicator and show nothing.
                                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                                        AppResources.Error,
                                        AppResources.LoginAttemptTimedOutCheckInternetConnection, AppResources.OK, null, false),
                                    true);
                            }
                        }, AppResources.Cancel);
                    await PopupNavigation.Instance.PushAsync(loginToCloudPopup, true);
                }
                else
                {
                    // The selected item must be a DisplayFault, because the cast throws otherwise.
                    FaultDetailPage faultDetailPage = new FaultDetailPage((DisplayFault) e.SelectedItem);
                    await Navigation.PushAsync(faultDetailPage);
                }
            }

            //Deselect the item
            ((ListView) sender).SelectedItem = null;
        }
    }
}
