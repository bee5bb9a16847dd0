/*
 * Builds the Realm model objects that callers get back through the GenericDataAccess interfaces,
 * and is registered as the Xamarin.Forms dependency for IDataObjectFactory. Each method builds and
 * returns an object without saving it. The one exception is CreateItemLogEntry, which reads the
 * maintenance item repository and can seed that catalogue through RealmInitialData. Most new
 * records start unsynced and not deleted, and take their LastModifiedDate from the caller. The
 * CreateDuplicate methods build a new object that carries the original's Id.
 */
using System;
using System.Linq;
using GenericDataAccess;
using GenericDataAccess.Checklist;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Dealer;
using GenericDataAccess.Faults;
using GenericDataAccess.Moments;
using GenericDataAccess.Performance;
using GenericDataAccess.Profile;
using GenericDataAccess.Profile.Maintenance;
using RealmDAL.Models.Checklist;
using RealmDAL.Models.ConnectedModules;
using RealmDAL.Models.Dealer;
using RealmDAL.Models.Faults;
using RealmDAL.Models.Moments;
using RealmDAL.Models.Performance;
using RealmDAL.Models.Profile;
using RealmDAL.Models.Profile.Maintenance;
using RealmDAL.Repository;

[assembly: Xamarin.Forms.Dependency(typeof(RealmDAL.RealmObjectFactory))]

namespace RealmDAL
{

	/// <summary>
	/// Any field a method does not assign keeps the value the model class starts with. The new
	/// fish, hazard, geo and photo moments depend on this for Type and for their sync and delete
	/// flags.
	/// </summary>
	public class RealmObjectFactory : IDataObjectFactory
	{
		/// <summary>
		/// New local records start unsynced and not deleted. The caller supplies LastModifiedDate.
		/// </summary>
		public IMasterChecklist CreateMasterChecklist(string userId, long lastModifiedDate, string name = null)
		{
			// Name stays null when the caller leaves it out. The checklist comes back unsaved, and
			// saving it is the caller's job.
			return new RealmMasterChecklist
			{
				Name = name,
				UserId = userId,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate
			};
		}

		public IMasterChecklistItem CreateMasterChecklistItem(string userId, long lastModifiedDate, string name = null, int priority = 0, IMasterChecklist parent = null)
		{
			// The parent goes into the constructor instead of a property and may be null. Priority
			// defaults to 0, so items built without one all share 0 unless the caller numbers
			// them.
			return new RealmMasterChecklistItem(parent)
			{
				Name = name,
				Priority = priority,
				UserId = userId,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate
			};
		}

		public IDayChecklist CreateDayChecklist(DateTimeOffset date, string userId, long lastModifiedDate, IMasterChecklist parent = null)
		{
			return new RealmDayChecklist(parent)
			{
				Date = date,
				UserId = userId,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate
			};
		}

		public IDayChecklistItem CreateDayChecklistItem(long lastModifiedDate, IDayChecklist parent = null, IMasterChecklistItem master = null, bool check = false)
		{
			// No UserId is set here, unlike the other checklist creators. The parent day checklist
			// and the master item both go into the constructor, and either may be null.
			return new RealmDayChecklistItem(parent, master)
			{
				Checked = check,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate
			};
		}

		public IMaintenanceLogEntry CreateMaintenanceLogEntry(DateTime date, string notes, int hours, int engineId, string profileId, string userId, long lastModifiedDate)
		{
			// Hours and engineId are stored without checks. DealerName and ServicedBy are not set
			// here. Only the duplicate method copies them across.
			return new RealmMaintenanceLogEntry
			{
				DateOfService = date,
				Notes = notes,
				HoursAtService = hours,
				EngineId = engineId,
				ProfileId = profileId,
				UserId = userId,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate
			};
		}

		/// <summary>
		/// Builds an edited copy that keeps the original Id, so saving it writes over the stored
		/// entry instead of adding a new one. A null date, notes or hours keeps the value from the
		/// original.
		/// </summary>
		public IMaintenanceLogEntry CreateDuplicateMaintenanceLogEntry(IMaintenanceLogEntry original, DateTime? date,
			string notes, int? hours, long lastModifiedDate)
		{
			// The original has to be a RealmMaintenanceLogEntry. For any other type, the as casts
			// on Id and ProfileId give null, and reading through that null throws. Example: with
			// hours null and an original HoursAtService of 250, the copy gets 250. With hours 0 it
			// gets 0, because ?? only replaces null. Unlike the moment copies, IsDeleted comes
			// from the original.
			var copy = new RealmMaintenanceLogEntry
			{
				DateOfService = date ?? original.DateOfService,
				Notes = notes ?? original.Notes,
				HoursAtService = hours ?? original.HoursAtService,
				EngineId = original.EngineId,
				DealerName = original.DealerName,
				ServicedBy = original.ServicedBy,
				Id = (original as RealmMaintenanceLogEntry).Id,
				ProfileId = (original as RealmMaintenanceLogEntry).ProfileId,
				UserId = original.UserId,
				IsSynced = false,
				IsDeleted = original.IsDeleted,
				CloudBoatProfileId = original.CloudBoatProfileId,
				LastModifiedDate = lastModifiedDate
			};
			return copy;
		}

