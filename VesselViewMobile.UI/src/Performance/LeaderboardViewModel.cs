/*
 * Builds a leaderboard of the three fastest holeshot runs for one target speed, read from the
 * repository and ordered by Time. It reacts to a newly finished run by highlighting its place,
 * raising confetti, playing a sound or flagging it as too slow. LoadHoleshotRuns does this work
 * and can be called again for another speed. The new run is remembered per speed in two fields, so
 * later reloads still know which entry to highlight. The detail, share and reset commands act on
 * the Run1 to Run3, LastRun and PreviousRun properties that LoadHoleshotRuns fills, and reset
 * marks stored runs deleted and unsynced rather than removing them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using GenericDataAccess;
using GenericDataAccess.Performance;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core.Audio;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.UI.ViewModels;
using VesselViewMobile.Core.Media;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using Plugin.Permissions;

namespace VesselViewMobile.UI.Features.Performance
{
    public class LeaderboardViewModel : BaseViewModel
    {
        /// <summary>
        /// Newest run recorded at speed 20 and at any other speed. LoadHoleshotRuns compares
        /// against the one matching the speed it loads, and both stay null until a newest run is
        /// passed in.
        /// </summary>
        private IPerformanceRun _performanceRun20;
        private IPerformanceRun _performanceRun30;
        private IPerformanceRun _run1;
        private IPerformanceRun _run2;
        private IPerformanceRun _run3;
        private IPerformanceRun _lastRun;
        private IPerformanceRun _previousRun;
        private bool _hasNewEntry;
        private bool _run1Highlight;
        private bool _run2Highlight;
        private bool _run3Highlight;
        private bool _confetti = false;
        private bool _tooSlow = false;
        private bool _isSoundEnabled;
        /// <summary>
        /// Set only when the new run lands in second or third place; OnDisappearing drops it.
        /// </summary>
        IAudioService _audio;

        /// <summary>
        /// A non-null newest run sets the first speed filter from its Speed; otherwise the board
        /// opens on 20.
        /// </summary>
        public LeaderboardViewModel(IPerformanceRun newest = null)
        {
            // The sound setting is read once here, so a later change to it does not reach this
            // instance.
            _isSoundEnabled = DependencyService.Get<IUserSettings>().IsSoundEnabled;

            ResetCommand = new Command(() => ResetCommandExecute());
            DetailCommand = new Command<string>(async (place) => await DetailCommandExecute(place));
            ShareCommand = new Command<IPerformanceRun>(async (run) => await ShareRun(run)); 
            LoadHoleshotRuns(newest != null ? newest.Speed : 20, newest);
        }

        /// <summary>
        /// confettiSeen lets a caller reload the board without replaying confetti for a first place
        /// already celebrated. Speed is matched by exact equality, so 20 selects the first slot and
        /// any other value goes to the second.
        /// </summary>
        public void LoadHoleshotRuns(double holeshotSpeed = 20, IPerformanceRun newest = null, bool confettiSeen = false)
        {
            if (newest != null)
            {
                HasNewEntry = true;
                LastRun = newest;

                if (holeshotSpeed == 20)
                {
                    _performanceRun20 = newest;
                }
                else
                {
                    _performanceRun30 = newest;
                }
            }

            // Deleted runs are skipped, and only runs whose Speed equals holeshotSpeed count.
            var runs = DependencyService.Get<IRepositoryHelper>()
                .GetAllFromRepository<IPerformanceRun>()
                .Where(x => x.IsDeleted == false && x.Speed == holeshotSpeed);

            // With no stored runs, the leaderboard, highlight and previous-run properties keep
            // whatever values they had, while LastRun and HasNewEntry may already have been set
            // above.
            if (!runs.Any())
            {
                return;
            }
            
            var newRun = holeshotSpeed == 20 ? _performanceRun20 : _performanceRun30;

            // Ascending Time puts the quickest run first. For example, times 4.1, 3.8, 5.0 and 4.5
            // become 3.8, 4.1, 4.5 after the cut to three.
            var orderedRunList = runs.OrderBy(run => run.Time).ToList();
            if (orderedRunList.Count > 3)
            {
                orderedRunList = orderedRunList.GetRange(0, 3);
            }

            // Run2 and Run3 are assigned only when enough runs exist, so with one or two runs they
            // keep their earlier values.
            Run1 = orderedRunList[0];
            if (orderedRunList.Count > 1)
            {
                Run2 = orderedRunList[1];

                if (orderedRunList.Count > 2)
                {
                    Run3 = orderedRunList[2];
                }
            }
            
            // PreviousRun is the most recent run by TimestampLocal that is not the new one; if the
            // new run is the only one, PreviousRun becomes null.
            var lastRunList = runs.OrderByDescending(run => run.TimestampLocal).ToList();

            var previousRun = lastRunList[0];
            if (previousRun.Equals(newRun))
            {
                previousRun = null;
                if (lastRunList.Count > 1)
                {
                    previousRun = lastRunList[1];
                }
            }

            PreviousRun = previousRun;

            // Continuing the example, a new run of 4.5 misses first place, is found in the top
            // three, equals Run3 and sets Run3Highlight with a sound. A new run of 5.0 sets
            // TooSlow instead.
            if (newRun != null && newRun.Equals(Run1))
            {
                Run1Highlight = true;

                if (!confettiSeen)
                {
                    Confetti = true;
                }
            }
            else if (newRun != null && orderedRunList.Any(newRun.Equals))
            {

                Run2Highlight = Run2 != null && newRun.Equals(Run2);
                Run3Highlight = Run3 != null && newRun.Equals(Run3);
                // A fresh audio service instance is fetched each time a second or third place is
                // reached.
                _audio = DependencyService.Get<IAudioService>(DependencyFetchTarget.NewInstance);
                if (_isSoundEnabled)
                    _audio.PlaySound(eAudioFile.YouDidIt);
            }
            else if (newRun != null)
            {
                TooSlow = true;
            }
        }

        /// <summary>
        /// place is the string sent from the view: 1 to 3 for the podium, 4 for LastRun and 5 for
        /// PreviousRun.
        /// </summary>
        private async Task DetailCommandExecute(string place)
        {
            // The tap lock stops repeated taps from pushing several detail pages; it is released
            // on both the early-return path and the completed path.
            if (this.AcquireTapLock())
            {
                // A place with no run behind it opens nothing; a place string outside 1 to 5
                // passes this check.
                if (place == "1" && Run1 == null || place == "2" && Run2 == null || place == "3" && Run3 == null || place == "4" && LastRun == null || place == "5" && PreviousRun == null)
                {
                    this.ReleaseTapLock();
                    return;
                }

                // The view picks its run from this model by place when it is built.
                var detailPage = new ContentPage() { Content = new PerfDetailView(place, this) };
                detailPage.BackgroundColor = Color.Black;
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(detailPage.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
                await Application.Current.MainPage.Navigation.PushAsync(detailPage);
                MetricsManager.TrackEvent(eEventCategory.Navigation, "Performance Detail Page", null);
                this.ReleaseTapLock();
            }
        }

        /// <summary>
        /// Reset applies only to the speed of the current leader; with an empty board it tracks the
        /// event and does nothing else.
        /// </summary>
        private void ResetCommandExecute()
        {
            MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new Dictionary<string, string> { { "Action", "Performance Data Reset" } });
            if(Run1 == null) { return; }
            var speedToReset = Run1.Speed;
            
            Run3 = Run2 = Run1 = null;

            // LastRun and PreviousRun are cleared only when they belong to the speed being reset,
            // so a run at the other speed stays visible.
            if(LastRun?.Speed == speedToReset)
            {
                LastRun = null;
            }

            if(PreviousRun?.Speed == speedToReset)
            {
                PreviousRun = null;
            }

            Run1Highlight = Run2Highlight = Run3Highlight = false;
            
            // Every stored run at that speed, including ones already deleted, is flagged deleted
            // and unsynced, so the next LoadHoleshotRuns filters them out.
            foreach (var run in DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IPerformanceRun>().Where(x => x.Speed == speedToReset))
            {
                run.SetIsDeleted(true);
                run.SetIsSynced(false);
            }
        }

        public ICommand DetailCommand { get; set; }

        public ICommand ShareCommand { get; set; }

        public ICommand ResetCommand { get; set; }

        /// <summary>
        /// This and each property below raises a change notification on every set, even when the
        /// value is unchanged.
        /// </summary>
        public bool Confetti
        {
            get => _confetti;
            set
            {
                _confetti = value;
                OnPropertyChanged(nameof(Confetti));
            }
        }

        public bool TooSlow
        {
            get => _tooSlow;
            set
            {
                _tooSlow = value;
                OnPropertyChanged(nameof(TooSlow));
            }
        }

        public bool Run1Highlight
        {
            get => _run1Highlight;
            set
            {
                _run1Highlight = value;
                OnPropertyChanged(nameof(Run1Highlight));
            }
        } 

        public bool Run2Highlight
        {
            get => _run2Highlight;
            set
            {
                _run2Highlight = value;
                OnPropertyChanged(nameof(Run2Highlight));
            }
        }

        public bool Run3Highlight
        {
            get => _run3Highlight;
            set
            {
                _run3Highlight = value;
                OnPropertyChanged(nameof(Run3Highlight));
            }
        }
        
        public IPerformanceRun Run1 
        {
            get => _run1;
            set
            {
                _run1 = value;
                OnPropertyChanged(nameof(Run1));
            }
        }
        public IPerformanceRun Run2 
        {
            get => _run2;
            set
            {
                _run2 = value;
                OnPropertyChanged(nameof(Run2));
            }
        }
        public IPerformanceRun Run3 
        {
            get => _run3;
            set
            {
                _run3 = value;
                OnPropertyChanged(nameof(Run3));
            }
        }

        public IPerformanceRun LastRun
        {
            get => _lastRun;
            set
            {
                _lastRun = value;
                OnPropertyChanged(nameof(LastRun));
            }
        }

        public IPerformanceRun PreviousRun
        {
            get => _previousRun;
            set
            {
                _previousRun = value;
                OnPropertyChanged(nameof(PreviousRun));
            }
        }

        public bool HasNewEntry
        {
            get => _hasNewEntry;
            set
            {
                _hasNewEntry = value;
                OnPropertyChanged(nameof(HasNewEntry));
            }
        }

        /// <summary>
        /// Sharing needs photo access on iOS and storage access on Android; other platforms check
        /// the Unknown permission.
        /// </summary>
        async Task ShareRun(IPerformanceRun run)
        {
            Plugin.Permissions.Abstractions.Permission photoStoragePermission;
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    photoStoragePermission = Plugin.Permissions.Abstractions.Permission.Storage;
                    break;
                case Device.iOS:
                    photoStoragePermission = Plugin.Permissions.Abstractions.Permission.Photos;
                    break;
                default:
                    photoStoragePermission = Plugin.Permissions.Abstractions.Permission.Unknown;
                    break;
            }

            var photoStorageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(photoStoragePermission);

            // Without permission, an alert explains the request, and its OK action asks the
            // system. On a grant it calls ShareRun again to finish sharing. A refusal other than
            // Unknown shows a second alert that can open the app settings, and the refusal is
            // logged.
            if (photoStorageStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Photos,
                    AppResources.RequestPhotoStoragePermission, AppResources.OK, async () =>
                    {
                        var request = await CrossPermissions.Current.RequestPermissionsAsync(photoStoragePermission);
                        photoStorageStatus = request[photoStoragePermission];
                        if (photoStorageStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            await ShareRun(run);
                        }
                        else if (photoStorageStatus != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                        {
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Photos,
                                    AppResources.PermissionDenied, AppResources.Settings,
                                        () => CrossPermissions.Current.OpenAppSettings(), AppResources.OK));
                            SystemLog.Instance.Info(
                                "PERMISSION DENIED! User has denied Photo/Storage permission. MomentCaptureViewModel.CaptureImage");
                        }
                    }));
                // Any sharing after a grant happens in the retried call; this call ends here.
                return;
            }

            MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new Dictionary<string, string> { { "Action", "Performance Shared" } });
            // Speed, time in seconds, the run date in the current culture's long date pattern and
            // the notes are rendered into an image, with MPH as the unit label.
            DependencyService.Get<IMediaService>().SharePerformanceImage(
                run.Speed.ToString(),
                run.TimeSec,
                run.TimestampLocal.ToString("D", DateTimeFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo())),
                run.Notes,
                "MPH");
        }

        /// <summary>
        /// Drops the audio service reference fetched for the placement sound.
        /// </summary>
        public void OnDisappearing()
        {
            _audio = null;
        }
    }
}
