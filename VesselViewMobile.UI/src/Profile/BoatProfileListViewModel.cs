/*
 * Holds the saved boat profiles for the list view. They are loaded from IProfileService once in
 * the constructor and reloaded after each delete. HasSavedProfiles is recomputed with every load,
 * so bindings can show an empty state.
 */
using System.Collections.Generic;
using System.Windows.Input;
using GenericDataAccess.Profile;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Profile
{
    public class BoatProfileListViewModel : BaseViewModel
    {
        private IProfileService _profileService;

        private List<IBoatProfile> _savedProfiles;
        private bool _hasSavedProfiles;
        public ICommand EditProfileCommand { get; set; }
        public List<IBoatProfile> SavedProfiles
        {
            get => _savedProfiles;
            set
            {
                // This compares references, so only assigning a different list instance raises
                // PropertyChanged. Changes made inside the same list are not reported to bindings.
                if (value != _savedProfiles)
                {
                    _savedProfiles = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public bool HasSavedProfiles
        {
            get => _hasSavedProfiles;
            set
            {
                if (value != _hasSavedProfiles)
                {
                    _hasSavedProfiles = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Set once from the constructor argument. The list view reads it to decide whether a tap
        /// selects an offline profile.
        /// </summary>
        public bool OfflineSelectionMode { get; set; }

        public BoatProfileListViewModel(bool offlineSelectionMode = false)
        {
            _profileService = DependencyService.Get<IProfileService>();
            SavedProfiles = _profileService.GetProfiles();
            // An empty profile list makes this false. The setter raises no change when the value
            // is already false.
            HasSavedProfiles = SavedProfiles.Count > 0;
            OfflineSelectionMode = offlineSelectionMode;
        }

        public void RemoveProfile(IBoatProfile boatProfile)
        {
            _profileService.DeleteProfile(boatProfile);
            SavedProfiles = _profileService.GetProfiles();
            HasSavedProfiles = SavedProfiles.Count > 0;
        }
    }
}