		/// <summary>
		/// itemName has to match a catalogue ShortName exactly. With no match, First throws
		/// InvalidOperationException.
		/// </summary>
		public IItemLogEntry CreateItemLogEntry(IMaintenanceLogEntry parent, bool replaced, bool inspected, string itemName, string userId, long lastModifiedDate)
		{
			// The repository is queried twice, once for the empty check and once for the lookup.
			// The second query sees any items just seeded.
			var itemRepo = new RealmRepository<RealmMaintenanceItem>();
			//this shouldn't be possible to run without initial maintenance data being set up, 
			//but just to be safe... let's add it now
			if (!itemRepo.GetAll().Any())
			{
				// Fills the empty catalogue so the lookup below can find an item.
				new RealmInitialData().CreateInitialMaintenanceData();
			}

			// A parent that is null, or not a RealmMaintenanceLogEntry, gives a null MainLogId
			// through ?. and does not throw. Example: an itemName of "Oil" takes the Id of the
			// catalogue item whose LongName is Engine Oil and Filter.
			var realmItemEntry = new RealmItemLogEntry
			{
				Replaced = replaced,
				Inspected = inspected,
				ItemId = itemRepo.FindBy(mi => mi.ShortName == itemName).First().Id,
				MainLogId = (parent as RealmMaintenanceLogEntry)?.Id,
				UserId = userId,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate
			};
			return realmItemEntry;
		}

		public IDeviceInfo CreateDeviceInfo(string name, string address, int rssi = 0)
		{
			// rssi defaults to 0. No user, sync or date fields are set on a device info.
			return new RealmDeviceInfo
			{
				Name = name,
				Address = address,
				RSSI = rssi
			};
		}

		public IFishMoment CreateFishMoment(string fishType, float fishSize, string userId, long lastModifiedDate)
		{
			// Only the fish details, user and date are set. Type, TimeStamp and position keep the
			// model's defaults.
			return new RealmFishMoment { FishType = fishType, FishSize = fishSize, UserId = userId, LastModifiedDate = lastModifiedDate };
		}

		/// <summary>
		/// Copies of moments keep the original Id, Latitude, Longitude and UserId, so a save
		/// replaces the stored moment. Timestamp, text fields and image come from the arguments.
		/// Deleted and synced are reset.
		/// </summary>
		public IFishMoment CreateDuplicateMoment(IFishMoment original, DateTimeOffset timestamp, string description, string imagePath,
			string fishType,
			float fishSize, long lastModifiedDate)
		{
			// description and imagePath replace the original's values even when they are null,
			// since no ?? fallback is used here.
			var copy = new RealmFishMoment
			{
				Type = MomentType.Fish,
				Description = description,
				FishSize = fishSize,
				FishType = fishType,
				Id = original.Id,
				ImagePath = imagePath,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate,
				Latitude = original.Latitude,
				Longitude = original.Longitude,
				UserId = original.UserId,
				TimeStamp = timestamp
			};
			return copy;
		}

		public IHazardMoment CreateHazardMoment(string buoyText, HazardType buoyIcon, string userId, long lastModifiedDate)
		{
			return new RealmHazardMoment { BuoyText = buoyText, BuoyIcon = buoyIcon, UserId = userId, LastModifiedDate = lastModifiedDate };
		}

		public IHazardMoment CreateDuplicateMoment(IHazardMoment original, DateTimeOffset timestamp, string description,
			string imagePath,
			string buoyText, HazardType buoyIcon, long lastModifiedDate)
		{
			// This has the same shape as the fish copy, with Type set to Buoy. Both BuoyText and
			// BuoyIcon come from the arguments, so an edit can change the icon.
			var copy = new RealmHazardMoment
			{
				Type = MomentType.Buoy,
				Description = description,
				BuoyText = buoyText,
				BuoyIcon = buoyIcon,
				Id = original.Id,
				ImagePath = imagePath,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate,
				Latitude = original.Latitude,
				Longitude = original.Longitude,
				UserId = original.UserId,
				TimeStamp = timestamp
			};
			return copy;
		}

		public IMoment CreateGeoMoment(string userId, long lastModifiedDate)
		{
			return new RealmGeoMoment { UserId = userId, LastModifiedDate = lastModifiedDate };
		}

