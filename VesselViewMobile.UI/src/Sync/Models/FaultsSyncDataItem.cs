/*
 * Drives the faults row of the sync screen, keeping its title, status, last-sync label and busy
 * flag current. The constructor loads the stored fault sync time and wires the tap command, then
 * subscribes to sync messages before it works out the first status. A tap runs the fault sync
 * inside the boat-profile sync. Start, complete and error messages then refresh the row. GetStatus
 * compares against LastSyncDate, so the label is always reloaded before the status.
 */
using System;
using System.Globalization;
using System.Linq;
using GenericDataAccess;
using Xamarin.Forms;
using System.Threading.Tasks;
using VesselViewMobile.Core;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using GenericDataAccess.Faults;

namespace VesselViewMobile.UI.Features.Sync.Models
{
	public class FaultsSyncDataItem : SyncDataItem
	{
		private ICloudService _cloudService;

		public FaultsSyncDataItem()
		{
			_cloudService = DependencyService.Get<ICloudService>();

			// Set first because GetStatus reads it to detect a row that was never synced.
			LastSyncDate = GetLastSyncDate();
			Title = AppResources.Faults;
			IsSyncing = false;
			TapCommand = new Command(async () => await SyncFaults());
			SubscribeToMessages();
			Status = GetStatus();
		}

		private string GetLastSyncDate()
		{
			var syncDate = DependencyService.Get<IRepositoryHelper>().GetProperty(SyncConstants.FAULTS_LAST_SYNC_DATE);
			if (!string.IsNullOrEmpty(syncDate) && syncDate != AppResources.NA)
			{
				// Parsed culture-independently and converted to local time, so "today" means the
				// device's local day.
				var lastSyncDate = Convert.ToDateTime(syncDate, CultureInfo.InvariantCulture).ToLocalTime();

				if (lastSyncDate.Date == DateTime.Now.Date)
				{
					// Today's syncs show a time such as 9:30 AM; anything older shows the current
					// culture's short date.
					return lastSyncDate.ToString("h:mm tt");
				}

				return lastSyncDate.Date.ToString("d", DependencyService.Get<ILocalize>().GetCurrentCultureInfo().DateTimeFormat);
			}

			return AppResources.NA;
		}

		private void SubscribeToMessages()
		{
			// A full sync start also clears this row's status and marks it busy, which lets the
			// later complete message through.
			MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START, (sender) =>
			{
				IsSyncing = true;
				Status = "";
			});

			MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.FAULTS_SYNC_START, (sender) =>
			{
				IsSyncing = true;
				Status = "";
				LastSyncDate = GetLastSyncDate();
			});

			MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.FAULTS_SYNC_COMPLETE, (sender) =>
			{
				// Acts only while busy; a complete message with no preceding start or tap leaves
				// the row as it is.
				if (IsSyncing)
				{
					IsSyncing = false;
					LastSyncDate = GetLastSyncDate();
					Status = GetStatus();
				}
			});

			// Faults are synced through the boat-profile sync, so its error also marks this row as
			// failed.
			MessagingCenter.Subscribe<ISyncErrorSender>(this, SyncConstants.BOAT_PROFILE_SYNC_ERROR, (sender) =>
			{
				IsSyncing = false;
				Status = AppResources.Error.ToUpper();
				LastSyncDate = GetLastSyncDate();
			});
                        
			MessagingCenter.Subscribe<ISyncErrorSender>(this, SyncConstants.FAULTS_SYNC_ERROR, (sender) =>
			{
				IsSyncing = false;
				Status = AppResources.Error.ToUpper();
				LastSyncDate = GetLastSyncDate();
			});
		}

		/// <summary>
		/// Removes each subscription registered in SubscribeToMessages, so the handlers stop
		/// updating this item.
		/// </summary>
		public override void UnsubscribeFromMessages()
		{
			MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START);
			MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.FAULTS_SYNC_START);
			MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.FAULTS_SYNC_COMPLETE);
			MessagingCenter.Unsubscribe<ISyncErrorSender>(this, SyncConstants.BOAT_PROFILE_SYNC_ERROR);
			MessagingCenter.Unsubscribe<ISyncErrorSender>(this, SyncConstants.FAULTS_SYNC_ERROR);
		}

		private async Task SyncFaults()
		{
			IsSyncNeeded = false;
			IsSyncing = true;

			MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new System.Collections.Generic.Dictionary<string, string>
			{
				{ "Action", "Sync Faults" }
			});

			SystemLog.Instance.Info("Sync Faults initiated.");
			ISyncService syncService = DependencyService.Get<ISyncService>();
			// Only the fault sync is run, with a single flag matching the single function. The
			// status shown afterwards is set by the complete or error message.
			await syncService.SyncBoatProfiles(
				true,
				true,
				new bool[] { false },
				new Func<bool, bool, Task>[] { syncService.SyncFaults });
			SystemLog.Instance.Info("Sync Faults completed.");
		}

		private string GetStatus()
		{
			IsSyncNeeded = false;
			// Checks every stored fault, with no user argument, for one not yet marked synced.
			var needsSyncFaults = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IRealmFault>().Any(y => !y.IsSynced);

			// Unsynced faults or no stored sync date set IsSyncNeeded and show the upper-cased
			// sync-data label. Otherwise the last-sync label is shown.
			if (needsSyncFaults || LastSyncDate == AppResources.NA)
			{
				IsSyncNeeded = true;

				return AppResources.SyncData.ToUpper();
			}

			return LastSyncDate;
		}
		}
}
