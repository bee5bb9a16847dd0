/*
 * Drives the maintenance row of the sync screen, tracking its title, status, last-sync label and
 * busy flag. The constructor loads the stored maintenance sync time and creates the tap command,
 * then subscribes to sync messages and finally computes the status. A tap syncs engines and then
 * maintenance log entries through the boat-profile sync. Start, complete and error messages update
 * the row while that runs. GetStatus reads LastSyncDate, so every handler that recomputes status
 * reloads the label first.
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

namespace VesselViewMobile.UI.Features.Sync.Models
{
	public class MaintenanceLogsSyncDataItem : SyncDataItem
	{
		private ICloudService _cloudService;

		public MaintenanceLogsSyncDataItem() 
		{
			_cloudService = DependencyService.Get<ICloudService>();

			// Loaded before GetStatus, which reads this label as never synced when it equals NA.
			LastSyncDate = GetLastSyncDate();
			Title = AppResources.Maintenance;
			IsSyncing = false;
			TapCommand = new Command(async () => await SyncMaintenanceLogs());
			SubscribeToMessages();
			Status = GetStatus();
		}

		private string GetLastSyncDate()
		{
			var syncDate = DependencyService.Get<IRepositoryHelper>().GetProperty(SyncConstants.MAINTENANCE_LAST_SYNC_DATE);
			if (!string.IsNullOrEmpty(syncDate) && syncDate != AppResources.NA)
			{
				// The invariant-culture parse and local conversion make the same-day test below
				// use the device's local date.
				var lastSyncDate = Convert.ToDateTime(syncDate, CultureInfo.InvariantCulture).ToLocalTime();

				if (lastSyncDate.Date == DateTime.Now.Date)
				{
					// A maintenance sync made today shows a time like 4:15 PM; older ones show a
					// short date in the current culture.
					return lastSyncDate.ToString("h:mm tt");
				}

				return lastSyncDate.Date.ToString("d", DependencyService.Get<ILocalize>().GetCurrentCultureInfo().DateTimeFormat);
			}

			return AppResources.NA;
		}

		private void SubscribeToMessages()
		{
			// Every sync start blanks this row's status and sets IsSyncing, which the completion
			// handler requires.
			MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START, (sender) =>
			{
				IsSyncing = true;
				Status = "";
			});

			MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.MAINTENANCE_SYNC_START, (sender) =>
			{
				IsSyncing = true;
				Status = "";
				LastSyncDate = GetLastSyncDate();
			});

			MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.MAINTENANCE_SYNC_COMPLETE, (sender) =>
			{
				// Ignored unless a start message or a tap marked the row busy, so an idle or
				// failed row is not overwritten.
				if (IsSyncing)
				{
					IsSyncing = false;
					LastSyncDate = GetLastSyncDate();
					Status = GetStatus();
				}
			});

			// Maintenance is synced within the boat-profile sync, so an error there shows this row
			// as failed too.
			MessagingCenter.Subscribe<ISyncErrorSender>(this, SyncConstants.BOAT_PROFILE_SYNC_ERROR, (sender) =>
			{
				IsSyncing = false;
				Status = AppResources.Error.ToUpper();
				LastSyncDate = GetLastSyncDate();
			});
                        
			MessagingCenter.Subscribe<ISyncErrorSender>(this, SyncConstants.MAINTENANCE_SYNC_ERROR, (sender) =>
			{
				IsSyncing = false;
				Status = AppResources.Error.ToUpper();
				LastSyncDate = GetLastSyncDate();
			});
		}

		/// <summary>
		/// Removes all five subscriptions from SubscribeToMessages, so the handlers stop updating
		/// this item.
		/// </summary>
		public override void UnsubscribeFromMessages()
		{
			MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START);
			MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.MAINTENANCE_SYNC_START);
			MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.MAINTENANCE_SYNC_COMPLETE);
			MessagingCenter.Unsubscribe<ISyncErrorSender>(this, SyncConstants.BOAT_PROFILE_SYNC_ERROR);
			MessagingCenter.Unsubscribe<ISyncErrorSender>(this, SyncConstants.MAINTENANCE_SYNC_ERROR);
		}

		private async Task SyncMaintenanceLogs()
		{
			IsSyncNeeded = false;
			IsSyncing = true;

			MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new System.Collections.Generic.Dictionary<string, string>
			{
				{ "Action", "Sync Maintenance" }
			});
			
			SystemLog.Instance.Info("Sync Maintenance initiated.");
			ISyncService syncService = DependencyService.Get<ISyncService>();	
			// Engines are synced before maintenance entries, and each function gets its own flag:
			// true for engines, false for maintenance. The completion and error messages, not this
			// await, set the final row status.
			await syncService.SyncBoatProfiles(
				true,
				true,
				new bool[] { true, false },
				new Func<bool, bool, Task>[] { syncService.SyncEngines, syncService.SyncMaintenance });
			SystemLog.Instance.Info("Sync Maintenance completed.");
		}

		private string GetStatus()
		{
			IsSyncNeeded = false;
			// True when any maintenance log entry of the current user is not yet marked synced.
			var needsSyncMaintenance = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<GenericDataAccess.Profile.Maintenance.IMaintenanceLogEntry>(_cloudService.UserId, true).Any(y => !y.IsSynced);

			// Pending entries or no stored sync date set IsSyncNeeded and show the upper-cased
			// sync-data label. Otherwise the last-sync label is the status.
			if (needsSyncMaintenance || LastSyncDate == AppResources.NA)
			{
				IsSyncNeeded = true;

				return AppResources.SyncData.ToUpper();
			}

			return LastSyncDate;
		}
		}
}
