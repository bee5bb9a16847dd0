/*
 * Code-behind for a dealer list view whose taps open a dealer's detail page, dial its phone, open
 * its website or map directions, and add or remove it as the user's preferred dealer. Each tap
 * handler reads its data from the CommandParameter of the first gesture recognizer on the tapped
 * Image, so the XAML must attach that recognizer first. Preferred-dealer changes are saved to the
 * local repository and announced through MessagingCenter under "PREFERRED_DEALER_UPDATE", so
 * DealerListViewModel can recheck that row's flag. A preferred-dealer sync then runs.
 */
using Rg.Plugins.Popup.Services;
using System;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Shared.Device;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.PreferredDealer
{
    public partial class DealerListView : ContentView
    {
        private DealerListViewModel _vm;
        /// <summary>
        /// Resolved once when the view is built; only its UserId is read, to stamp a new
        /// preferred-dealer record with its owner.
        /// </summary>
        private readonly ICloudService _cloudService = DependencyService.Get<ICloudService>();

        public DealerListView(DealerListViewModel vm)
        {
            _vm = vm;
            InitializeComponent();
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection afterwards lets the same row be tapped again. That clearing
            // fires this handler once more with a null item, which this check skips.
            if (e.SelectedItem != null)
            {
                // The selected item is cast to DisplayDealer, so the list must be bound to
                // DisplayDealer instances, as DealerListViewModel.DealersList supplies.
                var detailsPage = new DealerDetailPage(new DealerDetailViewModel((DisplayDealer)e.SelectedItem));
                await Navigation.PushAsync(detailsPage);
            }
            //Deselect Item
            ((ListView)sender).SelectedItem = null;
        }

        public async void CallDealer(object sender, EventArgs e)
        {
            //Bullet Proofing to prevent unintended calling dialogues
            var tapped = (TapGestureRecognizer)((Image)sender).GestureRecognizers[0];
            var num = tapped.CommandParameter;
            // Platforms other than Android and iOS fall to the default case, and nothing is
            // dialed.
            switch(Device.RuntimePlatform)
            {
                case "Android":
                    Device.OpenUri(new Uri("tel:" + num));
                    break;
                case "iOS":
                    var HasDialog = true;
                    var dInfo = DependencyService.Get<IDeviceInfo>();
                    // iOS versions below 10.3 get an in-app confirmation before dialing, and later
                    // ones dial directly. For example, "10.2" splits to 10 and 2 and keeps
                    // HasDialog true, while "10.3.1" (10 and 3) and "11.0" (11) both clear it. A
                    // version string with no dot keeps the confirmation.
                    if (dInfo.OsVersion.Contains("."))
                    {
                        var checkOS = dInfo.OsVersion.Split('.');
                        var OS = Convert.ToInt32(checkOS[0]);
                        if (OS > 10)
                        {
                            HasDialog = false;
                        }
                        else if (OS == 10)
                        {
                            if (Convert.ToInt32(checkOS[1]) >= 3)
                            {
                                HasDialog = false;
                            }
                        }
                    }
                    if (HasDialog)
                    {
                        // The popup shows the number as its title, with Call running the dial
                        // action and Cancel closing it.
                        await PopupNavigation.Instance.PushAsync(
                        new ModalAlertPage(num.ToString(), "", Globalization.Resx.AppResources.Call,
                            () => { Device.OpenUri(new Uri("tel:" + num?.ToString())); }, Globalization.Resx.AppResources.Cancel)
                        );
                    }
                    else
                    {
                        Device.OpenUri(new Uri("tel:" + num?.ToString()));
                    }
                    break;
                default:
                    break;
            }   
        }

        public void GoToWebsite(object sender, EventArgs e)
        {
            var tapped = (TapGestureRecognizer)((Image)sender).GestureRecognizers[0];
            var url = tapped.CommandParameter;
            Device.OpenUri(new Uri(url.ToString()));
        }

        public void GetDirections(object sender, EventArgs e)
        {
            var tapped = (TapGestureRecognizer)((Image)sender).GestureRecognizers[0];
            var displayDealerDirections = (DisplayDealer)tapped.CommandParameter;
            // InvariantCulture keeps a dot as the decimal separator, so the pair always reads
            // "lat,lng"; for example, 43.5 and -88.25 give "43.5,-88.25" whatever the device
            // locale.
            var loc = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", displayDealerDirections.Latitude, displayDealerDirections.Longitude);
            var drivemode = "";

            string url;
            switch (Device.RuntimePlatform)
            {
                case "Android":
                    // drivemode is always empty here, so the query is the coordinate pair followed
                    // by the dealer name in parentheses, e.g. "geo:0,0?q=43.5,-88.25(Demo Test
                    // Dealer)".
                    url = $"geo:0,0?q={(string.IsNullOrWhiteSpace(drivemode) ? loc : drivemode) + $"({displayDealerDirections.Name})"}";
                    break;
                case "iOS":
                    // Apple Maps gets the escaped name as the search text and the coordinates as
                    // the map position.
                    url = "http://maps.apple.com/?q=" + System.Uri.EscapeUriString(displayDealerDirections.Name) + "&ll=" + loc;
                    break;
                case "UWP":
                    url = "bingmaps:?cp=" + loc + "&q=" + displayDealerDirections.Name;
                    break;
                default:
                    url = string.Empty;
                    break;
            }
            Device.OpenUri(new Uri(url));
        }

        public async void SetAsPreferredDealer(object sender, EventArgs e)
        {
            var tapped = (TapGestureRecognizer)((Image)sender).GestureRecognizers[0];
            DisplayDealer dealer = (DisplayDealer)tapped.CommandParameter;
            var df = DependencyService.Get<GenericDataAccess.IDataObjectFactory>();
            var id = dealer.Id;
            var name = dealer.Name;
            var address = dealer.Address;
            var city = dealer.City;
            var state = dealer.State;
            var postal = dealer.Postal;
            var country = dealer.Country;

            var phone = dealer.Phone;
            var url = dealer.Url;

            var latitude = dealer.Latitude;
            var longitude = dealer.Longitude;

            // The selection time is stored as UTC ticks, together with the current cloud user's
            // id.
            var dt = DateTime.Now;
            var utc = dt.ToUniversalTime();
            var preferredDealer = df.CreatePreferredDealer(id, name, address, city, state, postal, country, phone, url,
                latitude, longitude, utc.Ticks, _cloudService.UserId);

            // Saving comes before the message, so CheckIsPreferredDealer finds the record when the
            // view model rechecks this dealer.
            preferredDealer.Save(true);
            dealer.IsPreferredDealer = true;
            MessagingCenter.Send<ContentView, string>(this, "PREFERRED_DEALER_UPDATE", dealer.Id);

            // The popup asks whether the dealer may contact the user. Only Yes records the
            // permission and syncs again; the sync after the push runs whichever button is chosen.
            ModalAlertPage popup = new ModalAlertPage(" ", string.Format(Globalization.Resx.AppResources.AllowDealerToContactYou, dealer.Name),
                            Globalization.Resx.AppResources.Yes, async () => {
                                preferredDealer.SetContactPermission(true);
                                await DependencyService.Get<Core.Cloud.ISyncService>().SyncPreferredDealers(false);
                            }, Globalization.Resx.AppResources.No);
            await PopupNavigation.Instance.PushAsync(popup);
            await DependencyService.Get<Core.Cloud.ISyncService>().SyncPreferredDealers(false);
        }

        public async void RemovePreferredDealer(object sender, EventArgs e)
        {
            var tapped = (TapGestureRecognizer)((Image)sender).GestureRecognizers[0];
            var dealer = (DisplayDealer)tapped.CommandParameter;

            // Nothing changes until the user confirms with OK.
            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(Globalization.Resx.AppResources.PreferredDealer,
                            string.Format(Globalization.Resx.AppResources.RemoveDealerAsPreferredDealer, dealer?.Name),
                            Globalization.Resx.AppResources.OK, async () =>
                            {
                                var preferredDealer = DependencyService.Get<GenericDataAccess.IRepositoryHelper>().GetByKey<GenericDataAccess.Dealer.IPreferredDealer>(dealer?.Id);
                                // The stored record is flagged as deleted and not yet synced
                                // before SyncPreferredDealers runs, while the display flag and the
                                // message update the list at once.
                                preferredDealer.SetIsDeleted(true);
                                preferredDealer.SetIsSynced(false);
                                dealer.IsPreferredDealer = false;
                                MessagingCenter.Send<ContentView, string>(this, "PREFERRED_DEALER_UPDATE", dealer.Id);
                                await DependencyService.Get<Core.Cloud.ISyncService>().SyncPreferredDealers(false);
                            }, Globalization.Resx.AppResources.Cancel));
        }
    }
}