		public IMoment CreateDuplicateMoment(IMoment original, DateTimeOffset timestamp, string description,
			string imagePath, long lastModifiedDate)
		{
			// C# picks this overload from the argument's static type. A fish or photo moment held
			// as an IMoment therefore becomes a RealmGeoMoment with Type Geo, and its subtype
			// fields are not carried over.
			var copy = new RealmGeoMoment
			{
				Type = MomentType.Geo,
				Description = description,
				Id = original.Id,
				ImagePath = imagePath,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate,
				Latitude = original.Latitude,
				Longitude = original.Longitude,
				UserId = original.UserId,
				TimeStamp = timestamp
			};
			return copy;
		}

		public IPhotoMoment CreatePhotoMoment(string tags, string userId, long lastModifiedDate)
		{
			return new RealmPhotoMoment { Tags = tags, UserId = userId, LastModifiedDate = lastModifiedDate };
		}

		public IPhotoMoment CreateDuplicateMoment(IPhotoMoment original, DateTimeOffset timestamp,
			string description,
			string imagePath, string tags, long lastModifiedDate)
		{
			// Tags is replaced by the argument, and is not merged with the original's tags.
			var copy = new RealmPhotoMoment
			{
				Type = MomentType.Photo,
				Description = description,
				Tags = tags,
				Id = original.Id,
				ImagePath = imagePath,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate,
				Latitude = original.Latitude,
				Longitude = original.Longitude,
				UserId = original.UserId,
				TimeStamp = timestamp
			};
			return copy;
		}

		public ISpeedMoment CreateSpeedMoment(DateTime time, string description, double lat, double lon, string speed, string rpm, string userId, long lastModifiedDate)
		{
			// This is the only new moment here that sets Type and position from its arguments.
			// Speed and rpm are strings stored as given, without parsing.
			return new RealmSpeedMoment
			{
				TimeStamp = time,
				Description = description,
				Latitude = lat,
				Longitude = lon,
				Type = MomentType.SpeedRPM,
				PeakSpeed = speed,
				RPMAtPeakSpeed = rpm,
				UserId = userId,
				LastModifiedDate = lastModifiedDate
			};
		}

		/// <summary>
		/// Only the description can change here. Time, position, peak speed and RPM are all kept
		/// from the original.
		/// </summary>
		public ISpeedMoment CreateDuplicateMoment(ISpeedMoment original, string description, long lastModifiedDate)
		{
			// ImagePath is not set on this copy, so it keeps the model's default and does not take
			// the original's image.
			var copy = new RealmSpeedMoment
			{
				Type = MomentType.SpeedRPM,
				Description = description,
				Id = original.Id,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate,
				Latitude = original.Latitude,
				Longitude = original.Longitude,
				UserId = original.UserId,
				TimeStamp = original.TimeStamp,
				PeakSpeed = original.PeakSpeed,
				RPMAtPeakSpeed = original.RPMAtPeakSpeed
			};
			return copy;
		}

		public IFuelMoment CreateFuelMoment(DateTime time, string description, double lat, double lon, string boatProfile, double startingFuelInLiters,
			double fuelAdjustmentInLiters, string userId, long lastModifiedDate)
		{
			// The boatProfile argument is stored as RealmBoatProfileId, and CloudBoatProfileId is
			// left unset. The starting fuel and the adjustment are stored apart, both in liters as
			// given.
			return new RealmFuelMoment
			{
				TimeStamp = time,
				Description = description,
				Latitude = lat,
				Longitude = lon,
				Type = MomentType.Fuel,
				RealmBoatProfileId = boatProfile,
				StartingFuelLiters = startingFuelInLiters,
				FuelAdjustmentLiters = fuelAdjustmentInLiters,
				UserId = userId,
				LastModifiedDate = lastModifiedDate
			};
		}

		/// <summary>
		/// The fuel amounts and both boat profile ids are carried over, and only timestamp,
		/// description and image can change.
		/// </summary>
		public IFuelMoment CreateDuplicateMoment(IFuelMoment original, DateTimeOffset timestamp, string description,
			string imagePath, long lastModifiedDate)
		{
			var copy = new RealmFuelMoment
			{
				Id = original.Id,
				RealmBoatProfileId = original.RealmBoatProfileId,
				CloudBoatProfileId = original.CloudBoatProfileId,
				Description = description,
				FuelAdjustmentLiters = original.FuelAdjustmentLiters,
				ImagePath = imagePath,
				IsDeleted = false,
				IsSynced = false,
				LastModifiedDate = lastModifiedDate,
				Latitude = original.Latitude,
				Longitude = original.Longitude,
				StartingFuelLiters = original.StartingFuelLiters,
				Type = MomentType.Fuel,
				TimeStamp = timestamp,
				UserId = original.UserId
			};
			return copy;
		}

