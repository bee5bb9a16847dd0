/*
 * Backs a peak-speed screen with bindable properties. It reads the location service's current
 * speed data and formats peak, average and current speed in the unit chosen in user settings,
 * along with the position and RPM that come with it. The data is refreshed when the view model is
 * built and each time the owning page appears. Commands open a moment page that shares this view
 * model, save the current values as a speed moment, share them as an image after a photo or
 * storage permission check, or reset the peak and average. Saving stores the peak formatted from
 * the MPH reading whatever the display unit, then broadcasts the new moment.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;
using XamSvg.XamForms;

using GenericDataAccess;
using GenericDataAccess.Moments;
using Plugin.Toasts;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls;
using VesselViewMobile.UI.Navigation;
using VesselViewMobile.UI.Controls.Popups;
using Rg.Plugins.Popup.Services;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.UI.ViewModels;
using VesselViewMobile.Core.Media;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Cloud.Models;
using VesselViewMobile.Core.Location;
using VesselViewMobile.UI;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Features.Speed;
using System.Globalization;
using VesselViewMobile.Shared.Device;
using VesselViewMobile.Core.Engine;

namespace VesselViewMobile.UI.Features.Speed
{
    public class SpeedInfoViewModel : BaseViewModel
    {
        string _momentText = "";
        /// <summary>
        /// Peak speed formatted from the MPH reading, whatever _speedUnit is; SaveMoment stores
        /// this value, not PeakSpeed, and Reset sets it to "0".
        /// </summary>
        private string _peakSpeedMph;

        /// <summary>
        /// Read only once, in the constructor, so a later change in user settings does not affect
        /// this instance.
        /// </summary>
        private SpeedUnits _speedUnit;

        /// <summary>
        /// Number format of the culture given by ILocalize, so "0.#" uses that culture's decimal
        /// separator; for example, 23.46 becomes "23.5", or "23,5" in a comma culture.
        /// </summary>
        private NumberFormatInfo _nfi;

        #region Properties

        private string _peakSpeed;
        public string PeakSpeed
        {
            get
            {
                return _peakSpeed;
            }
            set
            {
                if (value != _peakSpeed)
                {
                    _peakSpeed = value;
                    OnPropertyChanged(nameof(PeakSpeed));
                }
            }
        }

        private string _rpmAtPeak;
        public string RPMAtPeak
        {
            get
            {
                return _rpmAtPeak;
            }
            set
            {
                if (value != _rpmAtPeak)
                {
                    _rpmAtPeak = value;
                    OnPropertyChanged(nameof(RPMAtPeak));
                    // HasRPM is computed from this value, so its change must be raised here too,
                    // or anything bound to it would keep the old state.
                    OnPropertyChanged(nameof(HasRPM));
                }
            }
        }

        /// <summary>
        /// False for null, empty or "0", which covers both the "" that Reset sets and a zero peak
        /// RPM formatted by GetSpeedData.
        /// </summary>
        public bool HasRPM
        {
            get { return !String.IsNullOrEmpty(RPMAtPeak) && RPMAtPeak != "0"; }
        }

        private string _averageSpeed;
        public string AverageSpeed
        {
            get
            {
                return _averageSpeed;
            }
            set
            {
                if (value != _averageSpeed)
                {
                    _averageSpeed = value;
                    OnPropertyChanged(nameof(AverageSpeed));
                }
            }
        }

        private string _currentSpeed;
        public string CurrentSpeed
        {
            get
            {
                return _currentSpeed;
            }
            set
            {
                if (value != _currentSpeed)
                {
                    _currentSpeed = value;
                    OnPropertyChanged(nameof(CurrentSpeed));
                }
            }
        }
        private DateTime _timestamp;

        public DateTime Timestamp
        {
            get
            {
                return _timestamp;
            }
            set
            {
                if (value != _timestamp)
                {
                    _timestamp = value;
                    OnPropertyChanged(nameof(Timestamp));
                    // TimeStampText is derived from Timestamp, so it is refreshed along with it.
                    OnPropertyChanged(nameof(TimeStampText));
                }
            }
        }

        /// <summary>
        /// Formats Timestamp with the culture's "f" pattern (full date, short time); ShareMedia
        /// formats the timestamp the same way for the shared image.
        /// </summary>
        public String TimeStampText
        {
            get
            {
                var cultureInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                DateTimeFormatInfo dtfi = DateTimeFormatInfo.GetInstance(cultureInfo);
                return Timestamp.ToString("f", dtfi);
            }
        }

        /// <summary>
        /// Set from the speed data's Latitude and Longitude in GetSpeedData, and passed into the
        /// moment by SaveMoment.
        /// </summary>
        private double _latAtPeak;

        public double LatAtPeak
        {
            get
            {
                return _latAtPeak;
            }
            set
            {
                if (value != _latAtPeak)
                {
                    _latAtPeak = value;
                    OnPropertyChanged(nameof(LatAtPeak));
                }
            }
        }
        private double _longAtPeak;

        public double LongAtPeak
        {
            get
            {
                return _longAtPeak;
            }
            set
            {
                if (value != _longAtPeak)
                {
                    _longAtPeak = value;
                    OnPropertyChanged(nameof(LongAtPeak));
                }
            }
        }

        private ICommand _momentCommand;

        public ICommand MomentCommand
        {
            get
            {
                return _momentCommand;
            }
            set
            {
                _momentCommand = value;
                OnPropertyChanged(nameof(MomentCommand));
            }
        }

        private ICommand _saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand;
            }
            set
            {
                _saveCommand = value;
                OnPropertyChanged(nameof(SaveCommand));
            }
        }

        private ICommand _shareCommand;

        public ICommand ShareCommand
        {
            get
            {
                return _shareCommand;
            }
            set
            {
                _shareCommand = value;
                OnPropertyChanged(nameof(ShareCommand));
            }
        }

        private ICommand _resetPeakCommand;

        public ICommand ResetPeakCommand
        {
            get
            {
                return _resetPeakCommand;
            }
            set
            {
                _resetPeakCommand = value;
                OnPropertyChanged(nameof(ResetPeakCommand));
            }
        }

        /// <summary>
        /// Unlike the other string properties, this setter raises a change even when the value is
        /// the same; MomentExecuted clears the field directly, without raising anything.
        /// </summary>
        public string MomentText
        {
            get { return _momentText; }
            set
            {
                _momentText = value;
                OnPropertyChanged(nameof(MomentText));
            }
        }

        /// <summary>
        /// Set in degrees by GetSpeedData from the MPH peak, and set back to -130 by Reset.
        /// </summary>
        double _pointerRotation;
        public double PointerRotation
        {
            get
            {
                return _pointerRotation;
            }
            set
            {
                _pointerRotation = value;
                OnPropertyChanged(nameof(PointerRotation));
            }
        }

        string _speedUnitsText;
        public string SpeedUnitsText
        {
            get
            {
                return _speedUnitsText;
            }
            set
            {
                _speedUnitsText = value;
                OnPropertyChanged(nameof(SpeedUnitsText));
            }
        }

        /// <summary>
        /// Computed again on each read; WireUpEvents raises its change on orientation messages so
        /// that bindings re-read it. The result is width × 109 / 500, so a width of 500 gives 109;
        /// on platforms other than iOS and Android the width stays 0, and so does the height.
        /// </summary>
        public double Height
        {
            get
            {
                IDeviceInfo device = DependencyService.Get<IDeviceInfo>();
                double width = 0;

                // Need to wait for page to have width (different on all devices?)
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS :
                        width = device.AppWidth + 100; // Need full page width (getting page width early?)
                        break;
                    case Device.Android:
                        // For example, an AppWidth of 1080 with a Scale of 2.7 gives 400, which
                        // makes the height 87.2.
                        width = device.AppWidth / device.Scale;
                        break;
                }

                return (width / 500) * 109;
            }
        }

        #endregion

        /// <summary>
        /// _nfi and _speedUnit must be set before GetSpeedData runs at the end, because it formats
        /// with both.
        /// </summary>
        public SpeedInfoViewModel(Page page)
        {
            page.BindingContext = this;

            _nfi = DependencyService.Get<ILocalize>().GetCurrentCultureInfo()
                .NumberFormat;
            // Commands
            MomentCommand = new Command(MomentExecuted);
            // Command takes a synchronous action, so ShareMedia is awaited inside an async lambda.
            ShareCommand = new Command(async () => await ShareMedia());
            SaveCommand = new Command(SaveAndExit);
            ResetPeakCommand = new Command(Reset);

            // Get Speed Units from Settings
            IUserSettings usrSettings = DependencyService.Get<IUserSettings>();
            _speedUnit = usrSettings.SpeedUnitsSelection;

            //Wire up events
            WireUpEvents();
            // Re-reads the speed data every time the page shows, not only once at construction.
            page.Appearing += Page_Appearing;

            // get current speed data
            GetSpeedData();
        }

        /// <summary>
        /// Starts a new moment by clearing the note and stamping the current time. The page is
        /// built on a worker thread by Task.Run and then pushed, and it uses this view model as its
        /// binding context.
        /// </summary>
        async void MomentExecuted()
        {
            _momentText = "";
            Timestamp = DateTime.Now;

            SpeedMomentPage page = await Task.Run(() => new SpeedMomentPage(this));

            await Application.Current.MainPage.Navigation.PushAsync(page);
        }

        void WireUpEvents()
        {
            // Height depends on the device width, so an orientation message makes bindings read it
            // again.
            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged", (sender, arg) => {
                OnPropertyChanged(nameof(Height));
            });
        }

        void Page_Appearing(object sender, EventArgs e)
        {
            GetSpeedData();
        }

        /// <summary>
        /// Timestamp is set before the null check, so when there is no speed data the time still
        /// changes while the displayed speeds keep their previous values.
        /// </summary>
        void GetSpeedData()
        {
            Timestamp = DateTime.Now;
            var speed = DependencyService.Get<ILocationService>().GetCurrentSpeedData();

            if (speed == null)
                return;

            _peakSpeedMph = speed.PeakSpeed.ToString("0.#", _nfi);

            // Set Speed Pointer Rotation
            // By default, pointer is at 0 speed or -130 degrees, with a max speed of 60 MPH or 130 degrees
            PointerRotation = (speed.PeakSpeed * 4.333333333333333) - 130;

            // A unit other than these three leaves the speed fields and the unit text as they
            // were.
            switch (_speedUnit)
            {
                case SpeedUnits.Knots:
                    PeakSpeed = speed.PeakSpeedKnots.ToString("0.#", _nfi);
                    AverageSpeed = speed.AvgSpeedKnots.ToString("0.#", _nfi);
                    // The clipped values are assigned as they are, with no formatting here.
                    CurrentSpeed = speed.ClippedSpeedKnots;
                    SpeedUnitsText = AppResources.KnotsAbbreviation;
                    break;
                case SpeedUnits.KPH:
                    PeakSpeed = speed.PeakSpeedKph.ToString("0.#", _nfi);
                    AverageSpeed = speed.AvgSpeedKph.ToString("0.#", _nfi);
                    CurrentSpeed = speed.ClippedSpeedKph;
                    SpeedUnitsText = "KPH";
                    break;
                case SpeedUnits.MPH:
                    PeakSpeed = speed.PeakSpeed.ToString("0.#", _nfi);
                    AverageSpeed = speed.AvgSpeed.ToString("0.#", _nfi);
                    CurrentSpeed = speed.ClippedSpeed;
                    SpeedUnitsText = "MPH";
                    break;
                default:
                    break;
            }

            LatAtPeak = speed.Latitude;
            LongAtPeak = speed.Longitude;
            // Formatted with no decimal places and with the thread's culture rather than _nfi.
            RPMAtPeak = speed.PeakSpeedRPM.ToString("0");
        }

        /// <summary>
        /// Clears the service's peak and average first, then the displayed values; setting
        /// RPMAtPeak to "" makes HasRPM false. Last, when the engine service returns a list, it
        /// zeroes PeakRPM on the first engine record.
        /// </summary>
        void Reset()
        {
            var locService = DependencyService.Get<ILocationService>();

            // Reset Sppeds
            locService.ResetPeakSpeed();
            locService.ResetAverageSpeed();
            PeakSpeed = "0";
            _peakSpeedMph = "0";
            AverageSpeed = "0";
            RPMAtPeak = "";

            // Reset Pointer
            PointerRotation = -130;

            MetricsManager.TrackEvent(eEventCategory.Device, "User Action", new Dictionary<string, string> {
                { "Action", "Reset Peak Speed" }
            });

            // Update Realm Peak RPM
            var egnineList = DependencyService.Get<IEngineService>().GetCurrentEngineData();

            if (egnineList == null)
                return;

            egnineList[0].PeakRPM = 0;
        }

        /// <summary>
        /// SuccessExit is async void, so the metric below is tracked without waiting for the page
        /// to pop or the toast to show.
        /// </summary>
        private void SaveAndExit()
        {
            SaveMoment();
            SuccessExit();

            MetricsManager.TrackEvent(eEventCategory.Data, "Moment Saved", new Dictionary<string, string> {
                { "Type", "Speed" }
            });
        }


        /// <summary>
        /// Android checks the Storage permission and iOS checks Photos; other platforms check
        /// Unknown.
        /// </summary>
        private async Task ShareMedia()
        {
            Permission photoStoragePermission = Plugin.Permissions.Abstractions.Permission.Unknown;
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    photoStoragePermission = Plugin.Permissions.Abstractions.Permission.Storage;
                    break;
                case Device.iOS:
                    photoStoragePermission = Plugin.Permissions.Abstractions.Permission.Photos;
                    break;
            }

            PermissionStatus photoStorageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(photoStoragePermission);
            // Without the permission, a popup explains the request. Its OK action asks for the
            // permission and, if granted, runs ShareMedia again from the start; on a denial it
            // offers to open the app settings, and on Unknown it does nothing more. This call
            // returns right away in every case.
            if (photoStorageStatus != PermissionStatus.Granted)
            {
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                    AppResources.Photos,
                    AppResources.RequestPhotoStoragePermission,
                    AppResources.OK,
                    async () =>
                    {
                        photoStorageStatus = (await CrossPermissions.Current.RequestPermissionsAsync(photoStoragePermission))[photoStoragePermission];
                        if (photoStorageStatus == PermissionStatus.Granted)
                        {
                            await ShareMedia();
                        }
                        else if (photoStorageStatus != PermissionStatus.Unknown)
                        {
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                                AppResources.Photos,
                                AppResources.PermissionDenied,
                                AppResources.Settings,
                                () => { CrossPermissions.Current.OpenAppSettings(); },
                                AppResources.OK, null
                                ));
                            SystemLog.Instance.Info("PERMISSION DENIED! User has denied Photo/Storage permission. MomentCaptureViewModel.CaptureImage");
                        }
                    }));

                return;
            }

            // Sharing saves the moment first, so every shared speed is also stored; the result is
            // cast to ISpeedMoment to get its share text.
            var moment = (ISpeedMoment)SaveMoment();

            // capture and save the image
            var mediaService = DependencyService.Get<IMediaService>();

            string unitText;

            // Matches the unit text from GetSpeedData, except that any unit other than Knots and
            // KPH falls back to MPH.
            switch (_speedUnit)
            {
                case SpeedUnits.Knots:
                    unitText = AppResources.KnotsAbbreviation;
                    break;
                case SpeedUnits.KPH:
                    unitText = "KPH";
                    break;
                default:
                    unitText = "MPH";
                    break;
            }

            // Not awaited, because the method is async void, so the share starts while the page is
            // still being popped.
            SuccessExit();

            // The share text gets the enum name of _speedUnit, such as "Knots", while PeakSpeed
            // here is the display-unit string, not the MPH value stored in the moment.
            mediaService.ShareSpeedImage(
                moment.GetShareText(_speedUnit.ToString()),
                PeakSpeed,
                RPMAtPeak,
                _timestamp.ToString("f", DateTimeFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo())),
                _momentText,
                unitText);

            MetricsManager.TrackEvent(eEventCategory.Data, "Moment Shared", new Dictionary<string, string> {
                { "Type", "Speed" }
            });
        }

        /// <summary>
        /// Pops the top page of the main page's navigation stack, then shows a success toast for
        /// two seconds.
        /// </summary>
        async void SuccessExit()
        {
            await Application.Current.MainPage.Navigation.PopAsync();
            await DependencyService.Get<IToastNotificator>().Notify(
                ToastNotificationType.Success,
                AppResources.Saved,
                AppResources.MomentSaved,
                TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// Creates a speed moment through the data-object factory from the current fields, the
        /// cloud user id and the current UTC time in ticks, then saves it. It tracks the save,
        /// broadcasts the moment, and returns it for ShareMedia.
        /// </summary>
        private IMoment SaveMoment()
        {
            var userid = DependencyService.Get<ICloudService>().UserId;
            var moment = DependencyService.Get<IDataObjectFactory>().CreateSpeedMoment(
                _timestamp,
                _momentText,
                _latAtPeak,
                _longAtPeak,
                _peakSpeedMph,
                _rpmAtPeak,
                userid,
                DateTime.Now.ToUniversalTime().Ticks);

            moment.Save();

            MetricsManager.TrackEvent(eEventCategory.Device, "User Action", new Dictionary<string, string> {
                { "Action", "Moment Saved" }
            });

            // Subscribers listening for "new moment" from SpeedInfoViewModel receive the saved
            // moment; the message name has to match theirs exactly.
            MessagingCenter.Send<SpeedInfoViewModel, IMoment>(this, "new moment", moment);

            return moment;
        }
    }
}
