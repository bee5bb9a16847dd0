/*
 * Fetches boat profiles from the registered profile service once at construction and exposes them
 * as an observable collection for list binding.
 */
using VesselViewMobile.Core;
using VesselViewMobile.UI.ViewModels;
using GenericDataAccess.Profile;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using VesselViewMobile.Core.Profile;
using System.Linq;

namespace VesselViewMobile.UI.Features.Profile
{
    public class OfflineBoatProfileSelectionViewModel : BaseViewModel
    {
        IProfileService _profileService;
        
        public OfflineBoatProfileSelectionViewModel()
        {
            _profileService = DependencyService.Get<IProfileService>();

            // ToList takes a one-time snapshot of the returned profiles.
            var profileList = _profileService.GetProfiles().ToList();
            ProfileList = new ObservableCollection<IBoatProfile>(profileList);
        }

        ObservableCollection<IBoatProfile> _profileList;
        public ObservableCollection<IBoatProfile> ProfileList
        {
            get => _profileList;
            set
            {
                _profileList = value;
                // Notifies bindings when the whole collection is replaced; item adds and removals
                // notify through the collection itself.
                OnPropertyChanged(nameof(ProfileList));
            }
        }
    }
}
