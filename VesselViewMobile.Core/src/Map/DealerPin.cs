/*
 * Map pin for a dealer that tracks and toggles whether that dealer is stored as the user's
 * preferred dealer. The constructor and RefreshPreferredDealerStatus look up the stored record by
 * DealerId through the repository helper. PreferredDealerCommand runs the tap handler, which
 * either creates and saves a new record from the pin's own fields or flags the held record as
 * deleted. IsPreferredDealer raises a change notification on every set, so bound views follow the
 * state.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GenericDataAccess;
using GenericDataAccess.Dealer;

using Xamarin.Forms;

using VesselViewMobile.Core.Cloud;

using VesselViewMobile.Core.DeviceInfo;

namespace VesselViewMobile.Core.Map
{
    public class DealerPin : PoiPinWithPhone
    {
        IPreferredDealer _preferredDealer;
        bool _isPreferredDealer;
        public string DealerId { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Postal { get; set; }
        public string Country { get; set; }

        public bool IsPreferredDealer { 
            get { return _isPreferredDealer; }
            set
            {
                _isPreferredDealer = value;
                OnPropertyChanged("IsPreferredDealer");
            }
        }
        public ICommand PreferredDealerCommand { get; set; }

        /// <summary>
        /// Two dealer pins are equal when their DealerId strings match, whatever their other fields
        /// hold; any object that is not a DealerPin is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(!(obj is DealerPin)) return false;
            return ((DealerPin)obj).DealerId == DealerId;
        }

        public DealerPin(string dealerId)
        {
            DealerId = dealerId;
            // The command runs the async tap handler through a lambda, so the pin toggles on each
            // command execution.
            PreferredDealerCommand = new Command(async () => await OnPreferredDealerTap());
            _preferredDealer = DependencyService.Get<IRepositoryHelper>().GetByKey<IPreferredDealer>(DealerId);
            // As in RefreshPreferredDealerStatus, a record marked deleted is not preferred.
            IsPreferredDealer = _preferredDealer != null && !_preferredDealer.IsDeleted;
        }

        /// <summary>
        /// Does nothing beyond re-reading the stored preferred-dealer state.
        /// </summary>
        public void HeyLookAtMe()
        {
            RefreshPreferredDealerStatus();
        }

        public void RefreshPreferredDealerStatus()
        {
            _preferredDealer = DependencyService.Get<IRepositoryHelper>().GetByKey<IPreferredDealer>(DealerId);
            IsPreferredDealer = _preferredDealer != null && !_preferredDealer.IsDeleted;
            OnPropertyChanged("IsPreferredDealer");
        }

        async Task OnPreferredDealerTap()
        {
            var cloudSvc = DependencyService.Get<ICloudService>();
            // Not preferred: tapping creates and saves a record; otherwise tapping
            // marks it deleted and forgets it.
            if(!IsPreferredDealer)
            {
                // Position supplies the coordinates, the timestamp is the current UTC time in
                // ticks, and the record is tied to the cloud service's current user.
                _preferredDealer = DependencyService.Get<IDataObjectFactory>().CreatePreferredDealer(
                    DealerId,
                    Title,
                    Address,
                    City,
                    State,
                    Postal,
                    Country,
                    Phone,
                    Url,
                    Position.Latitude,
                    Position.Longitude,
                    DateTime.Now.ToUniversalTime().Ticks,
                    cloudSvc.UserId
                    );
                _preferredDealer.Save();
                IsPreferredDealer = true;
                // The saved record is sent along with the message so subscribers receive the
                // dealer's details.
                MessagingCenter.Send(this, "PreferredDealerPopupTrigger", _preferredDealer);
            }
            else
            {
                // A failure while flagging the record is only logged; the pin still drops its
                // record and shows as not preferred.
                try
                {
                    _preferredDealer.SetIsDeleted(true);
                    _preferredDealer.SetIsSynced(false);
                }
                catch (Exception e)
                {
                    SystemLog.Instance.Error("DealerPin.OnPreferredDealerTap Remove Preferred Dealer Failure msg: " + e.Message);
                }
                _preferredDealer = null;
                IsPreferredDealer = false;
            }
        }
    }
}
