/*
 * Bindable wrapper for one dealer, built either from a stored preferred-dealer record or from a
 * cloud Dealer search result. It adds formatted address and distance text, plus presence checks,
 * for the list and detail views. Its preferred flag and contact permission are looked up in the
 * local repository for the current cloud user, matching on Id. Changing ContactPermission writes
 * straight back to the stored record and starts a preferred-dealer sync.
 */
using GenericDataAccess.Dealer;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.PreferredDealer
{
    public class DisplayDealer : BaseViewModel
    {

        public DisplayDealer() { }

        /// <summary>
        /// Used for records already in the repository; distances stay null. ContactPermission is
        /// assigned through its setter, so when the stored permission is true, the setter writes
        /// the same value back and starts a sync.
        /// </summary>
        public DisplayDealer(IPreferredDealer dealer)
        {
            Id = dealer.Id;
            Address = dealer.Address;
            City = dealer.City;
            Country = dealer.Country;
            Latitude = dealer.Latitude;
            Longitude = dealer.Longitude;
            Name = dealer.Name;
            Phone = dealer.Phone;
            Postal = dealer.Postal;
            State = dealer.State;
            Url = dealer.Url;
            IsPreferredDealer = CheckIsPreferredDealer();
            ContactPermission = CheckContactPermission();
        }

        /// <summary>
        /// Coordinates come from the result's GeoJson position, and missing distances become 0.
        /// ContactPermission is not read here and stays false.
        /// </summary>
        public DisplayDealer(Dealer dealer)
        {
            Id = dealer.Id;
            Address = dealer.Address;
            City = dealer.City;
            Country = dealer.Country;
            Latitude = dealer.GeoJson.Latitude;
            Longitude = dealer.GeoJson.Longitude;
            Name = dealer.Name;
            Phone = dealer.Phone;
            Postal = dealer.Postal;
            State = dealer.State;
            Url = dealer.Url;
            Miles = dealer.Miles ?? 0;
            Kilometers = dealer.Kilometers ?? 0;
            IsPreferredDealer = CheckIsPreferredDealer();
        }

        public string Id { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Postal { get; set; }
        public string State { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Read from user settings on each access, so it follows the current unit setting.
        /// </summary>
        public bool IsMetric => DependencyService.Get<IUserSettings>().IsMetric;
        public double? Miles { get; set; }
        public double? Kilometers { get; set; }
        public string DisplayAddress
        {
            get
            {
                var cityStateZip = GetCityStateZip();
                // The separator is added whenever either part has text. Address "1 Main St" with
                // City "Springfield", State "WI" and Postal "12345" gives "1 Main St, Springfield,
                // WI 12345", while a blank Address gives ", Springfield, WI 12345".
                if (!string.IsNullOrWhiteSpace(Address) || !string.IsNullOrWhiteSpace(cityStateZip))
                {
                    return Address + ", " + cityStateZip;
                }

                return string.Empty;
            }
        }

        public string DisplayAddressFull
        {
            get
            {
                // Address, the city-state-postal line and Country always get a line each, blank
                // lines included; Phone and Url get one only when present. The text ends with a
                // line break.
                var sb = new StringBuilder();
                sb.AppendLine(Address);
                sb.AppendLine(GetCityStateZip());
                sb.AppendLine(Country);
                if (!string.IsNullOrEmpty(Phone))
                    sb.AppendLine(Phone);
                if (!string.IsNullOrEmpty(Url))
                    sb.AppendLine(Url);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Miles 12.5 shows as "12.5 Miles", and a null value, as left by the IPreferredDealer
        /// constructor, shows as " Miles".
        /// </summary>
        public string DisplayMiles => Miles.ToString() + " Miles";

        /// <summary>
        /// Same pattern for kilometres: 3 gives "3 Kilometer".
        /// </summary>
        public string DisplayKilometers => Kilometers.ToString() + " Kilometer";

        public bool HasWebsite => !string.IsNullOrEmpty(Url);

        public bool HasPhone => !string.IsNullOrWhiteSpace(Phone);

        /// <summary>
        /// A coordinate that is exactly zero counts as missing, so a dealer on the equator or the
        /// prime meridian, or the 0,0 demo dealer, has no location.
        /// </summary>
        public bool HasLocation => Latitude != 0.0 && Longitude != 0.0;


        private bool _isPreferredDealer = false;
        public bool IsPreferredDealer
        {
            get { return _isPreferredDealer; }
            set
            {
                // Raises a change on every set, even with an unchanged value, so bindings refresh
                // whenever OnPreferredDealerUpdate reassigns it.
                _isPreferredDealer = value;
                OnPropertyChanged(nameof(IsPreferredDealer));
            }
        }

        private bool _contactPermission = false;
        public bool ContactPermission
        {
            get { return _contactPermission; }
            set
            {
                // The guard means the write-back and the sync run only on an actual change.
                if(_contactPermission != value)
                {
                    _contactPermission = value;
                    OnPropertyChanged(nameof(ContactPermission));
                    // The stored record is found by Id and updated. SyncPreferredDealers(false) is
                    // then started without awaiting, so the setter returns before the sync ends.
                    var preferredDealer = DependencyService.Get<GenericDataAccess.IRepositoryHelper>().GetByKey<GenericDataAccess.Dealer.IPreferredDealer>(Id);
                    preferredDealer.SetContactPermission(value);
                    DependencyService.Get<ISyncService>().SyncPreferredDealers(false);
                }
            }
        }


        #region Amenities

        /// <summary>
        /// Each amenity list starts empty. Its setter replaces the whole list and notifies, while
        /// adding to the existing list in place raises no change.
        /// </summary>
        private List<string> _services = new List<string>();
        public List<string> Services
        {
            get { return _services; }
            set
            {
                _services = value;
                OnPropertyChanged(nameof(Services));
            }
        }

        private List<string> _sales = new List<string>();
        public List<string> Sales
        {
            get { return _sales; }
            set
            {
                _sales = value;
                OnPropertyChanged(nameof(Sales));
            }
        }

        private List<string> _languages = new List<string>();
        public List<string> SpokenLanguages
        {
            get { return _languages; }
            set
            {
                _languages = value;
                OnPropertyChanged(nameof(SpokenLanguages));
            }
        }

        private List<string> _boatBrands = new List<string>();
        public List<string> BoatBrands
        {
            get { return _boatBrands; }
            set
            {
                _boatBrands = value;
                OnPropertyChanged(nameof(BoatBrands));
            }
        }

        private List<string> _amenities = new List<string>();
        public List<string> Amenities
        {
            get { return _amenities; }
            set
            {
                _amenities = value;
                OnPropertyChanged(nameof(Amenities));
            }
        }
        #endregion

        //Check if dealer is the user's current preferred dealer
        public bool CheckIsPreferredDealer()
        {
            var repo = DependencyService.Get<GenericDataAccess.IRepositoryHelper>();
            var cloudService = DependencyService.Get<ICloudService>();
            // Loads every stored preferred dealer for the current cloud user and looks for this
            // Id; a matching record alone makes the dealer preferred.
            var preferred = repo.GetAllFromRepository<IPreferredDealer>(cloudService.UserId, false).FirstOrDefault(x => x.Id == Id);

            return preferred != null ? true : false;
        }

        //Check if user has given dealer permission to contact them
        public bool CheckContactPermission()
        {
            var repo = DependencyService.Get<GenericDataAccess.IRepositoryHelper>();
            var cloudService = DependencyService.Get<ICloudService>();
            var preferred = repo.GetAllFromRepository<IPreferredDealer>(cloudService.UserId, false).FirstOrDefault(x => x.Id == Id);

            // With no stored record, the permission is false.
            return preferred != null ? preferred.ContactPermission : false;
        }

        private string GetCityStateZip()
        {
            StringBuilder sb = new StringBuilder();
            // Each part is added only when non-blank and carries its own leading separator, so a
            // missing City with State "WI" and Postal "12345" gives ", WI 12345".
            if (!string.IsNullOrWhiteSpace(City))
            {
                sb.Append(City);
            }

            if (!string.IsNullOrWhiteSpace(State))
            {
                sb.Append(", " + State);
            }

            if (!string.IsNullOrWhiteSpace(Postal))
            {
                sb.Append(" " + Postal);
            }

            return sb.ToString();
        }
    }
}
