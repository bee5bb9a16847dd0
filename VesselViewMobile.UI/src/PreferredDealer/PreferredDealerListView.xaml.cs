/*
 * Code-behind for a list of the user's preferred dealers. It keeps the portrait and landscape
 * layouts in step with device orientation, pushes a dealer detail page when a row is selected or
 * tapped, and opens phone, web and map links from icon taps. Each icon handler reads its target
 * from the CommandParameter of the first gesture recognizer on the tapped Image. Deleting a dealer
 * flags its repository record and then asks the shared view model to reload the list. The
 * MessagingCenter subscription made in the constructor stays active until Dispose is called.
 */
using System;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VesselViewMobile.Globalization.Resx;
using GenericDataAccess;
using GenericDataAccess.Dealer;
using VesselViewMobile.Shared.Device;

namespace VesselViewMobile.UI.Features.PreferredDealer
{
    public partial class PreferredDealerListView : ContentView, ITapLock, IDisposable
    {
        /// <summary>
        /// View model shared with the delete handler, which reloads the list through it.
        /// </summary>
        private readonly PreferredDealerListViewModel _vm;

        public PreferredDealerListView(PreferredDealerListViewModel vm)
        {
            _vm = vm;

            InitializeComponent();
            
            // Orientation changes arrive as a state name broadcast by MainNavigationPage, and the
            // subscription holds this view until Dispose unsubscribes.
            MessagingCenter.Subscribe<Navigation.MainNavigationPage, String>(this, "DeviceOrientationChanged", (sender, arg) =>
            {
                OnOrientationChanged(arg);
            }
            );
            // Applies the current orientation once at construction, because only later changes
            // arrive through the message.
            VisualStateManager.GoToState(PrefferedDealerListPortrait, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(PrefferedDealerListLandscape, MainNavigationPage.OrientationState);
        }

        private void OnOrientationChanged(string state)
        {
            // Both layout containers get the same state name, so they never disagree about
            // orientation.
            VisualStateManager.GoToState(PrefferedDealerListPortrait, state);
            VisualStateManager.GoToState(PrefferedDealerListLandscape, state);
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with a null item, and this
            // check keeps that second call from navigating.
            if (e.SelectedItem != null)
            {
                var detailPage = new DealerDetailPage(new DealerDetailViewModel((DisplayDealer)e.SelectedItem));
                await Navigation.PushAsync(detailPage);
            }

            // de-select the row
            ((ListView)sender).SelectedItem = null;
        }

        public async void OnCellClicked(object sender, EventArgs e)
        {
            // Taps made while the lock is held are ignored, and the lock is released only after
            // the push completes, so a quick double tap opens one detail page.
            if (this.AcquireTapLock())
            {
                var detailPage = new DealerDetailPage(new DealerDetailViewModel((DisplayDealer)((TappedEventArgs)e).Parameter));
                await Navigation.PushAsync(detailPage);

                this.ReleaseTapLock();
            }
            
        }

        public async void CallDealer(object sender, EventArgs e)
        {
            // The phone number comes from the CommandParameter of the first gesture recognizer
            // attached to the tapped icon.
            var tapGesture = (TapGestureRecognizer)((Image)sender).GestureRecognizers[0];
            var phoneNumber = tapGesture.CommandParameter;

            // Platforms other than Android and iOS match no case, so nothing happens.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    Device.OpenUri(new Uri("tel:" + phoneNumber?.ToString()));
                    break;
                case Device.iOS:
                    bool promptCall = true;
                    var device = DependencyService.Get<IDeviceInfo>();
                    // iOS 10.3 and later dial directly, while older versions, and any version
                    // string without a dot, first show a confirmation popup. For example, "10.2.1"
                    // gives 10 and 2, so promptCall stays true, and "11.0" gives 11, so it becomes
                    // false.
                    if(device.OsVersion.Contains("."))
                    {
                        var version = device.OsVersion.Split('.');
                        int majorVersion = Convert.ToInt32(version[0]);
                        if(majorVersion > 10)
                        {
                            promptCall = false;
                        }
                        else if(majorVersion == 10)
                        {
                            if(Convert.ToInt32(version[1]) >= 3)
                            {
                                promptCall = false;
                            }
                        }
                    }
                    if (promptCall)
                    {
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage(phoneNumber.ToString(), "", AppResources.Call,
                            () =>
                            {
                                Device.OpenUri(new Uri("tel:" + phoneNumber?.ToString()));
                            }, AppResources.Cancel), true);
                    }
                    else
                    {
                        Device.OpenUri(new Uri("tel:" + phoneNumber?.ToString()));
                    }
                    break;
            }
        }

        public void GoToWebsite(object sender, EventArgs e)
        {
            var tapGesture = (TapGestureRecognizer)((Image)sender).GestureRecognizers[0];
            var url = tapGesture.CommandParameter;
            Device.OpenUri(new Uri(url.ToString()));
        }

        public void GetDirections(object sender, EventArgs e)
        {
            var tapGesteru = (TapGestureRecognizer)((Image)sender).GestureRecognizers[0];
            DisplayDealer dealer = (DisplayDealer)tapGesteru.CommandParameter;
            // Invariant formatting keeps a dot as the decimal separator, so the comma between
            // latitude and longitude stays unambiguous, for example "45.5,-89.2".
            var coordsStr = FormattableString.Invariant($"{dealer.Latitude},{dealer.Longitude}");
            var address = Uri.EscapeUriString(dealer.DisplayAddress);

            string url;
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Device.Android:
                    // Android searches by the escaped address, falls back to coordinates when the
                    // address is blank, and appends the dealer name in parentheses.
                    url = "geo:0,0?q=" + (string.IsNullOrWhiteSpace(address) ? coordsStr : address) + "(" + dealer.Name + ")";
                    break;
                case Device.iOS:
                    // iOS queries by the escaped dealer name, centered on the coordinates.
                    url = "http://maps.apple.com/?q=" + Uri.EscapeUriString(dealer.Name) + "&ll=" + coordsStr;
                    break;
                case Device.UWP:
                    url = "bingmaps:?cp=" + coordsStr + "&q=" + dealer.Name;
                    break;
                default:
                    url = string.Empty;
                    break;
            }

            Device.OpenUri(new Uri(url));
        }

        public async void ContextDeleteOnClicked(object sender, EventArgs e)
        {
            // The dealer comes from the context menu item's CommandParameter.
            var dealer = ((MenuItem)sender).CommandParameter as DisplayDealer;

            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.PreferredDealer, String.Format(AppResources.RemoveDealerAsPreferredDealer, dealer?.Name), AppResources.OK,
                async () =>
                {
                    var repository = DependencyService.Get<IRepositoryHelper>();

                    // The record is flagged as deleted and marked unsynced rather than removed
                    // from the repository.
                    var delete = repository.GetByKey<IPreferredDealer>(dealer?.Id);
                    delete.SetIsDeleted(true);
                    delete.SetIsSynced(false);

                    // Redirection is turned off before the reload, so removing the last dealer
                    // leaves the user on this list instead of pushing the dealer search page.
                    _vm.RedirectIfNoDealers = false;

                    await _vm.GetPreferredDealers();
                }, AppResources.Cancel), true);
        }

        public void Dispose()
        {
            // Removes the orientation subscription made in the constructor.
            MessagingCenter.Unsubscribe<Navigation.MainNavigationPage, String>(this, "DeviceOrientationChanged");
        }

        public TapLockVars TapLockVars { get; set; }
    }

}
