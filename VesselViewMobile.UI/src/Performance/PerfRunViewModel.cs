using System;
using System.Linq;
using GenericDataAccess;
using GenericDataAccess.Performance;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Performance
{
    /// <summary>
    /// Times a hole shot from the GPS fixes: the clock starts at the last fix at rest and stops at
    /// the first fix at or above the target speed (mph). The run is saved for the current boat and
    /// the leaderboard takes this page's place.
    /// </summary>
    public class PerfRunViewModel : BaseViewModel
    {
        /// <summary>
        /// At or below this speed (mph) the boat counts as at rest; the same clip the speed display
        /// uses.
        /// </summary>
        const double REST_SPEED = 2;

        enum RunState { WaitingForRest, Ready, Running, Done }

        RunState _state = RunState.WaitingForRest;
        DateTimeOffset _startTime;
        int _speedThreshold;
        string _status = "Come to a stop";
        string _currentSpeed = "0";
        string _elapsedTime = "0.0";

        /// <summary>
        /// Target speed of the run, 20 or 30 mph; 0 until the user picks one, which runs to 20.
        /// Changing it starts the attempt over.
        /// </summary>
        public int SpeedThreshold
        {
            get { return _speedThreshold; }
            set
            {
                _speedThreshold = value;
                OnPropertyChanged(nameof(SpeedThreshold));
                if (_state == RunState.Running)
                {
                    SetState(RunState.WaitingForRest);
                }
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public string CurrentSpeed
        {
            get { return _currentSpeed; }
            set
            {
                _currentSpeed = value;
                OnPropertyChanged(nameof(CurrentSpeed));
            }
        }

        /// <summary>
        /// Seconds since the start, to one decimal.
        /// </summary>
        public string ElapsedTime
        {
            get { return _elapsedTime; }
            set
            {
                _elapsedTime = value;
                OnPropertyChanged(nameof(ElapsedTime));
            }
        }

        public PerfRunViewModel()
        {
            MessagingCenter.Subscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, (sender, arg) =>
            {
                OnLocationUpdate(arg.Speed, arg.TimeStamp, arg.ClippedSpeed);
            });
        }

        int TargetSpeed => SpeedThreshold == 0 ? 20 : SpeedThreshold;

        void SetState(RunState state)
        {
            _state = state;
            switch (state)
            {
                case RunState.WaitingForRest:
                    Status = "Come to a stop";
                    break;
                case RunState.Ready:
                    ElapsedTime = "0.0";
                    Status = "Ready";
                    break;
                case RunState.Running:
                    Status = "Go!";
                    break;
            }
        }

        /// <summary>
        /// speed is in mph, timeStamp is the fix's time.
        /// </summary>
        void OnLocationUpdate(double speed, DateTimeOffset timeStamp, string displaySpeed)
        {
            CurrentSpeed = displaySpeed;
            switch (_state)
            {
                case RunState.WaitingForRest:
                case RunState.Ready:
                    if (speed <= REST_SPEED)
                    {
                        // Each fix at rest moves the start forward, so the clock starts at the
                        // last moment the boat was still.
                        _startTime = timeStamp;
                        SetState(RunState.Ready);
                    }
                    else if (_state == RunState.Ready)
                    {
                        SetState(RunState.Running);
                        CheckRun(speed, timeStamp);
                    }
                    break;
                case RunState.Running:
                    if (speed <= REST_SPEED)
                    {
                        // Back at rest before the target: the attempt starts over from here.
                        _startTime = timeStamp;
                        SetState(RunState.Ready);
                    }
                    else
                    {
                        CheckRun(speed, timeStamp);
                    }
                    break;
            }
        }

        void CheckRun(double speed, DateTimeOffset timeStamp)
        {
            var elapsed = timeStamp - _startTime;
            ElapsedTime = elapsed.TotalSeconds.ToString("F1");
            if (speed >= TargetSpeed)
            {
                _state = RunState.Done;
                Status = "Done";
                StopPerformance();
                var run = SaveRun(TargetSpeed, (int)elapsed.TotalMilliseconds, timeStamp);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The leaderboard replaces this page, so "try again" from there puts a new
                    // run page back in its place.
                    var navigation = Application.Current.MainPage.Navigation;
                    navigation.InsertPageBefore(new LeaderboardPage(new LeaderboardViewModel(run)), navigation.NavigationStack.Last());
                    await navigation.PopAsync();
                });
            }
        }

        /// <summary>
        /// A new run is not yet in the cloud, so it is marked unsynced for the next sync.
        /// </summary>
        IPerformanceRun SaveRun(int speed, int timeMs, DateTimeOffset timeStamp)
        {
            var profile = DependencyService.Get<IProfileService>().Current;
            var userId = DependencyService.Get<ICloudService>().UserId;
            var run = DependencyService.Get<IDataObjectFactory>().CreatePerformanceRunFromCloud(null, profile, timeStamp.ToUniversalTime(), speed, timeMs,
                "", DateTime.Now.ToUniversalTime().Ticks, userId);
            run.Save();
            run.SetIsSynced(false);
            SystemLog.Instance.Info($"PerfRunViewModel: 0-{speed} in {timeMs} ms");
            return run;
        }

        /// <summary>
        /// Stops listening to the GPS; a run in progress is dropped.
        /// </summary>
        public void StopPerformance()
        {
            MessagingCenter.Unsubscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED);
            if (_state != RunState.Done)
            {
                SetState(RunState.WaitingForRest);
            }
        }
    }
}
