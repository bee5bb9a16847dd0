/*
 * Handles taps in the blocked-fault list. A user already signed in to the cloud service goes to a
 * FaultDetailPage for the tapped DisplayFault. Anyone else sees a login popup. Confirming it
 * pushes an activity popup, awaits a cloud login, pops the top popup if one exists, and then shows
 * a success toast or, for the message "error", a timeout alert. The selection is reset afterwards
 * so the row can be tapped again.
 */
using System;
using System.Linq;
using Plugin.Toasts;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Faults
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlockedFaultsListView : ContentView
    {
        public BlockedFaultsListView()
        {
            InitializeComponent();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The reset of SelectedItem at the end fires this handler a second time with null, and
            // this check skips that call.
            if (e.SelectedItem != null)
            {
                var _cloud = DependencyService.Get<ICloudService>();
                if (!_cloud.IsUserAuthenticated)
                {
                    var loginModal = new ModalAlertPage(AppResources.FaultDetail, AppResources.FaultLogInToAccessDetailedInfo, AppResources.LogInButton,
                    async () =>
                    {
                        await PopupNavigation.Instance.PushAsync(new ModalActivityIndicator());
                        var (success, message) = await _cloud.LoginAsync(false);
                        // This guards the pop so it only runs when the popup stack still holds an
                        // entry.
                        if (PopupNavigation.Instance.PopupStack.Any())
                        {
                            await PopupNavigation.Instance.PopAsync(false);
                        }
                        // After a successful login the user has to tap the row again to reach the
                        // details. Failures with any message other than "error" show nothing.
                        if (success)
                        {
                            await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Success, AppResources.LoggedIn, AppResources.YouHavSuccessfullyLoggedIn, TimeSpan.FromSeconds(2));
                        }
                        else if (message == "error")
                        {
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Error, AppResources.LoginAttemptTimedOutCheckInternetConnection, AppResources.OK));
                        }

                    }, AppResources.Cancel);

                    await PopupNavigation.Instance.PushAsync(loginModal);

                }
                else
                {
                    var page = new FaultDetailPage((DisplayFault)e.SelectedItem);
                    await Navigation.PushAsync(page);
                }


            }
            ((ListView)sender).SelectedItem = null;
        }
    }
}
