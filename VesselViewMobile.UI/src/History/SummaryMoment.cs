/*
 * Turns a photo, fish, geotag, hazard, speed or fuel moment into a timeline event. The constructor
 * picks the icon and calendar type, then builds DisplayText once from the user's unit settings, so
 * later changes to the settings or the moment are not shown. When the moment has an image path, a
 * scaled thumbnail is made on a background task and assigned later; its setter raises change
 * notifications so bound views update. Only fuel moments add the boat name to the summary line.
 */
using System;
using GenericDataAccess.Moments;
using VesselViewMobile.Core.Media;
using VesselViewMobile.Core.Fuel;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.History
{
	public class SummaryMoment : BaseSummaryEvent
	{
		private const double MPH_TO_KPH = 1.60934;
		// converts miles to nautical miles
		private const double MPH_TO_KNOTS = 0.86897624190816;
		private IMediaService _mediaService;
		
		/// <summary>
		/// These are static, so every instance of a given moment type shares the same image source
		/// object.
		/// </summary>
		private static FileImageSource _cameraIcon = new FileImageSource {File = "MomentCamera_100_flat.png"},
				_fishIcon = new FileImageSource {File = "MomentFish_100_flat.png"},
				_pinIcon = new FileImageSource {File = "MomentPin_100_flat.png"},
				_hazardIcon = new FileImageSource {File = "HazardRound_100_flat.png"},
				_speedIcon = new FileImageSource {File = "MomentSpeed_100.png"},
				_fuelIcon = new FileImageSource {File = "AddFuelWhite.png"};

		public SummaryMoment(IMoment source)
		{
			_mediaService = DependencyService.Get<IMediaService>();			
			var settings = DependencyService.Get<IUserSettings>();
			var isMetric = settings.IsMetric;

			InnerMoment = source;

			// A moment type outside the six handled cases makes the constructor throw
			// ArgumentOutOfRangeException.
			switch (source.Type)
			{
				case MomentType.Photo:
					Icon = _cameraIcon;
					Type = CalendarEventType.PhotoMoment;
					DisplayText = source.Description + " " + (source as IPhotoMoment).Tags;
					break;

				case MomentType.Fish:
					Icon = _fishIcon;
					Type = CalendarEventType.FishMoment;
					var moment = source as IFishMoment;
					// The metric size is inches times 2.54, rounded to the nearest quarter
					// centimetre: 10 in. gives 10 * 2.54 * 4 = 101.6, which rounds to 102, and 102
					// / 4 = 25.5 cm.
					DisplayText = (isMetric ? ((float)Math.Round(moment.FishSize * 2.54f * 4f) / 4f).ToString() + " cm. " :
						moment.FishSize.ToString() + " in. ") + moment.FishType + " " + source.Description;
					break;

				case MomentType.Geotag:
					Icon = _pinIcon;
					Type = CalendarEventType.GeoMoment;
					DisplayText = source.Description;
					break;

				case MomentType.Hazard:
					Icon = _hazardIcon;
					Type = CalendarEventType.HazardMoment;
					DisplayText = (source as IHazardMoment).BuoyText + " " + source.Description;
					break;

				case MomentType.Speed:
					Icon = _speedIcon;
					Type = CalendarEventType.SpeedMoment;

					string speedUnit, speed;
					switch(settings.SpeedUnitsSelection)
					{
						case SpeedUnits.Knots:
							speedUnit = "kn";
							speed = (source as ISpeedMoment).GetFormattedSpeed(SpeedUnits.Knots.ToString());
							break;
						case SpeedUnits.KPH:
							speedUnit = "kph";
							speed = (source as ISpeedMoment).GetFormattedSpeed(SpeedUnits.KPH.ToString());
							break;
						// Any other speed unit falls back to the stored PeakSpeed string, labelled
						// mph with no conversion.
						default:
							speedUnit = "mph";
							speed = (source as ISpeedMoment).PeakSpeed;
							break;
					}

					// The RPM text is included only when the moment holds a non-empty value, for
					// example "32 kn at 4500 rpm " followed by the description.
					if(!string.IsNullOrEmpty((source as ISpeedMoment).RPMAtPeakSpeed))
					{
						DisplayText = speed + " " + speedUnit + " at " + (source as ISpeedMoment).RPMAtPeakSpeed + " rpm " + source.Description;
					}
					else
					{
						DisplayText = speed + " " + speedUnit + " " + source.Description;
					}
					break;

				case MomentType.Fuel:
					Icon = _fuelIcon;
					Type = CalendarEventType.FuelMoment;
					// The liters are converted for display by FuelUnitConverters, followed
					// directly by the unit label and an optional " : description".
					DisplayText = FuelUnitConverters.ConvertLitersToDisplayDouble((source as IFuelMoment).FuelAdjustmentLiters, 1) +
					              FuelUnitConverters.GetFuelUOM() + (string.IsNullOrWhiteSpace(InnerMoment.Description) ? "" : " : " + InnerMoment.Description);
					break;

			default:
				throw new System.ArgumentOutOfRangeException();
			}

			// see if we have an image to retrieve
			if (InnerMoment.ImagePath != null)
			{
				// SetThumbnail is not awaited, so the constructor returns before the thumbnail
				// exists and sets ShowTime and EventTimeStamp right away.
				SetThumbnail();
			}

			ShowTime = true;
			EventTimeStamp = InnerMoment.TimeStampLocal.DateTime;
		}//public SummaryMoment(IMoment source)

		public IMoment InnerMoment { get; set; }

		public string DisplayText { get; set; }
		
		public StreamImageSource ThumbnailImage
		{
			get => _thumbnailImage;
			set
			{
				// HasImage is only ever set to true here. Assigning null keeps its previous value,
				// but both notifications still fire.
				_thumbnailImage = value;

				// if it's an actual image, mark it
				if (value != null)
					HasImage = true;

				OnPropertyChanged(nameof(ThumbnailImage));
				OnPropertyChanged(nameof(HasImage));
			}
		}
		private StreamImageSource _thumbnailImage;

		public override string SummaryLine1
		{
			get
			{
				// add boatname for Fuel events only
				var boatName = "";
				// Only fuel moments look up a boat profile. A missing profile or a blank name adds
				// nothing, leaving just the formatted time.
				if (Type == CalendarEventType.FuelMoment)
				{
					var boatProfile = DependencyService.Get<GenericDataAccess.IRepositoryHelper>().GetByKey<GenericDataAccess.Profile.IBoatProfile>(
					(InnerMoment as GenericDataAccess.Moments.IFuelMoment)?.RealmBoatProfileId);

					var name = boatProfile?.BoatName;
					if (!string.IsNullOrWhiteSpace(name))
					{
						boatName = $" - {name}";
					}
				}
				return _showDates ? EventTimeStamp.ToString("g") + boatName : EventTimeStamp.ToString("t") + boatName;
			}
		}

		public override  string Description => DisplayText;

		private StreamImageSource ResizeImage(string imgPath)
		{
			// This returns null for an empty path, after a logged IOException, or when the media
			// service returns no bytes. Other exceptions propagate to the awaiting caller.
			if(string.IsNullOrEmpty(imgPath))
			{
				return null;
			}

			byte[] resizeResult = null;
			try
			{
				resizeResult = _mediaService.ResizeImage(imgPath, .2);
			}
			catch(System.IO.IOException)
			{
				Core.DeviceInfo.SystemLog.Instance.Error("SummaryMoment.ResizeImage: Unable to resize image " + imgPath);
			}

			if(resizeResult == null)
			{
				return null;
			}

			// The factory wraps the same byte array in a new MemoryStream each time the image
			// source opens it.
			return (StreamImageSource)ImageSource.FromStream(() => new System.IO.MemoryStream(resizeResult));
		}

		private System.Threading.Tasks.Task<StreamImageSource> ResizeAsync(string imgPath)
		{
			return System.Threading.Tasks.Task.Run(() => { return ResizeImage(imgPath); });
		}

		private async void SetThumbnail()
		{
			ThumbnailImage = await ResizeAsync(InnerMoment.ImagePath);
		}
	} // public class SummaryMoment : BaseSummaryEvent
} // namespace VesselViewMobile.UI.Features.History