		/// <summary>
		/// ActiveSensors and BoatHouseBulletinData start as empty strings, not null.
		/// </summary>
		public IBoatProfile CreateBoatProfile(string moduleId, int engines, string boatName, string userId, long lastModifiedDate)
		{
			// moduleId and engines are stored without checks. No engine info records are made
			// here, because CreateEngineInfo builds one per call.
			return new RealmBoatProfile
			{
				BoatName = boatName,
				ModuleId = moduleId,
				NumberOfEngines = engines,
				ActiveSensors = "",
				BoatHouseBulletinData = "",
				UserId = userId,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate
			};
		}

		public IEngineInfo CreateEngineInfo(string profileId, int engineId, string userId, long lastModifiedDate)
		{
			return new RealmEngineInfo
			{
				ProfileId = profileId,
				EngineId = engineId,
				UserId = userId,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate
			};
		}

		/// <summary>
		/// A new fault starts with a count of 1 and is neither silenced nor blocked.
		/// </summary>
		public IRealmFault CreateRealmFault(string baseFault, string profileId, string faultKey, int faultId, bool isUniversal,
			string software,
			int failureTypeId, int actionId, int shortId, int longId, int enginePosition, string failureTypeText, string faultTypeText,
			string actionText, string shortText, string longText, int faultTypeId, bool translationComplete, DateTimeOffset time, long lastModifiedDate,
			string id = "")
		{
			// baseFault is stored in BaseFaultJSON as given and is not parsed here. Each numeric
			// id arrives with its text from the caller, and nothing here checks that the two
			// agree.
			var fault = new RealmFault
			{
				ProfileId = profileId,
				BaseFaultJSON = baseFault,
				FaultKey = faultKey,
				FaultId = faultId,
				IsUniversalFault = isUniversal,
				SoftwareVersion = software,
				FailureTypeId = failureTypeId,
				ActionId = actionId,
				ShortId = shortId,
				LongId = longId,
				EnginePosition = enginePosition,
				TimeStamp = time,
				FaultCount = 1,
				IsDeleted = false,
				IsSynced = false,
				LastModifiedDate = lastModifiedDate,
				IsSilenced = false,
				IsBlocked = false,
				FaultTypeId = faultTypeId,
				FaultTypeText = faultTypeText,
				FailureTypeText = failureTypeText,
				ActionText = actionText,
				ShortText = shortText,
				LongText = longText,
				IsTranslationComplete = translationComplete
			};
			// A null, empty or blank id leaves the Id that the model itself gives, and only a real
			// value replaces it.
			if (!string.IsNullOrWhiteSpace(id))
			{
				fault.Id = id;
			}
			return fault;
		}

		public IModuleData CreateModuleData()
		{
			// It takes no arguments, so every field keeps the model's default.
			return new RealmModuleData();
		}

		public IPerformanceRun CreatePerformanceRun(IBoatProfile profile, DateTimeOffset timestamp, int speed, int time, string notes, long lastModifiedDate,
			string userId = "")
		{
			// A null profile gives a null ProfileId through ?.. userId defaults to the empty
			// string, not null.
			return new RealmPerformanceRun
			{
				UserId = userId,
				ProfileId = profile?.Id,
				Timestamp = timestamp,
				Speed = speed,
				Time = time,
				Notes = notes,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate
			};
		}

		/// <summary>
		/// Records taken from the cloud are marked as synced so they are not sent back up. The
		/// given Id is kept so local and remote records match.
		/// </summary>
		public IPerformanceRun CreatePerformanceRunFromCloud(string id, IBoatProfile profile, DateTimeOffset timestamp, int speed, int time,
		   string notes, long lastModifiedDate, string userId = "")
		{
			// This sets the same fields as CreatePerformanceRun, plus the Id passed in. A null
			// profile again leaves ProfileId null.
			return new RealmPerformanceRun
			{
				Id = id,
				UserId = userId,
				ProfileId = profile?.Id,
				Timestamp = timestamp,
				Speed = speed,
				Time = time,
				Notes = notes,
				IsSynced = true,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate
			};
		}

		/// <summary>
		/// The dealer takes the caller's Id in place of a generated one, so saving the same dealer
		/// again writes over the stored record.
		/// </summary>
		public IPreferredDealer CreatePreferredDealer(string id, string name, string address, string city, string state,
			string postal, string country, string phone, string url, double latitude, double longitude,
			long lastModifiedDate, string userId = "")
		{
			// The address fields and coordinates are stored as given, without checks. userId
			// defaults to the empty string.
			return new RealmPreferredDealer
			{
				Id = id,
				Address = address,
				City = city,
				Country = country,
				Latitude = latitude,
				Longitude = longitude,
				Name = name,
				Phone = phone,
				Postal = postal,
				Url = url,
				State = state,
				UserId = userId,
				IsSynced = false,
				IsDeleted = false,
				LastModifiedDate = lastModifiedDate
			};
		}
	}
}
