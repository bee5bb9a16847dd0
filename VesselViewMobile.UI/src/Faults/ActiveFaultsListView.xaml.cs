/*
 * Handles a tap on a row in the active-fault list. A signed-in user goes to a FaultDetailPage for
 * the tapped DisplayFault. A user who is not signed in gets a login popup instead. Its confirm
 * action shows an activity popup, tries a cloud login, pops the top popup, and then shows either a
 * success toast or, when the message is "error", a timeout alert. After every event the list
 * selection is cleared so the same row can be tapped again.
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
    public partial class ActiveFaultsListView : ContentView
    {
        public ActiveFaultsListView()
        {
            InitializeComponent();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end raises this event again with a null item. This
            // check makes that second call do nothing except clear the selection again.
            if (e.SelectedItem != null)
            {
                var _cloud = DependencyService.Get<ICloudService>();
                if (!_cloud.IsUserAuthenticated)
                {
                    var loginModal = new ModalAlertPage(AppResources.FaultDetail,AppResources.FaultLogInToAccessDetailedInfo, AppResources.LogInButton,
                    async () =>
                    {
                       await PopupNavigation.Instance.PushAsync(new ModalActivityIndicator());
                        var (success, message) = await _cloud.LoginAsync(false);
                        // The pop only happens if some popup is still on the stack, so it is
                        // skipped when nothing is there to pop.
                        if (PopupNavigation.Instance.PopupStack.Any())
                        {
                            await PopupNavigation.Instance.PopAsync(false);
                        }
                        // A successful login only shows a toast and does not open the detail page.
                        // A failure whose message is not "error" ends with no feedback.
                        if (success)
                        {
                            await DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Success,  AppResources.LoggedIn,  AppResources.YouHavSuccessfullyLoggedIn, TimeSpan.FromSeconds(2));
                        }
                        else if (message == "error")
                        {
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage( AppResources.Error,  AppResources.LoginAttemptTimedOutCheckInternetConnection,  AppResources.OK));
                        }
                       
                    },  AppResources.Cancel);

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
