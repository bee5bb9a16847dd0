/*
 * View model behind the page that creates a new moment or edits an existing one; a moment is a
 * photo, catch, location, hazard or fuel entry. One constructor starts from a moment type, takes
 * the current time and takes one location fix. The other copies an existing moment's fields into
 * the same properties. The commands attach a photo from the camera or the gallery, open the hazard
 * picker, save, or save and share. SaveMoment writes the result through IDataObjectFactory, sends
 * a MessagingCenter notice, and then SuccessExit pops the page and shows a toast. _timestamp,
 * _imagePath, _lat/_long and _buoyFileName are read when saving, so every path that fills them
 * must run before SaveMoment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

using VesselViewMobile.Cloud.Models;

using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Fuel;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Media;
using VesselViewMobile.Core.Settings;

using GenericDataAccess;
using GenericDataAccess.Moments;
using GenericDataAccess.Profile;

using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;

using VesselViewMobile.Shared.Device;

using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.ViewModels;

namespace VesselViewMobile.UI.Features.Moment
{
    /// <summary>
    /// Each property setter raises its own change notice, and sometimes the notice of a dependent
    /// property, so bindings on the page stay in step without a separate refresh.
    /// </summary>
    public class MomentCaptureViewModel : BaseViewModel
    {
        private string _title;
        /// <summary>
        /// Default catch length in the display unit's base (inches), already on a quarter step so
        /// it matches what the FishSize setter would produce.
        /// </summary>
        private float _fishSize = 5.25f;
        private FileImageSource _titleImage;
        private MomentType _momentType;
        /// <summary>
        /// Downscaled preview for the page; the full-resolution file is tracked separately in
        /// _imagePath.
        /// </summary>
        private StreamImageSource _selectedImage;
        private string _momentText;
        private string _momentTextPlaceholder;
        /// <summary>
        /// Path of the attached photo file, kept at full size; it is what gets saved on the moment
        /// and passed to SharePhoto, and null means no photo is attached.
        /// </summary>
        private string _imagePath;
        private readonly IMediaService _mediaService;
        private bool _imageSelected;
        /// <summary>
        /// Lets OrientationChanged skip the FishTranslation update on the first iOS call and apply
        /// it only on later ones.
        /// </summary>
        private bool _first = true;
        /// <summary>
        /// Single source for both the date and the time-of-day shown on the page; TimeStamp and
        /// MomentTime each edit one half of it.
        /// </summary>
        private DateTime _timestamp;
        /// <summary>
        /// Chosen hazard buoy; starts as a Miscellaneous entry with the "none selected" text, so a
        /// hazard saved without a choice still has a type and text.
        /// </summary>
        private Hazard _buoyFileName = new Hazard(HazardType.Miscellaneous, AppResources.NoneSelected);
        
        private double _lat;
        private double _long;
        private bool _isMetric;
        /// <summary>
        /// True only when built from an existing moment; SaveMoment uses it to choose between
        /// CreateDuplicateMoment and the Create*Moment calls.
        /// </summary>
        private bool _editMode;
        private IMoment _momentEdit;
        
        public ICommand TakePhotoCommand { get; set; }
        public ICommand ShareCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand SelectImageCommand { get; set; }
        public ICommand HazardCommand { get; set; }
        
        public string MomentText
        {
            get => _momentText;

            set
            {
                _momentText = value;
                OnPropertyChanged(nameof(MomentText));
            }
        }
        
        public string MomentTextPlaceholder
        {
            get => _momentTextPlaceholder;

            set
            {
                _momentTextPlaceholder = value;
                OnPropertyChanged(nameof(MomentTextPlaceholder));
            }
        }
        
        public string Title
        {
            get => _title;

            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
        
        public FileImageSource TitleImage
        {
            get => _titleImage;
            
            set
            {
                _titleImage = value;
                OnPropertyChanged(nameof(TitleImage));
            }
        }
        
        public StreamImageSource SelectedImage 
        {
            get => _selectedImage;
            
            set
            {
                _selectedImage = value;
                OnPropertyChanged(nameof(SelectedImage));
            }
        }
        
        /// <summary>
        /// Raises the ImageNotSelected notice too, because that property is computed from the same
        /// field and has no setter of its own.
        /// </summary>
        public bool ImageSelected 
        {
            get => _imageSelected;
            
            set
            {
                _imageSelected = value;

                OnPropertyChanged(nameof(ImageNotSelected));
                OnPropertyChanged(nameof(ImageSelected));
            }
        }
        
        public bool ImageNotSelected =>!_imageSelected;
        
        /// <summary>
        /// The setter expects a date and adds the current time of day to it, so changing the date
        /// keeps the chosen time. For example, a midnight date plus a stored time of 14:30 is saved
        /// as that date at 14:30. A value that already carries a time has both times added
        /// together.
        /// </summary>
        public DateTime TimeStamp
        {
            get => _timestamp;

            set
            {
                _timestamp = value.Add(MomentTime);
                OnPropertyChanged(nameof(TimeStamp));
            }
        }
        
        public DateTime Today
        {
            get => DateTime.Today;
        }
        
        /// <summary>
        /// Replaces only the time portion of _timestamp and keeps its date, then notifies TimeStamp
        /// too, since it is the same field.
        /// </summary>
        public TimeSpan MomentTime
        {
            get => _timestamp.TimeOfDay;

            set
            {
                _timestamp = _timestamp.Date.Add(value);
                OnPropertyChanged(nameof(MomentTime));
                OnPropertyChanged(nameof(TimeStamp));
            }
        }

        /// <summary>
        /// True only when both coordinates are non-zero; it stays false until a location fix or an
        /// edited moment sets them.
        /// </summary>
        public bool NonZeroLocation => _lat != 0 && _long != 0;
        
        public string Location => $"{GeoLocationPosition.GetDMSText(_lat, true)}, " +
                                  $"{GeoLocationPosition.GetDMSText(_long, false)}";
        public bool IsCatch { get; set; }

        /// <summary>
        /// Snaps every input to the nearest quarter by scaling ×4, rounding and dividing by 4. For
        /// example, 5.3 → 21.2 → 21 → 5.25. Math.Round uses banker's rounding, so midpoints go to
        /// the even quarter: 5.375 → 21.5 → 22 → 5.5. The setter also notifies FishScale and
        /// FishSizeText, which are both derived from this value.
        /// </summary>
        public float FishSize
        {
            get => _fishSize;

            set
            {
                _fishSize= (float)Math.Round((value * 4))/4;
                OnPropertyChanged(nameof(FishSize));
                OnPropertyChanged(nameof(FishScale));
                OnPropertyChanged(nameof(FishSizeText));
            }
        }
        
        /// <summary>
        /// FishSize is held in inches. The metric text converts it with 2.54 and rounds again to a
        /// quarter centimetre. For example, 5.25 in → 13.335 → ×4 = 53.34 → 53 → 13.25 cm. Both
        /// branches format with two decimals in the culture from ILocalize.
        /// </summary>
        public string FishSizeText 
        {
            get 
            {
                if (!_isMetric)
                {
                    return $"{AppResources.Size}: {FishSize.ToString("0.00", NumberFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo()))} inches";
                }

                // value * 2.54 * 4 / 4 to round to nearest quarter cm
                var cm = (float) Math.Round((FishSize*2.54f) *4) / 4;
                
                return $"{AppResources.Size}: {cm.ToString("0.00", NumberFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo()))} cm";
            }
        }
        
        public int FishHeight { get; set; }
        
        public double FishTranslation { get; set; }

        /// <summary>
        /// The fish image height depends on device type and orientation: tablet 320 landscape and
        /// 250 portrait, phone 220 landscape and 130 portrait. On iOS the translation uses the app
        /// height in landscape and the width in portrait. For example, a portrait width of 400
        /// gives 125. The first iOS call only clears _first and leaves FishTranslation unchanged.
        /// </summary>
        public void OrientationChanged(bool isLandscape)
        {
            FishHeight = Device.Idiom == TargetIdiom.Tablet ? isLandscape ? 320 : 250 : isLandscape ? 220 : 130;
            
            OnPropertyChanged(nameof(FishHeight));
            
            if (Device.RuntimePlatform == "iOS")
            {
                if (!_first)
                {
                    var width = DependencyService.Get<IDeviceInfo>().AppWidth;
                    var height = DependencyService.Get<IDeviceInfo>().AppHeight;

                    FishTranslation = isLandscape ? height * 0.324 : width * 0.3125;
                    OnPropertyChanged(nameof(FishTranslation));
                }
                else
                {
                    _first = false;
                }
            }
        }

        /// <summary>
        /// Scale of the fish graphic, proportional to length. For example, 5.25 / 60 = 0.0875.
        /// </summary>
        public float FishScale => _fishSize/60;
        
        public string FishType { get; set; }

        public bool IsHazard { get; set; }

        public bool IsPhoto { get; set; }
        public bool IsFuel { get; set; }

        public string Tags { get; set; }

        public string BoatName { get; set; }
        public string FuelStartingValue { get; set; }
        public string FuelAdjustmentValue { get; set; }


        /// <summary>
        /// Wraps the single selected hazard in a new one-element list on every read. The setter
        /// keeps only element 0 of whatever list it receives.
        /// </summary>
        public List<Hazard> HazardBuoyImage
        {
            get => new List<Hazard>() {_buoyFileName};
            
            set
            {
                _buoyFileName = value[0];
                OnPropertyChanged(nameof(HazardBuoyImage));
            }
        }

        /// <summary>
        /// Null assignments are ignored, so the current hazard stays. A non-null selection is
        /// stored and then runs SelectHazard, which pushes a new PopupHazardPage.
        /// </summary>
        public Hazard SelectedHazard
        {
            get => _buoyFileName;

            set
            {
                if (value == null)
                {
                    return;
                }
                _buoyFileName = value;
                SelectHazard();
                OnPropertyChanged(nameof(SelectedHazard));
            }
        }

        public string MomentTypeString => _momentType.ToString();

        /// <summary>
        /// Constructor for a new moment of the given type. SetTitle runs first so the type flags
        /// (IsPhoto, IsCatch, IsHazard, IsFuel) are set before the page binds. The timestamp starts
        /// at the local time now.
        /// </summary>
        public MomentCaptureViewModel(MomentType typeOfMoment)
        {
            _momentType = typeOfMoment;
            SetTitle();
            TakePhotoCommand = new Command(async () => await CaptureImage());
            ShareCommand = new Command(ShareMedia);
            SaveCommand = new Command(SaveAndExit);
            SelectImageCommand = new Command(async () => await SelectImageFromDevice());
            HazardCommand = new Command(SelectHazard);
            _timestamp = DateTime.Now;
            _isMetric = DependencyService.Get<IUserSettings>().IsMetric;

            MetricsManager.TrackEvent(VesselViewMobile.Core.AppCenter.eEventCategory.Moments, "Moment Page", new Dictionary<string, string>
            {
                {"Type", MomentTypeString}
            });

            _mediaService = DependencyService.Get<IMediaService>();
            var locationService = DependencyService.Get<ILocationService>();
            
            // The service is started only if it is not already running, so an existing tracking
            // session is reused rather than restarted.
            if (!locationService.IsLocationStarted)
            {
                locationService.StartLocationService(TimeSpan.FromMilliseconds(1000), 1);
            }

            // update the GeoLocation once
            MessagingCenter.Subscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, (sender, arg) =>
            {
                _lat = arg.Latitude;
                _long = arg.Longitude;
                OnPropertyChanged(nameof(Location));
                MessagingCenter.Unsubscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED);
            }, null);
            locationService.RequestLocationUpdate();
        }

        /// <summary>
        /// Constructor for editing an existing moment. It copies the moment's stored timestamp,
        /// text, coordinates and type-specific fields instead of taking a new location fix.
        /// </summary>
        public MomentCaptureViewModel(IMoment momentEdit)
        {
            _editMode = true;
            _momentEdit = momentEdit;
            _momentType = momentEdit.Type;
            SetTitle();
            TakePhotoCommand = new Command(async () => await CaptureImage());
            ShareCommand = new Command(ShareMedia);
            SaveCommand = new Command(SaveAndExit);
            SelectImageCommand = new Command(async () => await SelectImageFromDevice());
            HazardCommand = new Command(SelectHazard);
            _timestamp = momentEdit.TimeStampLocal.DateTime;
            _isMetric = DependencyService.Get<IUserSettings>().IsMetric;
            _mediaService = DependencyService.Get<IMediaService>();

            MetricsManager.TrackEvent(VesselViewMobile.Core.AppCenter.eEventCategory.Moments, "Moment Detail Page", new Dictionary<string, string>
            {
                {"Type", MomentTypeString}
            });

            // The stored image is attached only if ResizeImage returns bytes; otherwise _imagePath
            // stays null and the page shows no photo. The preview uses the same 0.1 argument as
            // PrepareMediaFile.
            if (!string.IsNullOrWhiteSpace(momentEdit.ImagePath))
            {
                var result = _mediaService.ResizeImage(momentEdit.ImagePath, 0.1);
                if (result != null)
                {
                    _imagePath = momentEdit.ImagePath;
                    SelectedImage = (StreamImageSource) ImageSource.FromStream(() => new MemoryStream(result));
                    ImageSelected = true;
                }
            }

            MomentText = momentEdit.Description;
            
            _lat = momentEdit.Latitude;
            _long = momentEdit.Longitude;

            if (momentEdit.Type == MomentType.Fish)
            {
                // Writes _fishSize directly, so the stored length is not re-rounded and no change
                // notices are raised for it here.
                var fishMoment = momentEdit as IFishMoment;
                _fishSize = fishMoment.FishSize;
                FishType = fishMoment.FishType;
            }

            if (momentEdit.Type == MomentType.Photo)
            {
                var photoMoment = momentEdit as IPhotoMoment;
                Tags = photoMoment.Tags;
            }

            if (momentEdit.Type == MomentType.Hazard)
            {
                var hazardMoment = momentEdit as IHazardMoment;
                // Rebuilds the Hazard from the stored icon and text, so SelectedHazard and
                // HazardBuoyImage show the saved buoy.
                _buoyFileName = new Hazard(hazardMoment.BuoyIcon, hazardMoment.BuoyText);
            }

            if (momentEdit.Type == MomentType.Fuel)
            {
                var fuelMoment = momentEdit as IFuelMoment;
                var fuelUOM = FuelUnitConverters.GetFuelUOM();
                

                // The null-conditional leaves BoatName null when no boat profile matches the
                // stored id.
                BoatName = DependencyService.Get<IRepositoryHelper>().GetByKey<IBoatProfile>(fuelMoment.RealmBoatProfileId)?.BoatName; 
                // The fuel amounts are stored in liters and converted for display. The unit label
                // from GetFuelUOM is appended with no space between number and unit.
                FuelStartingValue = $"{FuelUnitConverters.ConvertLitersToDisplayDouble(fuelMoment.StartingFuelLiters)}{fuelUOM}"; 
                FuelAdjustmentValue = $"{FuelUnitConverters.ConvertLitersToDisplayDouble(fuelMoment.FuelAdjustmentLiters)}{fuelUOM}";
            }
        }

        /// <summary>
        /// Sets the header text, icon, placeholder and type flag for each type. Fuel sets no
        /// placeholder. Any other type pushes an error popup, and that push is not awaited.
        /// </summary>
        private void SetTitle()
        {
            switch (_momentType)
            {
                case MomentType.Photo:
                    Title = AppResources.CaptureAMoment;
                    TitleImage = new FileImageSource {File = "MomentCamera_100.png"};
                    MomentTextPlaceholder = AppResources.DescribeYourMoment;
                    IsPhoto = true;
                    break;
                
                case MomentType.Fish:
                    Title = AppResources.AddCatch;
                    TitleImage = new FileImageSource {File = "MomentFish_100.png"};
                    MomentTextPlaceholder = AppResources.DescribeYourCatch;
                    IsCatch = true;
                    break;
                
                case MomentType.Location:
                    Title = AppResources.AddLocation;
                    TitleImage = new FileImageSource {File = "MomentPin_100.png"};
                    MomentTextPlaceholder = AppResources.DescribeThisLocation;
                    break;
                
                case MomentType.Hazard:
                    Title = AppResources.AddHazard;
                    TitleImage = new FileImageSource {File = "HazardRound_100.png"};
                    MomentTextPlaceholder = AppResources.DescribeTheHazard;
                    IsHazard = true;
                    break;

                case MomentType.Fuel:
                    Title = AppResources.Fuel;
                    TitleImage = new FileImageSource { File = "AddFuelWhite.png"};
                    IsFuel = true;
                    break;

                default:
                    PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Error + "!", AppResources.SelectedMomentTypeNotSupported, AppResources.OK), true);
                    break;
            }
        }

        /// <summary>
        /// The tap lock keeps repeated taps from starting overlapping permission and camera flows.
        /// Every exit path below releases it.
        /// </summary>
        private async Task CaptureImage()
        {
            if (!this.AcquireTapLock())
                return;

            try
            {
                Permission photoStoragePermission;
                PermissionStatus photoStorageStatus;

                // The photo-storage permission depends on the platform: Storage on Android, Photos
                // on iOS, and Unknown elsewhere.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        photoStoragePermission = Permission.Storage;
                        break;
                    case Device.iOS:
                        photoStoragePermission = Permission.Photos;
                        break;
                    default:
                        photoStoragePermission = Permission.Unknown;
                        break;
                }

                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                photoStorageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(photoStoragePermission);
                
                // The camera permission is requested only on iOS. On other platforms a denied
                // camera status is not acted on here.
                if ((Device.RuntimePlatform == Device.iOS) && (cameraStatus != PermissionStatus.Granted))
                {
                    var cameraResults = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });
                    cameraStatus = cameraResults[Permission.Camera];
                    
                    if (cameraStatus != PermissionStatus.Granted)
                    {
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.ChklstCamera, AppResources.PermissionDenied, AppResources.Settings, () => CrossPermissions.Current.OpenAppSettings(), AppResources.OK), true);
                        SystemLog.Instance.Info($"PERMISSION DENIED! User has denied Camera permission. MomentCaptureViewModel.CaptureImage");
                        this.ReleaseTapLock();
                        return; 
                    }
                }
            
                // When storage is not granted, the method only shows a prompt and returns at once,
                // releasing the lock. The prompt's callback later requests the permission and, if
                // granted, takes the photo without holding the tap lock. An Unknown result after
                // the request shows no denial popup.
                if (photoStorageStatus != PermissionStatus.Granted)
                {
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Photos, AppResources.RequestPhotoStoragePermission, AppResources.OK, async () =>
                    {
                        var photoStorageResults = await CrossPermissions.Current.RequestPermissionsAsync(new[] { photoStoragePermission });
                        photoStorageStatus = photoStorageResults[photoStoragePermission];
                        
                        if (photoStorageStatus == PermissionStatus.Granted)
                        {
                            await TakePhoto(photoStorageStatus);
                        }
                        else if (photoStorageStatus != PermissionStatus.Unknown)
                        {
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Photos, AppResources.PermissionDenied, AppResources.Settings, () => CrossPermissions.Current.OpenAppSettings(), AppResources.OK), true);
                            SystemLog.Instance.Info($"PERMISSION DENIED! User has denied Photo/Storage permission. MomentCaptureViewModel.CaptureImage");
                        }
                    }, false), true);
                    
                    this.ReleaseTapLock();
                    return;
                }
                    
                if (photoStorageStatus == PermissionStatus.Granted)
                {
                    await TakePhoto(photoStorageStatus);
                }
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.ChklstCamera, AppResources.AnErrorOccurred, AppResources.OK), true);
                SystemLog.Instance.Error($"MomentCaptureViewModel.CaptureImage Msg: {ex.Message}");
            }
            this.ReleaseTapLock();
        }

        /// <summary>
        /// Takes a photo only when the status passed in is Granted. The photo is saved to the
        /// device album under the given directory at full size. PrepareMediaFile returns without
        /// changes if the capture gives no file, for example when the user cancels.
        /// </summary>
        private async Task TakePhoto(PermissionStatus permissionStatus)
        {
            try
            {
                if (permissionStatus == PermissionStatus.Granted)
                {
                    var file = await _mediaService.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        SaveToAlbum = true,
                        Directory = "VesselViewMobile",
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Full
                    });
                    PrepareMediaFile(file);
                    MetricsManager.TrackEvent(VesselViewMobile.Core.AppCenter.eEventCategory.Media, "Image Captured", new Dictionary<string, string>
                    {
                        {"Source", "Camera"}
                    });
                }
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.ChklstCamera, AppResources.AnErrorOccurred, AppResources.OK), true);
                SystemLog.Instance.Error($"MomentCaptureViewModel.TakePhoto Msg: {ex.Message}");
            }
        }

        /// <summary>
        /// Same permission pattern as CaptureImage, for the storage permission only, ending in the
        /// gallery picker. Only the direct, already-granted path records the Gallery metrics event;
        /// the path through the prompt's callback does not.
        /// </summary>
        private async Task SelectImageFromDevice()
        {
            if (!this.AcquireTapLock())
                return;

            try
            {
                Permission photoStoragePermission;
                PermissionStatus photoStorageStatus;

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        photoStoragePermission = Permission.Storage;
                        break;
                    case Device.iOS:
                        photoStoragePermission = Permission.Photos;
                        break;
                    default:
                        photoStoragePermission = Permission.Unknown;
                        break;
                }
                
                photoStorageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(photoStoragePermission);
                
                if (photoStorageStatus != PermissionStatus.Granted)
                {
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.SelectPhoto, AppResources.RequestPhotoStoragePermission, AppResources.OK, async () =>
                    {
                        var photoStorageResults = await CrossPermissions.Current.RequestPermissionsAsync(new[] { photoStoragePermission });
                        photoStorageStatus = photoStorageResults[photoStoragePermission];
                        
                        if (photoStorageStatus == PermissionStatus.Granted)
                        {
                            var file = await _mediaService.PickPhotoAsync();
                            PrepareMediaFile(file);
                        }
                        else if (photoStorageStatus != PermissionStatus.Unknown)
                        {
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.SelectPhoto, AppResources.PermissionDenied, AppResources.Settings, () => CrossPermissions.Current.OpenAppSettings(), AppResources.OK), true);
                            SystemLog.Instance.Info($"PERMISSION DENIED! User has denied Photo/Storage permission. MomentCaptureViewModel.SelectImageFromDevice");
                        }
                    }, false), true);
                    
                    this.ReleaseTapLock();
                    return;
                }

                if (photoStorageStatus == PermissionStatus.Granted)
                {
                    var file = await _mediaService.PickPhotoAsync();
                    PrepareMediaFile(file);
                    MetricsManager.TrackEvent(VesselViewMobile.Core.AppCenter.eEventCategory.Media, "Image Captured", new Dictionary<string, string>
                    {
                        {"Source", "Gallery"}
                    });
                }
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.SelectPhoto, AppResources.AnErrorOccurred, AppResources.OK), true);
                SystemLog.Instance.Error($"MomentCaptureViewModel.SelectImageFromDevice Msg: {ex.Message}");
            }

            this.ReleaseTapLock();
        }

        /// <summary>
        /// The popup page is built on a thread-pool thread through Task.Run and then pushed modally
        /// from the main page's navigation stack. It receives this view model, so a choice made
        /// there can come back through SelectedHazard.
        /// </summary>
        private async void SelectHazard()
        {
            var popup = await Task.Run(() => new PopupHazardPage(this));
            await Application.Current.MainPage.Navigation.PushModalAsync(popup);
        }

        /// <summary>
        /// A null file (cancel or nothing picked) leaves the current image untouched. The stream
        /// factory runs whenever the image source is read. Each time it opens the file, resizes it
        /// and returns the bytes in a MemoryStream, while _imagePath keeps pointing at the full
        /// file.
        /// </summary>
        private void PrepareMediaFile(Plugin.Media.Abstractions.MediaFile image)
        {
            if (image == null)
                return;

            _imagePath = image.Path;
            
            SelectedImage = (StreamImageSource) ImageSource.FromStream(() =>
            {
                using (var stream = image.GetStream())
                {
                    return new MemoryStream(_mediaService.ResizeImage(stream, 0.1));
                }
            });

            ImageSelected = true;
        }

        /// <summary>
        /// The moment is saved before any sharing, so the shared content matches what is stored. On
        /// iOS the page is closed before the share sheet is opened, and on Android after it.
        /// </summary>
        private async void ShareMedia()
        {
            var momentSaved = SaveMoment();
            var isMetric = DependencyService.Get<IUserSettings>().IsMetric;
            var volUnits = DependencyService.Get<IUserSettings>().VolumeUnitsSelection;
            // For fuel moments the volume label is "(imp.)GAL" for Imperial units and the enum
            // name for any other selection. Other moment types use the metric flag instead.
            string uom = volUnits == VolumeUnits.Imperial ? "(imp.)GAL" : volUnits.ToString();

            if (Device.RuntimePlatform == Device.iOS)
            {
                SuccessExit();
            }

            var shareText = momentSaved is IFuelMoment fuelMoment ? fuelMoment.GetShareText(uom) : momentSaved.GetShareText(isMetric);
            
            // Text-only sharing needs a non-empty text. Whenever a photo is attached it is shared
            // with the text, even if that text is empty. With no photo and no text, nothing is
            // shared.
            if (_imagePath == null && !string.IsNullOrEmpty(shareText))
            {
                _mediaService.ShareText(shareText);
            }
            else if (_imagePath != null)
            {
                _mediaService.SharePhoto(shareText, _imagePath);
            }
            
            if (Device.RuntimePlatform == Device.Android)
            {
                SuccessExit();
            }
            
            MetricsManager.TrackEvent(VesselViewMobile.Core.AppCenter.eEventCategory.User, "User Action", new Dictionary<string, string>
            {
                {"Action", "Moment Shared"}
            });
        }

        /// <summary>
        /// Saving must finish before the page is popped, because SaveMoment reads the view model's
        /// fields.
        /// </summary>
        private void SaveAndExit()
        {
            SaveMoment();
            SuccessExit();
        }

        /// <summary>
        /// Pops the moment page, then shows a two-second success toast. As an async void method,
        /// its callers continue without waiting for either step.
        /// </summary>
        private async void SuccessExit()
        {
            await Application.Current.MainPage.Navigation.PopAsync();
            await DependencyService.Get<Plugin.Toasts.IToastNotificator>().Notify(Plugin.Toasts.ToastNotificationType.Success, 
                AppResources.Saved, AppResources.MomentSaved, TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// Builds and saves the moment, announces it over MessagingCenter, and returns it so
        /// ShareMedia can build the share text. Every create call gets the current UTC time in
        /// ticks.
        /// </summary>
        private IMoment SaveMoment()
        {
            var moments = DependencyService.Get<IDataObjectFactory>();
            string profileId = DependencyService.Get<ICloudService>().UserId;
            IMoment momentToSave = null;

            // In edit mode, CreateDuplicateMoment gets the original moment plus the edited
            // timestamp, text, image path and type-specific values. Coordinates are not passed
            // here, and fuel moments get no changed fuel values. Listeners are told through the
            // "moment edited" message.
            if (_editMode)
            {
                switch (_momentType)
                {
                    case MomentType.Fish:
                        momentToSave = moments.CreateDuplicateMoment(_momentEdit as IFishMoment, _timestamp, MomentText, _imagePath, FishType, FishSize, DateTime.Now.ToUniversalTime().Ticks);
                        break;
                    case MomentType.Hazard:
                        momentToSave = moments.CreateDuplicateMoment(_momentEdit as IHazardMoment, _timestamp, MomentText, _imagePath, _buoyFileName.Text, _buoyFileName.Type, DateTime.Now.ToUniversalTime().Ticks);
                        break;
                    case MomentType.Location:
                        momentToSave = moments.CreateDuplicateMoment(_momentEdit, _timestamp, MomentText, _imagePath, DateTime.Now.ToUniversalTime().Ticks);
                        break;
                    case MomentType.Photo:
                        momentToSave = moments.CreateDuplicateMoment(_momentEdit as IPhotoMoment, _timestamp, MomentText, _imagePath, Tags, DateTime.Now.ToUniversalTime().Ticks);
                        break;
                    case MomentType.Fuel:
                        momentToSave = moments.CreateDuplicateMoment(_momentEdit as IFuelMoment, _timestamp, MomentText, _imagePath, DateTime.Now.ToUniversalTime().Ticks);
                        break;
                }
                momentToSave.Save(); 
                MetricsManager.TrackEvent(VesselViewMobile.Core.AppCenter.eEventCategory.User, "User Action", new Dictionary<string, string>
                {
                    {"Action", "Moment Edited"}
                });
                MessagingCenter.Send(this, "moment edited", momentToSave);
            }
            else
            {
                // For a new moment, the profile id comes from the cloud service's UserId. Fuel has
                // no case in this switch, so a new Fuel moment reaches the default case and throws
                // ArgumentOutOfRangeException.
                switch (_momentType)
                {
                    case MomentType.Photo:
                        momentToSave = moments.CreatePhotoMoment(Tags, profileId, DateTime.Now.ToUniversalTime().Ticks);
                        break;
                    case MomentType.Fish:
                        momentToSave = moments.CreateFishMoment(FishType, FishSize, profileId, DateTime.Now.ToUniversalTime().Ticks);
                        break;
                    case MomentType.Location:
                        momentToSave = moments.CreateGeoMoment(profileId, DateTime.Now.ToUniversalTime().Ticks);
                        break;
                    case MomentType.Hazard:
                        momentToSave = moments.CreateHazardMoment(_buoyFileName.Text, _buoyFileName.Type, profileId, DateTime.Now.ToUniversalTime().Ticks);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Fields common to every type are set after creation, and the coordinates come
                // from the single location fix taken in the constructor. Save runs only after all
                // of them are set. Listeners then get the "new moment" message.
                momentToSave.TimeStamp = _timestamp;
                momentToSave.Description = MomentText;
                momentToSave.ImagePath = _imagePath;
                momentToSave.Latitude = _lat;
                momentToSave.Longitude = _long;
                momentToSave.Type = _momentType;
                momentToSave.Save();
                MetricsManager.TrackEvent(VesselViewMobile.Core.AppCenter.eEventCategory.User, "User Action", new Dictionary<string, string>
                {
                    {"Action", "Moment Saved"}
                });
                MessagingCenter.Send(this, "new moment", momentToSave);
            }

            return momentToSave;
        }
    }
}
