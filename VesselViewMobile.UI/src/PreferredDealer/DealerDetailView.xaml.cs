/*
 * Handles the buttons of the dealer detail view, each acting on the view model's current dealer:
 * calling it, opening its website, opening a maps app at its coordinates, and setting or clearing
 * it as preferred dealer. Orientation changes arrive through MessagingCenter and are applied as
 * visual states to both the portrait and landscape grids. Dispose removes that subscription, and
 * the owning page calls it on disappearing. Preferred-dealer changes are written through the
 * data-access services and then announced with a "PREFERRED_DEALER_UPDATE" message carrying the
 * dealer id.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Shared.Device;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Navigation;
using VesselViewMobile.Globalization.Resx;
using GenericDataAccess;

using GenericDataAccess.Dealer;

namespace VesselViewMobile.UI.Features.PreferredDealer
{
    public partial class DealerDetailView : ContentView, IDisposable
    {
        private DealerDetailViewModel _vm;
        /// <summary>
        /// Resolved when the view is created; it supplies the user id stored with a new
        /// preferred-dealer record.
        /// </summary>
        ICloudService _cloudService = Xamarin.Forms.DependencyService.Get<ICloudService>();

        public DealerDetailView(DealerDetailViewModel vm)
        {
            _vm = vm;
            InitializeComponent();

            // The subscription stays in place until Dispose; each message re-applies the named
            // state to both grids.
            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged", (sender, arg) =>
            {
                OnOrientationChanged(arg);
            });

            // Applies the orientation state already recorded by the navigation page, because the
            // message only reports later changes.
            VisualStateManager.GoToState(PortraitGrid, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(LandscapeGrid, MainNavigationPage.OrientationState);
        }

        private void OnOrientationChanged(string state)
        {
            VisualStateManager.GoToState(PortraitGrid, state);
            VisualStateManager.GoToState(LandscapeGrid, state);
        }

        /// <summary>
        /// This is an async void event handler. Android dials straight away, iOS may first show a
        /// confirmation popup, and any other platform does nothing.
        /// </summary>
        public async void CallDealer(object sender, EventArgs e)
        {
            var dealer = _vm.Dealer;

            string device = Device.RuntimePlatform;

            switch (device)
            {
                case Device.Android:
                    Device.OpenUri(new Uri("tel:" + dealer.Phone));
                    break;
                case Device.iOS:
                    bool makeCall = true;
                    var device1 = DependencyService.Get<IDeviceInfo>();

                    // Reads the version as "major.minor". For example, "10.3.1" gives major 10 and
                    // minor 3, so makeCall becomes false and the number is dialed directly. "9.3"
                    // keeps makeCall true and shows the popup, and so does a version string
                    // without a dot.
                    if (device1.OsVersion.Contains('.'))
                    {
                        var versions = device1.OsVersion.Split('.');
                        var majorVersion = Convert.ToInt32(versions[0]);
                        if (majorVersion > 10)
                        {
                            makeCall = false;
                        }
                        else if (majorVersion == 10)
                        {
                            if (Convert.ToInt32(versions[1]) >= 3)
                            {
                                makeCall = false;
                            }
                        }
                    }

                    if (makeCall)
                    {
                        // The popup shows the number; its Call action dials, and Cancel has no
                        // action.
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage(dealer.Phone, "", AppResources.Call, () => { Device.OpenUri(new Uri("tel:" + dealer.Phone)); }, AppResources.Cancel, null)
                        , true);
                    } 
                    else
                    {
                        Device.OpenUri(new Uri("tel:" + dealer.Phone));
                    }

                    break;
            }
        }

        public void GoToWebsite(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(_vm.Dealer.Url));
        }

        public void GetDirections(object sender, EventArgs e)
        {
            var dealer = _vm.Dealer;
            var latitude = dealer.Latitude;
            var longitude = dealer.Longitude;

            // Uses invariant-culture formatting so the decimal separator is always a dot and the
            // comma only separates the coordinate pair.
            string locationParam = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", latitude, longitude);
            // queryParam is always empty here, so Android searches by coordinates. For example,
            // 44.5 and -88.1 with name "Marina" give "geo:0,0?q=44.5,-88.1(Marina)".
            string queryParam = "";
            string url;

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    url = string.Concat("geo:0,0?q=", (!string.IsNullOrWhiteSpace(queryParam) ? queryParam : locationParam), "(", dealer.Name, ")");
                    break;

                case Device.iOS:
                    // Only the iOS branch escapes the dealer name; ll carries the coordinate pair.
                    url = "http://maps.apple.com/?q=" + Uri.EscapeUriString(dealer.Name) + "&ll=" + locationParam;
                    break;

                case Device.UWP:
                    url = "bingmaps:?cp=" + locationParam + "&q=" + dealer.Name;
                    break;

                default:
                    url = string.Empty;
                    break;
            }

            Device.OpenUri(new Uri(url));
        }

        public async void SetAsPreferredDealer(object sender, EventArgs e)
        {
            var dealer = _vm.Dealer;
            var dataAccess = Xamarin.Forms.DependencyService.Get<IDataObjectFactory>();

            // The record copies every address and contact field of the dealer and stamps the
            // current time as UTC ticks.
            IPreferredDealer preferredDealer = dataAccess.CreatePreferredDealer(dealer.Id, dealer.Name, dealer.Address, dealer.City, dealer.State,
                dealer.Postal, dealer.Country, dealer.Phone, dealer.Url, dealer.Latitude, dealer.Longitude, DateTime.Now.ToUniversalTime().Ticks, _cloudService.UserId);
            // The record is saved before the in-memory flag is set and the update message is sent.
            preferredDealer.Save(true);

            dealer.IsPreferredDealer = true;

            MessagingCenter.Send<ContentView, string>(this, "PREFERRED_DEALER_UPDATE", dealer.Id);

            // Once the dealer is saved as preferred, this asks whether the dealer may contact the
            // user. Yes sets contact permission on the saved record, and No leaves it unchanged.
            var modelPage = new ModalAlertPage(" ", string.Format(AppResources.AllowDealerToContactYou, dealer.Name),
                AppResources.Yes, () =>
                {
                    preferredDealer.SetContactPermission(true);
                }, AppResources.No, null);

            await PopupNavigation.Instance.PushAsync(modelPage);
        }

        public async void RemovePreferredDealer(object sender, EventArgs e)
        {
            var dealer = _vm.Dealer;
            // Nothing changes unless the user taps OK. The stored record is then marked deleted
            // and unsynced rather than removed, the dealer's flag is cleared, and the update
            // message is sent.
            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.PreferredDealer, string.Format(AppResources.RemoveDealerAsPreferredDealer, dealer?.Name), AppResources.OK, async () =>
            {
                var helper = DependencyService.Get<IRepositoryHelper>();
                var preferredDealer = helper.GetByKey<IPreferredDealer>(dealer?.Id);
                preferredDealer.SetIsDeleted(true);
                preferredDealer.SetIsSynced(false);
                dealer.IsPreferredDealer = false;

                MessagingCenter.Send<ContentView, string>(this, "PREFERRED_DEALER_UPDATE", dealer.Id);
            }, AppResources.Cancel, null));
        }

        /// <summary>
        /// Only the orientation subscription is released here.
        /// </summary>
        public void Dispose()
        {
            MessagingCenter.Unsubscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged");
        }
        
    }
}
