using System;
using System.Linq;
using Plugin.Toasts;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Popups;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Faults
{
    public partial class SavedFaultsListView : ContentView
    {
        public SavedFaultsListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selecting a fault needs a cloud login; without one, the user is offered a login and does
        /// not get the details.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // If nothing selected, do nothing
            if (e.SelectedItem != null)
            {
                // Must be logged in with the cloud to see these details
                var _cloud = DependencyService.Get<ICloudService>();
                // When not logged in, the detail page is not opened even after a successful login;
                // the user has to tap the fault again.
                if (!_cloud.IsUserAuthenticated)
                {
                    // We're not logged in, so show a prompt asking if they want to log in
                    var loginPopup = new ModalAlertPage(
                        AppResources.FaultDetail,
                        AppResources.FaultLogInToAccessDetailedInfo,
                        AppResources.LogInButton,
                        async () =>
                        {
                            // Start our info popup
                            await PopupNavigation.Instance.PushAsync(new ModalActivityIndicator(), true);

                            // Start our login process
                            (bool success, string message) = await _cloud.LoginAsync(false);

                            // Close our info popup
                            if (PopupNavigation.Instance.PopupStack.Any())
                            {
                                // Checked first, because popping from an empty popup stack would
                                // fail.
                                await PopupNavigation.Instance.PopAsync(false);
                            }

                            // Show a status popup of the result
                            if (success)
                            {
                                await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Success,
                                    AppResources.LoggedIn,
                                    AppResources.YouHavSuccessfullyLoggedIn,
                                    TimeSpan.FromSeconds(2));
                            }
                            else if (message == "error")
                            {
                                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                                    AppResources.Error,
                                    AppResources.LoginAttemptTimedOutCheckInternetConnection,
                                    AppResources.OK));
                            }
                        }, AppResources.Cancel);

                    // A failed push here still deselects the row below, so the same item can be
                    // picked again.
                    await PopupNavigation.Instance.PushAsync(loginPopup, true);
                }
                else
                {
                    // Otherwise, load the detail view
                    var p = new FaultDetailPage((DisplayFault)e.SelectedItem);
                    await Navigation.PushAsync(p);
                }
            }

            // Deselect the list item no matter what
            ((ListView)sender).SelectedItem = null;
        }
    }
}
