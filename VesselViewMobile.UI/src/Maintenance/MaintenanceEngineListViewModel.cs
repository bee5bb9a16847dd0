/*
 * Chooses a boat profile, builds its engine list and handles navigation between profile selection,
 * the engine list and each engine's maintenance view. PopulateProfiles picks a profile in one of
 * three ways: the current one, the only saved one, or one the user chooses in SelectProfileView,
 * whose tap runs ProfileTapExecuted. Either SetEnginesFromProfile or ProfileTapExecuted fills
 * _currentEngines. SetupEngine then drops empty slots, computes the smallest hours remaining for
 * each engine and publishes the ordered EngineList. That order matters, because SetupEngine copies
 * _currentEngines. This instance is the BindingContext of every page it pushes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GenericDataAccess;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.UI.Controls.Popups;
using System;
using System.Collections.Generic;
using GenericDataAccess;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Engine.Helpers;
using VesselViewMobile.Core.Maintenance;
using VesselViewMobile.UI.Navigation;

namespace VesselViewMobile.UI.Features.Maintenance
{
    public class MaintenanceEngineListViewModel : BaseViewModel
    {
        /// <summary>
        /// Engine slots for the selected profile, the input to SetupEngine. SetEnginesFromProfile
        /// or ProfileTapExecuted replaces it.
        /// </summary>
        private ObservableCollection<Engine> _currentEngines;
        /// <summary>
        /// Optional date handed to every MaintenanceViewModel created on an engine tap. It is null
        /// when the constructor gets none.
        /// </summary>
        private DateTime? _dateFromCalendar;
        /// <summary>
        /// Last pushed maintenance view, kept so it can be disposed before a replacement is
        /// created.
        /// </summary>
        private MaintenanceView _maintenanceView;

        public MaintenanceEngineListViewModel(DateTime? date = null)
        {
            EngineTapCommand = new Command(EngineTapExecuted);
            ProfileTapCommand = new Command(ProfileTapExecuted);
            _dateFromCalendar = date;
            MetricsManager.TrackEvent(eEventCategory.Maintenance, "Maintenance Engine List Page");
        }

        private ObservableCollection<Engine> _engineList;
        public ObservableCollection<Engine> EngineList
        {
            get
            {
                return _engineList;
            }
            set
            {
                _engineList = value;
                OnPropertyChanged(nameof(EngineList));
            }
        }

        private ObservableCollection<Profile> _profileList;
        public ObservableCollection<Profile> ProfileList
        {
            get
            {
                return _profileList;
            }
            set
            {
                _profileList = value;
                OnPropertyChanged(nameof(ProfileList));
            }
        }

        public ICommand EngineTapCommand { get; set; }

        public ICommand ProfileTapCommand { get; set; }

        /// <summary>
        /// SetupEngine sets this. Unlike EngineList and ProfileList, it raises no PropertyChanged.
        /// </summary>
        public bool NoEnginesFound { get; set; }

        /// <summary>
        /// Chooses how to reach the engine list. With a current profile, or exactly one saved
        /// profile, it builds the engines and pushes MaintenanceEngineList. With no saved profiles
        /// it shows a popup and navigates nowhere. With several, it lists the completed profiles
        /// and pushes SelectProfileView.
        /// </summary>
        public async Task PopulateProfiles()
        {
            var profileService = DependencyService.Get<IProfileService>();
            
            // Runs before Current is read, so when no module is connected the value read below
            // follows this call.
            if (!DependencyService.Get<IBLEService>().IsModuleConnected)
            {
                profileService.SetOfflineProfile("");
            }

            var profile = profileService.Current;
            // check to see if there is a current profile and use it
            if (profile != null)
            {
                // Engines must be built before SetupEngine, which reads _currentEngines.
                SetEnginesFromProfile(profile);
                SetupEngine();
                var maintenancePage = new MaintenanceEngineList(this)
                {
                    BindingContext = this
                };
                await Application.Current.MainPage.Navigation.PushAsync(maintenancePage);
            }
            else
            {
                // The list is replaced on every call, so repeated visits do not add duplicate
                // entries.
                ProfileList = new ObservableCollection<Profile>();
                var saveProfiles = profileService.GetProfiles().ToList();

                if (saveProfiles.Count == 0)
                {
                    // show popup that you need to save a profile to view maintenance
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Maintenance,
                        AppResources.SavedProfileRequiredToViewMaintenance, AppResources.OK, null, false));
                }
                else if (saveProfiles.Count == 1)
                {
                    // A single saved profile is made the offline profile and used directly,
                    // skipping the chooser.
                    profileService.SetOfflineProfile(saveProfiles[0].Id);
                    profile = saveProfiles[0];
                    SetEnginesFromProfile(profile);
                    SetupEngine();
                    var maintenancePage = new MaintenanceEngineList(this)
                    {
                        BindingContext = this
                    };
                    await Application.Current.MainPage.Navigation.PushAsync(maintenancePage);
                }
                else
                {
                    // Only profiles with IsSetupComplete are listed. If none qualify,
                    // SelectProfileView is still pushed with an empty list.
                    foreach (var boatProfile in saveProfiles)
                    {
                        if (boatProfile.IsSetupComplete)
                        {
                            ProfileList.Add(new Profile
                            {
                                ProfileId = boatProfile.Id,
                                BoatName = boatProfile.BoatName,
                                Engines = new ObservableCollection<Engine>
                                {
                                    new Engine
                                    {
                                        // A missing engine info gives runtime 0 and a null
                                        // SoftwareID, and SetupEngine later drops that slot. The
                                        // four slots match SetEnginesFromProfile.
                                        TotalRuntime = boatProfile.GetEngineInfo(1)?.Runtime ?? 0,
                                        SoftwareID = boatProfile.GetEngineInfo(1)?.SoftwareId,
                                        EngineId = 1,
                                        DisplayName = EngineHelper.GetEngineNameById(1)
                                    },
                                    new Engine
                                    {
                                        TotalRuntime = boatProfile.GetEngineInfo(2)?.Runtime ?? 0,
                                        SoftwareID = boatProfile.GetEngineInfo(2)?.SoftwareId,
                                        EngineId = 2,
                                        DisplayName = EngineHelper.GetEngineNameById(2)
                                    },
                                    new Engine
                                    {
                                        TotalRuntime = boatProfile.GetEngineInfo(3)?.Runtime ?? 0,
                                        SoftwareID = boatProfile.GetEngineInfo(3)?.SoftwareId,
                                        EngineId = 3,
                                        DisplayName = EngineHelper.GetEngineNameById(3)
                                    },
                                    new Engine
                                    {
                                        TotalRuntime = boatProfile.GetEngineInfo(4)?.Runtime ?? 0,
                                        SoftwareID = boatProfile.GetEngineInfo(4)?.SoftwareId,
                                        EngineId = 4,
                                        DisplayName = EngineHelper.GetEngineNameById(4)
                                    }
                                }
                            });
                        }
                    }

                    var selectProfilesView = new SelectProfileView
                    {
                        BindingContext = this
                    };
                    await Application.Current.MainPage.Navigation.PushAsync(selectProfilesView);

                }
            }
        }

        /// <summary>
        /// Always creates four slots, ids 1 to 4, for the profile. It leaves EngineList unchanged
        /// until SetupEngine runs.
        /// </summary>
        private void SetEnginesFromProfile(GenericDataAccess.Profile.IBoatProfile profile)
        {
            _currentEngines = new ObservableCollection<Engine>
            {
                new Engine
                {
                    TotalRuntime = profile.GetEngineInfo(1)?.Runtime ?? 0,
                    SoftwareID = profile.GetEngineInfo(1)?.SoftwareId,
                    EngineId = 1,
                    DisplayName = EngineHelper.GetEngineNameById(1)
                },
                new Engine
                {
                    TotalRuntime = profile.GetEngineInfo(2)?.Runtime ?? 0,
                    SoftwareID = profile.GetEngineInfo(2)?.SoftwareId,
                    EngineId = 2,
                    DisplayName = EngineHelper.GetEngineNameById(2)
                },
                new Engine
                {
                    TotalRuntime = profile.GetEngineInfo(3)?.Runtime ?? 0,
                    SoftwareID = profile.GetEngineInfo(3)?.SoftwareId,
                    EngineId = 3,
                    DisplayName = EngineHelper.GetEngineNameById(3)
                },
                new Engine
                {
                    TotalRuntime = profile.GetEngineInfo(4)?.Runtime ?? 0,
                    SoftwareID = profile.GetEngineInfo(4)?.SoftwareId,
                    EngineId = 4,
                    DisplayName = EngineHelper.GetEngineNameById(4)
                }
            };
        }

        /// <summary>
        /// Determines what engines are installed, calculates maintenance details for those engines.
        /// </summary>
        public void SetupEngine()
        {
            // Need to create any required maintenance data initially.
            var initialDataCreator = DependencyService.Get<IInitialData>();
            // Runs on every call, before any intervals are calculated.
            initialDataCreator.CreateInitialMaintenanceData();
            //add in the engine streams
            var engineList = new ObservableCollection<Engine>(_currentEngines);

            // Loops over a copied list so that removing from engineList does not break the
            // enumeration.
            var engineElements = engineList.ToList();
            // remove any empty engine elements from the list
            foreach (var stream in engineElements)
            {
                // A null or empty software id counts as no engine installed in that slot.
                if (string.IsNullOrEmpty(stream.SoftwareID))
                {
                    engineList.Remove(stream);
                }
            }

            NoEnginesFound = engineList.Count == 0;

            foreach (var engine in engineList)
            {
                // The Engine objects are shared with _currentEngines, and with a chosen Profile's
                // Engines, so these assignments change those same objects.
                engine.MaintenanceIntervals =
                    new List<MaintenanceInterval>(MaintenanceIntervalCalculator.GetAllMaintenanceIntervals(engine.TotalRuntime,
                        engine.EngineId));
                // go through the maintenance intervals to find the lowest hours remaining
                var hoursRemaining = 100;
                // hoursRemaining starts at 100 and ends as the smallest value that is not -1,
                // capped at 100. For inspect values 40 and -1 and a replace value of 25 it becomes
                // 25. If every value is -1 it stays 100.
                foreach (var interval in engine.MaintenanceIntervals)
                {
                    // A value of -1 is skipped and never becomes the minimum.
                    if (interval.InspectEngineHoursRemaining != -1 && interval.InspectEngineHoursRemaining < hoursRemaining)
                    {
                        hoursRemaining = interval.InspectEngineHoursRemaining;
                    }

                    if (interval.ReplaceEngineHoursRemaining != -1 && interval.ReplaceEngineHoursRemaining < hoursRemaining)
                    {

                        hoursRemaining = interval.ReplaceEngineHoursRemaining;
                    }
                }

                // set the engine hours remaining
                engine.HoursRemaining = hoursRemaining;
            }
            // sort the list
            var engineOrder = new List<int> { 2, 4, 3, 1 };

            // ToDictionary throws on a duplicate EngineId. Both sources of engines use the
            // distinct ids 1 to 4.
            var engineDictionary = engineList.ToDictionary(x => x.EngineId);

            // Orders engines as 2, 4, 3, 1 and skips ids that were removed. For example, with only
            // engines 1 and 3 installed the list is [3, 1].
            EngineList = new ObservableCollection<Engine>(
                engineOrder.Where(engineDictionary.ContainsKey).Select(i => engineDictionary[i]));

        }

        /// <summary>
        /// The tap lock drops taps that arrive while one is still running. A parameter that is not
        /// an Engine is ignored, but the lock is still released.
        /// </summary>
        private async void EngineTapExecuted(object o)
        {
            if (this.AcquireTapLock())
            {
                if (o is Engine engine)
                {
                    // remove any instance of MaintenanceView (this occurs when you select an engine, hit the back button and then select the engine again)
                    _maintenanceView?.Dispose();
                    // Each tap creates a new view and view model for that engine's id and runtime,
                    // plus the calendar date.
                    _maintenanceView = new MaintenanceView
                    {
                        BindingContext = new MaintenanceViewModel(engine.EngineId, engine.TotalRuntime, _dateFromCalendar)
                    };
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // this is here to fix a 'bug' with the updated clickable image and pushing too quickly after being tapped
                        await Application.Current.MainPage.Navigation.PushModalAsync(new LoadingImagePage());
                        // Waits 500 ms after the modal loading page is pushed, before the
                        // maintenance view is pushed.
                        await Task.Delay(500);
                    }
                    await Application.Current.MainPage.Navigation.PushAsync(_maintenanceView);
                }

                // Released only after the awaited navigation finishes, so a second tap cannot push
                // a second page in between.
                this.ReleaseTapLock();
            }
        }

        /// <summary>
        /// Runs when a profile is chosen in SelectProfileView. It makes that profile the offline
        /// profile, reuses the engines prebuilt in PopulateProfiles, recomputes them and pushes the
        /// engine list.
        /// </summary>
        private async void ProfileTapExecuted(object o)
        {
            if (this.AcquireTapLock())
            {
                if (o is Profile listProfile)
                {
                    DependencyService.Get<IProfileService>().SetOfflineProfile(listProfile.ProfileId);

                    // update the enginelist
                    EngineList = new ObservableCollection<Engine>();

                    // Takes the chosen Profile's collection by reference, so SetupEngine writes
                    // its intervals and hours into those Engine objects.
                    _currentEngines = listProfile.Engines;
                    SetupEngine();

                    var maintenancePage = new MaintenanceEngineList(this)
                    {
                        BindingContext = this
                    };
                    await Application.Current.MainPage.Navigation.PushAsync(maintenancePage);
                }

                this.ReleaseTapLock();
            }
        }
    }
}
