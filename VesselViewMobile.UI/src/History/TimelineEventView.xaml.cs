/*
 * A tappable card for one timeline event. A tap, guarded by the tap lock, opens a detail page
 * chosen by the bound event's concrete type: moment, checklist or maintenance. The moment detail
 * page receives the share command. Sharing branches on the moment kind: speed moments pop the
 * current page and share a rendered speed image once photo or storage permission is granted; fuel
 * moments share text labelled with the volume unit; other moments share text or a photo depending
 * on whether an image path exists. Each share is then recorded with the metrics manager.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Media;
using VesselViewMobile.Core;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Media;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GenericDataAccess.Moments;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.UI.Features.Checklists;
using VesselViewMobile.UI.Features.History.EventDetails;
using VesselViewMobile.UI.Controls.Common;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace VesselViewMobile.UI.Features.History
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TimelineEventView : ContentView, ITapLock
	{
		private const double MPH_TO_KPH = 1.60934;
		private const double MPH_TO_KNOTS = 0.86897624190816;

		public TimelineEventView()
		{
			InitializeComponent();
			
			ShareCommand = new Command<IMoment>(OnMomentShare);
			// The handlers are async void, so the lock is released 25 ms after navigation starts,
			// not after the page is pushed. A tap that cannot acquire the lock does nothing.
			TapCommand = new Command( async () =>
			{
				if (this.AcquireTapLock())
				{
					// A binding context of any other type opens nothing but still takes the lock
					// for the delay.
					if (BindingContext is SummaryChecklist)
					{
						OnSelectedCheckList();
					}
					else if (BindingContext is SummaryMoment)
					{
						OnSelectedMoment();
					}
					else if (BindingContext is SummaryMaintenanceLog)
					{
						OnSelectedMaintenance();
					}

					await Task.Delay(25);
					this.ReleaseTapLock();
				}
			});

			var tapRecognizer = new TapGestureRecognizer {Command = TapCommand};
			GestureRecognizers.Add(tapRecognizer);
		}

		private async void OnSelectedMoment()
		{
			// Passing ShareCommand lets the detail page call back into OnMomentShare with the
			// moment.
			MomentDetailPage page = new MomentDetailPage(BindingContext as SummaryMoment, ShareCommand);
			await Application.Current.MainPage.Navigation.PushAsync(page);
		}

		private async void OnSelectedCheckList()
		{
			var viewModel = BindingContext as SummaryChecklist;

			// This navigates only when the context is a SummaryChecklist, building the page from
			// the checklist's Parent and the event time.
			if(viewModel != null)
			{
				var detailsPage = new CheckListDetailPage(new CheckListDetailViewModel(viewModel.InnerChecklist.Parent, viewModel.EventTimeStamp));
				await Application.Current.MainPage.Navigation.PushAsync(detailsPage);
			}
		}

		private async void OnSelectedMaintenance()
		{
			var viewModel = BindingContext as SummaryMaintenanceLog;
	
			MaintenanceDetailPage page = new MaintenanceDetailPage(viewModel.InnerMaintLog);
			await Application.Current.MainPage.Navigation.PushAsync(page);
		}

		private async void OnMomentShare(IMoment moment)
		{
			var mediaService = DependencyService.Get<IMediaService>();
			var speedUnit = DependencyService.Get<IUserSettings>().SpeedUnitsSelection;

			/// <remarks>
			/// Checking for SpeedMoment first since it implements IMoment
			/// and IMoment.ImagePath always returns null need to check
			/// before returning to Timeline, since moments are stored in memory
			/// unless app is closed and reopened.
			/// </remarks>
			if (moment is ISpeedMoment)
			{
				var speedMoment = moment as ISpeedMoment;
				await Application.Current.MainPage.Navigation.PopAsync();

				// The speed is formatted with the unit enum's name, the same string form
				// SummaryMoment passes.
				var peakSpeed = speedMoment.GetFormattedSpeed(speedUnit.ToString());
				string speedUnitText;
				switch (speedUnit)
				{
					case SpeedUnits.Knots:
						speedUnitText = AppResources.KnotsAbbreviation;
						break;
					case SpeedUnits.KPH:
						speedUnitText = "KPH";
						break;
					default:
						speedUnitText = "MPH";
						break;
				}

				// Platforms other than iOS and Android check Permission.Unknown.
				Permission photoStoragePermission;
				switch (Device.RuntimePlatform)
				{
					case Device.iOS:
						photoStoragePermission = Permission.Photos;
						break;

					case Device.Android:
						photoStoragePermission = Permission.Storage;
						break;

					default:
						photoStoragePermission = Permission.Unknown;
						break;
				}

				var status = await CrossPermissions.Current.CheckPermissionStatusAsync(photoStoragePermission);
				// Without permission, a popup explains the need, and pressing OK requests it. A
				// grant shares the image; a definite refusal offers a link to the app settings. An
				// Unknown result after the request shows nothing further.
				if (status != PermissionStatus.Granted)
				{
					await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
					AppResources.Photos,
					AppResources.RequestPhotoStoragePermission,
					AppResources.OK, async () =>
					{
						var results = await CrossPermissions.Current.RequestPermissionsAsync(photoStoragePermission);
						status = results[photoStoragePermission];

						if (status == PermissionStatus.Granted)
						{
							// The timestamp uses the pattern full month name, day, year, then
							// 12-hour time with AM/PM, in the culture returned by ILocalize.
							mediaService.ShareSpeedImage(speedMoment.GetShareText(speedUnit.ToString()),
								peakSpeed,
								speedMoment.RPMAtPeakSpeed,
								speedMoment.TimeStampLocal.ToString("MMMM d, yyyy h:mm tt",
									DateTimeFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo())),
								speedMoment.Description,
								speedUnitText);
						}
						else if (status != PermissionStatus.Unknown)
						{
							await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
							AppResources.Photos,
							AppResources.PermissionDenied,
							AppResources.Settings,
							() =>
							{
								CrossPermissions.Current.OpenAppSettings();
							},
							AppResources.OK), true);

							SystemLog.Instance.Info("PERMISSION DENIED! User has denied Photo/Storage permission. TimelineEventView.OnMomentShare");
						}
					}, false), true);
				}
				else
				{
					mediaService.ShareSpeedImage(speedMoment.GetShareText(speedUnit.ToString()),
						peakSpeed,
						speedMoment.RPMAtPeakSpeed,
						speedMoment.TimeStampLocal.ToString("MMMM d, yyyy h:mm tt", DateTimeFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo())),
						speedMoment.Description,
						speedUnitText);
				}
				
			}
			else if (moment is IFuelMoment)
			{
				var volumeUnit = DependencyService.Get<IUserSettings>().VolumeUnitsSelection;
				// Imperial gallons get the label "(imp.)GAL"; every other volume unit uses its
				// enum name.
				var volumeUnitWritten = volumeUnit == VolumeUnits.GAL_IMP
					? "(imp.)GAL"
					: volumeUnit.ToString();

				// A fuel moment with an image shares the text together with the image file;
				// otherwise it shares text only.
				if (moment.ImagePath == null)
				{
					mediaService.ShareText((moment as IFuelMoment).GetShareText(volumeUnitWritten));
				}
				else
				{
					mediaService.SharePhoto((moment as IFuelMoment).GetShareText(volumeUnitWritten), moment.ImagePath);
				}
			}
			else
			{
				if (moment.ImagePath == null)
				{
					// These moments format their share text as metric or imperial according to the
					// IsMetric setting.
					mediaService.ShareText(moment.GetShareText(DependencyService.Get<IUserSettings>().IsMetric));
				}				
				else if (moment.ImagePath != null)
				{
					mediaService.SharePhoto(moment.GetShareText(DependencyService.Get<IUserSettings>().IsMetric), moment.ImagePath);
				}
				
			}
			// This runs after every branch, including when the speed share is still waiting on the
			// permission popup or permission was refused.
			MetricsManager.TrackEvent(eEventCategory.User, "User Action", new System.Collections.Generic.Dictionary<string, string>{{"Action", "Moment Shared"}});
		}


		/// <summary>
		/// The constructor also attaches this to a tap recognizer covering the whole view.
		/// </summary>
		public ICommand TapCommand { get; set; }

		private ICommand ShareCommand { get; set; }

		/// <summary>
		/// This property is required by ITapLock.
		/// </summary>
		public TapLockVars TapLockVars { get; set; }
	} // public partial class TimelineEventView : ContentView
} // namespace VesselViewMobile.UI.Features.History
