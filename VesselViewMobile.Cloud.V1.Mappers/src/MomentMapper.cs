/*
 * Converts locally stored moment records for fish, geo, hazard, photo, speed and fuel into the
 * cloud V1 view models, with one region per moment kind. Each region pairs a list method with a
 * single-item method. The list method loops and hands each element to the single-item method,
 * which copies the shared fields and then the fields specific to that kind. The overload is chosen
 * at compile time from the element interface type, so the caller's declared list type decides
 * which view model is produced.
 */
using System;
using System.Collections.Generic;
using RealmDAL;

namespace VesselViewMobile.Cloud.V1.Mappers
{
	using GenericDataAccess;
	using GenericDataAccess.Moments;
	using GenericDataAccess.Profile;
	using VesselViewMobile.Cloud.Models.V1.Models.Moment;

	public static class MomentMapper
	{
		#region FISH

		/// <summary>
		/// Builds a new list in input order. An empty list gives an empty result. A null list
		/// throws as soon as the foreach starts, because there is no null check. Each element goes
		/// through the fish overload of MapToViewModel below.
		/// </summary>
		public static List<FishMomentViewModel> MapToViewModels(this List<IFishMoment> fish)
		{
			var result = new List<FishMomentViewModel>();

			foreach (var m in fish)
			{
				result.Add(m.MapToViewModel());
			}

			return result;
		}

		public static FishMomentViewModel MapToViewModel(this IFishMoment fish)
		{
			// The record's Id becomes RealmId, the Type enum is stored as its integer value, and
			// TimeStamp is reduced to its DateTime property; these three conversions repeat in
			// every single-item mapper in this class.
			return new FishMomentViewModel()
			{
				Description = fish.Description,
				FishSize = fish.FishSize,
				FishType = fish.FishType,
				ImagePath = fish.ImagePath,
				IsDeleted = fish.IsDeleted,
				Latitude = fish.Latitude,
				Longitude = fish.Longitude,
				MomentType = (int)fish.Type,
				RealmId = fish.Id,
				TimeStamp = fish.TimeStamp.DateTime,
				LastModifiedDate = fish.LastModifiedDate
			};
		}
		#endregion

		#region GEO

		public static List<GeoMomentViewModel> MapToViewModels(this List<IMoment> geo)
		{
			var result = new List<GeoMomentViewModel>();

			// Because m is typed IMoment here, the IMoment overload runs, so only the common
			// fields are copied even if an element's runtime type carries more.
			foreach (var m in geo)
			{
				result.Add(m.MapToViewModel());
			}

			return result;
		}

		public static GeoMomentViewModel MapToViewModel(this IMoment geo)
		{
			return new GeoMomentViewModel()
			{
				Description = geo.Description,
				ImagePath = geo.ImagePath,
				IsDeleted = geo.IsDeleted,
				Latitude = geo.Latitude,
				Longitude = geo.Longitude,
				MomentType = (int)geo.Type,
				RealmId = geo.Id,
				TimeStamp = geo.TimeStamp.DateTime,
				LastModifiedDate = geo.LastModifiedDate
			};
		}
		#endregion

		#region HAZARD

		public static List<HazardMomentViewModel> MapToViewModels(this List<IHazardMoment> hazards)
		{
			var result = new List<HazardMomentViewModel>();

			foreach (var m in hazards)
			{
				result.Add(m.MapToViewModel());
			}

			return result;
		}

		public static HazardMomentViewModel MapToViewModel(this IHazardMoment haz)
		{
			// BuoyIcon is cast to int in the same way as MomentType, so the view model carries the
			// numeric value rather than the enum member.
			return new HazardMomentViewModel()
			{
				Description = haz.Description,
				ImagePath = haz.ImagePath,
				IsDeleted = haz.IsDeleted,
				Latitude = haz.Latitude,
				Longitude = haz.Longitude,
				MomentType = (int)haz.Type,
				RealmId = haz.Id,
				TimeStamp = haz.TimeStamp.DateTime,
				BuoyIcon = (int) haz.BuoyIcon, 
				BuoyText = haz.BuoyText,
				LastModifiedDate = haz.LastModifiedDate
			};
		}
		#endregion

		#region PHOTO

		public static List<PhotoMomentViewModel> MapToViewModels(this List<IPhotoMoment> photos)
		{
			var result = new List<PhotoMomentViewModel>();

			foreach (var m in photos)
			{
				result.Add(m.MapToViewModel());
			}

			return result;
		}

		public static PhotoMomentViewModel MapToViewModel(this IPhotoMoment photo)
		{
			return new PhotoMomentViewModel()
			{
				Description = photo.Description,
				ImagePath = photo.ImagePath,
				IsDeleted = photo.IsDeleted,
				Latitude = photo.Latitude,
				Longitude = photo.Longitude,
				MomentType = (int)photo.Type,
				RealmId = photo.Id,
				TimeStamp = photo.TimeStamp.DateTime,
				Tags = photo.Tags, 
				LastModifiedDate = photo.LastModifiedDate
			};
		}
		#endregion

		#region SPEED

		public static List<SpeedMomentViewModel> MapToViewModels(this List<ISpeedMoment> speeds)
		{
			var result = new List<SpeedMomentViewModel>();

			foreach (var m in speeds)
			{
				result.Add(m.MapToViewModel());
			}

			return result;
		}

		public static SpeedMomentViewModel MapToViewModel(this ISpeedMoment speed)
		{
			// PeakSpeed and RPMAtPeakSpeed are passed through unchanged; no unit conversion
			// happens here.
			return new SpeedMomentViewModel()
			{
				Description = speed.Description,
				ImagePath = speed.ImagePath,
				IsDeleted = speed.IsDeleted,
				Latitude = speed.Latitude,
				Longitude = speed.Longitude,
				MomentType = (int)speed.Type,
				RealmId = speed.Id,
				TimeStamp = speed.TimeStamp.DateTime,
				PeakSpeed = speed.PeakSpeed,
				RPMAtPeakSpeed = speed.RPMAtPeakSpeed,
				LastModifiedDate = speed.LastModifiedDate
			};
		}
		#endregion

		#region FUEL Performance

		public static List<FuelMomentViewModel> MapToViewModels(this List<IFuelMoment> fuels)
		{
			var result = new List<FuelMomentViewModel>();

			foreach (var m in fuels)
			{
				result.Add(m.MapToViewModel());
			}

			return result;
		}

		public static FuelMomentViewModel MapToViewModel(this IFuelMoment fuel)
		{
			// RealmBoatProfileId keeps its name, while CloudBoatProfileId is renamed to
			// BoatProfileId, so the view model holds both profile identifiers.
			return new FuelMomentViewModel()
			{
				Description = fuel.Description,
				ImagePath = fuel.ImagePath,
				IsDeleted = fuel.IsDeleted,
				Latitude = fuel.Latitude,
				Longitude = fuel.Longitude,
				MomentType = (int)fuel.Type,
				RealmId = fuel.Id,
				TimeStamp = fuel.TimeStamp.DateTime,
				FuelAdjustmentLiters = fuel.FuelAdjustmentLiters,
				StartingFuelLiters = fuel.StartingFuelLiters,
				RealmBoatProfileId = fuel.RealmBoatProfileId, 
				BoatProfileId = fuel.CloudBoatProfileId ,
				LastModifiedDate = fuel.LastModifiedDate
			};
		}
		#endregion
	}
}
