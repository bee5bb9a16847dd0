/*
 * Keeps track of the current boat profile and its engine records and faults, stored through a
 * Realm repository helper and registered with the Xamarin DependencyService. The current profile
 * is cached only as an id in `_currentProfileId`. When no id is cached, `Current` resolves the
 * profile from the Bluetooth-connected module's address. `AddNewProfile`, `SetOfflineProfile` and
 * `RemoveAllProfiles` set or clear that id. The engine setters all go through `Current`. They need
 * a current profile that has engine records for positions 1 to 4, which `AddNewProfile` creates.
 * The fault methods look faults up by the cached id, fault key and engine position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VesselViewMobile.Cloud;
using VesselViewMobile.Core.Bluetooth;
using GenericDataAccess;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Faults;
using GenericDataAccess.Profile;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Faults.Models;
using Newtonsoft.Json;
using RealmDAL;
using Xamarin.Forms;

[assembly: Dependency(typeof(VesselViewMobile.Core.Profile.ProfileService))]

namespace VesselViewMobile.Core.Profile
{
	[Xamarin.Forms.Internals.Preserve(AllMembers = true)]
	public class ProfileService : IProfileService
	{
		/// <summary>
		/// Every repository read and removal in this service goes through this helper.
		/// </summary>
		private IRepositoryHelper _helper = new RealmRepositoryHelper();
		private IBLEService _bleService;
		/// <summary>
		/// Cached id of the current profile; null means `Current` must look it up again from the
		/// connected device.
		/// </summary>
		private string _currentProfileId = null;
		private IDataObjectFactory _dataObjectFactory;

		public IBoatProfile Current
		{
			get
			{
				// A cached id is read back by key, so each access returns the stored profile
				// rather than a held object.
				if (!string.IsNullOrEmpty(_currentProfileId))
				{
					return _helper.GetByKey<IBoatProfile>(_currentProfileId);
				}

				var boatProfile = GetCurrentProfile();
				// The id is cached only when a profile is found. While no device is connected, or
				// no profile matches, every access repeats the Bluetooth lookup and returns null.
				_currentProfileId = boatProfile?.Id;
				return boatProfile;
			}
		}

		public ProfileService()
		{
			_bleService = DependencyService.Get<IBLEService>();
			_dataObjectFactory = DependencyService.Get<IDataObjectFactory>();
		}

		public List<IBoatProfile> GetProfiles()
		{
			// Soft-deleted profiles are excluded, and the newest modified comes first.
			var profiles = _helper.GetAllFromRepository<IBoatProfile>().Where(p => p.IsDeleted == false).OrderByDescending(x => x.LastModifiedDate).ToList();
			return profiles;
		}

		public bool HasExistingDeviceProfile(string address)
		{
			//check for existing profile with same MAC address
			var existingProfiles = _helper.GetProfilesForModuleId(address);

			// True when at least one profile is linked to a module with this address.
			if (existingProfiles.Any())
				return true;

			return false;
		}

		public void AddNewProfile(IBoatProfile profile)
		{
			profile.Save();

			ICloudService cloudService = DependencyService.Get<ICloudService>();
			// One UTC tick value is shared by all four engine records so they carry the same
			// creation time.
			var timestamp = DateTime.Now.ToUniversalTime().Ticks;
			// Engine records for positions 1 to 4 are created here. The engine setters below call
			// `GetEngineInfo(1)` to `GetEngineInfo(4)` on the current profile and depend on these
			// records.
			_dataObjectFactory.CreateEngineInfo(profile.Id, 1, cloudService.UserId, timestamp).Save();
			_dataObjectFactory.CreateEngineInfo(profile.Id, 2, cloudService.UserId, timestamp).Save();
			_dataObjectFactory.CreateEngineInfo(profile.Id, 3, cloudService.UserId, timestamp).Save();
			_dataObjectFactory.CreateEngineInfo(profile.Id, 4, cloudService.UserId, timestamp).Save();

			// The new profile becomes current without a Bluetooth lookup.
			_currentProfileId = profile.Id;
		}

		public IBoatProfile GetCurrentProfile()
		{
			// The service is fetched again when the constructor got none, for example if it was
			// registered later.
			if (_bleService == null)
			{
				_bleService = DependencyService.Get<IBLEService>();
			}
			IDeviceInfo deviceInfo = _bleService?.GetConnectedDeviceInfo();
			if (deviceInfo == null)
				return null;
			
			string address = deviceInfo.Address;

			return GetCurrentProfile(address);
		}

		private IBoatProfile GetCurrentProfile(string macAddress)
		{
			// When several profiles share the module address, the first one returned by the helper
			// is used.
			return _helper.GetProfilesForModuleId(macAddress).FirstOrDefault();
		}

		public void DeleteProfile(IBoatProfile iprofile)
		{
			// The profile is only flagged as deleted and not synced; it stays in the store but
			// `GetProfiles` no longer lists it.
			iprofile.SetIsDeleted(true);
			iprofile.SetIsSynced(false);
			// Subscribers must use the same sender type, argument type and message text to receive
			// the deleted id.
			MessagingCenter.Send<IProfileService, string>(this, "profile deleted", iprofile.Id);
		}

		public void SetOfflineProfile(string profileId)
		{
			// A null or empty id clears the cache, so the next `Current` access falls back to the
			// connected device.
			if (string.IsNullOrEmpty(profileId))
			{
				SystemLog.Instance.Debug("Clearing current profile");
				_currentProfileId = null;
				return;
			}

			var profile = _helper.GetByKey<IBoatProfile>(profileId);
			// An unknown id leaves the current profile unchanged.
			if (profile != null)
			{
				_currentProfileId = profile.Id;
			}
		}

		public void RemoveAllProfiles()
		{
			// The cache is cleared first so that `Current` does not read a key whose data is being
			// removed.
			_currentProfileId = null;
			_helper.RemoveAllProfileData();
		}

		public void SetSoftwareIds(string swid1, string swid2, string swid3, string swid4)
		{
			var bp = Current;
			// All four ids are written as given, including null or empty values.
			bp.GetEngineInfo(1).SetSoftwareId(swid1);
			bp.GetEngineInfo(2).SetSoftwareId(swid2);
			bp.GetEngineInfo(3).SetSoftwareId(swid3);
			bp.GetEngineInfo(4).SetSoftwareId(swid4);
		}

		public void SetRuntimes(double run1, double run2, double run3, double run4)
		{
			var bp = Current;
			// Only positive runtimes are stored. For example, (12.5, 0, -1, 3) updates engines 1
			// and 4 and leaves engines 2 and 3 unchanged.
			if (run1 > 0)
				bp.GetEngineInfo(1).SetRuntime(run1);
			if (run2 > 0)
				bp.GetEngineInfo(2).SetRuntime(run2);
			if (run3 > 0)
				bp.GetEngineInfo(3).SetRuntime(run3);
			if (run4 > 0)
				bp.GetEngineInfo(4).SetRuntime (run4);
		}

		public void SetSerialNumbers(string sn1, string sn2, string sn3, string sn4, bool isVerifiedSerial = false)
		{
			var bp = Current;

			// A null or whitespace serial leaves that engine's stored serial as it was.
			if (!string.IsNullOrWhiteSpace(sn1))
			{
				bp.GetEngineInfo(1).SetSerialNumber(sn1, isVerifiedSerial);
            }

			if (!string.IsNullOrWhiteSpace(sn2))
			{
				bp.GetEngineInfo(2).SetSerialNumber(sn2, isVerifiedSerial);
            }

			if (!string.IsNullOrWhiteSpace(sn3))
			{
				bp.GetEngineInfo(3).SetSerialNumber(sn3, isVerifiedSerial);
            }

			if (!string.IsNullOrWhiteSpace(sn4))
			{
				bp.GetEngineInfo(4).SetSerialNumber(sn4, isVerifiedSerial);
            }

			// The cloud push check runs on the thread pool and is not awaited, so this method
			// returns before it finishes.
			Task.Run(async () =>
			{
				var cloudService = DependencyService.Get<ICloudService>();
				await cloudService.CheckPushDataForUpdate();
			});
		}

		public void SetCalibrationIds(string cal1, string cal2, string cal3, string cal4)
		{
			var bp = Current;

			bp.GetEngineInfo(1).SetCalibrationId(cal1);
			bp.GetEngineInfo(2).SetCalibrationId(cal2);
			bp.GetEngineInfo(3).SetCalibrationId(cal3);
			bp.GetEngineInfo(4).SetCalibrationId(cal4);
		}

		public void SetModuleData(IModuleData moduleData)
		{
			// Uses the cached id directly, not `Current`, so no device lookup happens here.
			moduleData.SetOwningProfile(_currentProfileId);
			moduleData.Save();
		}

		public bool AddIgnoredFault(string key, int enginePosition)
		{
			try
			{
				// Returns true only when a matching fault was found and silenced; a lookup
				// exception is logged and gives false.
				var fault = _helper.GetFault(_currentProfileId, key, enginePosition, false);
				if (fault != null)
				{
					fault.SetIsSilenced(true);
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				SystemLog.Instance.Error("ProfileService.AddIgnoredFault Error: " + ex.Message);
				return false;
			}
		}

		public void RemoveIgnoredFault(string key, int enginePosition)
		{
			var fault = _helper.GetFault(_currentProfileId, key, enginePosition, false);
			if (fault != null)
			{
				fault.SetIsSilenced(false);
			}
		}

		public void RemoveBlockedFault(string key, int enginePosition)
		{
			var fault = _helper.GetFault(_currentProfileId, key, enginePosition, false);
			if (fault != null)
			{
				fault.SetIsBlocked(false);
			}
		}

		public void RemoveFault(string key, int enginePosition)
		{
			var fault = _helper.GetFault(_currentProfileId, key, enginePosition, false);
			if (fault != null)
			{
				fault.SetIsDeleted(true);
			}
		}

		/// <summary>
		/// Records a fault for the current profile. A fault already stored under the same key and
		/// engine position is updated and counted again. Otherwise a new record is created.
		/// </summary>
		public void AddFault(Fault fault)
		{
			string baseFaultJSON;
			// `IsUniversalFault` selects which concrete type `Base` is cast to before it is
			// serialized to JSON.
			if (fault.IsUniversalFault)
			{
				UniversalFault universalFault = (UniversalFault)fault.Base;
				baseFaultJSON = JsonConvert.SerializeObject(universalFault);
			}
			else
			{
				LegacyFault legacyFault = (LegacyFault)fault.Base;
				baseFaultJSON = JsonConvert.SerializeObject(legacyFault);
			}
			var newFault = _helper.GetFault(_currentProfileId, fault.FaultKey, fault.EnginePosition, true);
			if (newFault != null)
			{
				// Once translations are complete, a repeat occurrence only raises the count with
				// the new timestamp.
				if (newFault.IsTranslationComplete)
				{
					//update the faults count and return
					newFault.IncreaseCount(fault.TimeStamp);

					SystemLog.Instance.Info($"AddSavedFault IncrementFault key[{fault.EnginePosition}] key[{fault.FaultKey}] SWVersion[{fault.SoftwareVersion ?? string.Empty}] InputDate[{fault.TimeStamp}]");
					return;
				}
				else
				{
					//update fault translations and increase count
					newFault.UpdateFaultTranslations(baseFaultJSON, fault.FaultTypeId, fault.FailureTypeId, fault.ActionId, fault.ShortId, fault.LongId, fault.FaultTypeText, fault.FailureTypeText, fault.ActionText,
						fault.ShortText, fault.LongText, fault.IsTranslationComplete);
					// Incomplete translations are replaced with this fault's texts before the
					// count rises, so the record takes the latest translation state.
					newFault.IncreaseCount(fault.TimeStamp);

					SystemLog.Instance.Info($"AddSavedFault update fault translations and IncrementFault key[{fault.EnginePosition}] key[{fault.FaultKey}] SWVersion[{fault.SoftwareVersion ?? string.Empty}] InputDate[{fault.TimeStamp}]");
					return;
				}
			}

			//add a new fault
			Device.BeginInvokeOnMainThread(() =>
			{
				// New faults are created on the UI thread, so the record may not exist yet when
				// `AddFault` returns.
				IRealmFault realmFault = _dataObjectFactory.CreateRealmFault(
				   baseFaultJSON,
				   _currentProfileId,
				   fault.FaultKey,
				   fault.FaultId,
				   fault.IsUniversalFault,
				   fault.SoftwareVersion,
				   fault.FailureTypeId,
				   fault.ActionId,
				   fault.ShortId,
				   fault.LongId,
				   fault.EnginePosition,
				   fault.FailureTypeText,
				   fault.FaultTypeText,
				   fault.ActionText,
				   fault.ShortText,
				   fault.LongText,
				   fault.FaultTypeId,
				   fault.IsTranslationComplete,
				   fault.TimeStamp,
				   DateTime.Now.ToUniversalTime().Ticks,
				   "");
				SystemLog.Instance.Info($"AddSavedFault Engine[{realmFault.EnginePosition}] key[{realmFault.FaultKey}] SWVersion[{realmFault.SoftwareVersion ?? string.Empty}] InputDate[{realmFault.TimeStamp}]");
				realmFault.Save();
				// The cloud profile id is attached after `Save`, taken from the current profile at
				// the time the callback runs.
				realmFault.SetCloudBoatProfileId(Current.CloudId);
			});
		}


		public bool AddBlockedFault(string faultKey, int enginePosition)
		{
			try
			{
				// Unlike the other fault methods, this one searches the current profile's `Faults`
				// collection instead of the helper lookup.
				var fault = Current.Faults.FirstOrDefault(f => f.FaultKey == faultKey && f.EnginePosition == enginePosition);

				if (fault != null)
				{
					fault.SetIsBlocked(true);
					// Blocking also undeletes the fault, so a fault cleared earlier reappears as
					// blocked.
					fault.SetIsDeleted(false);
					return true;
				}
			}
			catch (Exception ex)
			{
				SystemLog.Instance.Error("ProfileService.AddBlockedFault Error: " + ex.Message);
				return false;
			}

			return false;
		}

		public void ClearFaults()
		{
			foreach (var fault in Current.Faults)
			{
				// Blocked faults survive a clear; all other faults of the current profile are
				// soft-deleted.
				if (!fault.IsBlocked)
				{
					fault.SetIsDeleted(true);
				}
			}
		}

		public void ClearBlockedFaults()
		{
			foreach (var fault in Current.BlockedFaults)
			{
				// Faults are unblocked but not deleted, so they return to the normal fault list.
				fault.SetIsBlocked(false);
			}
		}
	}
}
