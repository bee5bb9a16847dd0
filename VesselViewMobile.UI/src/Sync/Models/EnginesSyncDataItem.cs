/*
 * Drives the engine row of the sync screen: its title, status text, last-sync label and syncing
 * flag. The constructor reads the stored sync time and builds the tap command, then subscribes to
 * sync messages before it computes the first status. A tap runs the engine sync through the
 * boat-profile sync. Start, complete and error messages then move the row between blank, error,
 * date and sync-needed states. GetStatus reads LastSyncDate, so that label must be refreshed
 * before the status is.
 */
using System;
using System.Globalization;
using System.Linq;
using GenericDataAccess;
using Xamarin.Forms;
using System.Threading.Tasks;
using VesselViewMobile.Core;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.DeviceInfo;

namespace VesselViewMobile.UI.Features.Sync.Models
{
	public class EnginesSyncDataItem : SyncDataItem
	{
		private ICloudService _cloudService;

		public EnginesSyncDataItem() 
		{
			_cloudService = DependencyService.Get<ICloudService>();

			// Must run before GetStatus, which treats the NA label as never synced.
			LastSyncDate = GetLastSyncDate();
			Title = AppResources.Engine;
			IsSyncing = false;
			TapCommand = new Command(async () => await SyncEngines());
			SubscribeToMessages();
			Status = GetStatus();
		}

		private string GetLastSyncDate()
		{
			var syncDate = DependencyService.Get<IRepositoryHelper>().GetProperty(SyncConstants.ENGINES_LAST_SYNC_DATE);
			if (!string.IsNullOrEmpty(syncDate) && syncDate != AppResources.NA)
			{
				// The stored value is parsed with the invariant culture and shifted to local time,
				// so the day test below compares local dates.
				var lastSyncDate = Convert.ToDateTime(syncDate, CultureInfo.InvariantCulture).ToLocalTime();

				if (lastSyncDate.Date == DateTime.Now.Date)
				{
					// A sync earlier today shows only the time, e.g. 14:05 becomes 2:05 with the
					// culture's PM designator.
					return lastSyncDate.ToString("h:mm tt");
				}

				return lastSyncDate.Date.ToString("d", DependencyService.Get<ILocalize>().GetCurrentCultureInfo().DateTimeFormat);
			}

			return AppResources.NA;
		}

		private void SubscribeToMessages()
		{
			// Any sync start blanks the status and marks the row busy, so the completion handler
			// below will accept the result.
			MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START, (sender) =>
			{
				IsSyncing = true;
				Status = "";
			});

			MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.ENGINES_SYNC_START, (sender) =>
			{
				IsSyncing = true;
				Status = "";
				LastSyncDate = GetLastSyncDate();
			});

			MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.ENGINES_SYNC_COMPLETE, (sender) =>
			{
				// Completion is ignored unless a start message or a tap set IsSyncing, so an idle
				// or failed row keeps its state.
				if (IsSyncing)
				{
					IsSyncing = false;
					LastSyncDate = GetLastSyncDate();
					Status = GetStatus();
				}
			});

			// The engine sync runs inside the boat-profile sync, so a failure there also marks
			// this row as failed.
			MessagingCenter.Subscribe<ISyncErrorSender>(this, SyncConstants.BOAT_PROFILE_SYNC_ERROR, (sender) =>
			{
				IsSyncing = false;
				Status = AppResources.Error.ToUpper();
				LastSyncDate = GetLastSyncDate();
			});
                        
			MessagingCenter.Subscribe<ISyncErrorSender>(this, SyncConstants.ENGINES_SYNC_ERROR, (sender) =>
			{
				IsSyncing = false;
				Status = AppResources.Error.ToUpper();
				LastSyncDate = GetLastSyncDate();
			});
		}

		/// <summary>
		/// Removes all five subscriptions made in SubscribeToMessages, so the handlers stop
		/// updating this item.
		/// </summary>
		public override void UnsubscribeFromMessages()
		{
			MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START);
			MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.ENGINES_SYNC_START);
			MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.ENGINES_SYNC_COMPLETE);
			MessagingCenter.Unsubscribe<ISyncErrorSender>(this, SyncConstants.BOAT_PROFILE_SYNC_ERROR);
			MessagingCenter.Unsubscribe<ISyncErrorSender>(this, SyncConstants.ENGINES_SYNC_ERROR);
		}

		private async Task SyncEngines()
		{
			IsSyncNeeded = false;
			IsSyncing = true;

			MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new System.Collections.Generic.Dictionary<string, string>
			{
				{ "Action", "Sync Engines" }
			});

			SystemLog.Instance.Info("Sync Engines initiated.");
			ISyncService syncService = DependencyService.Get<ISyncService>();
			// The flag array holds one entry for each function in the second array, and only the
			// engine sync is run. The row's final status comes from the complete or error message.
			await syncService.SyncBoatProfiles(
				true,
				true,
				new bool[] { false },
				new Func<bool, bool, Task>[] { syncService.SyncEngines });
			SystemLog.Instance.Info("Sync Engines completed.");
		}

		private string GetStatus()
		{
			IsSyncNeeded = false;
			// True when any engine record of the current user is not yet marked synced.
			var needsSyncEngines = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<GenericDataAccess.Profile.IEngineInfo>(_cloudService.UserId, true).Any(y => !y.IsSynced);

			// Pending local changes or a missing sync date set IsSyncNeeded and show the
			// upper-cased sync-data label. Otherwise the status is the last-sync label.
			if (needsSyncEngines || LastSyncDate == AppResources.NA)
			{
				IsSyncNeeded = true;

				return AppResources.SyncData.ToUpper();
			}

			return LastSyncDate;
		}
        }
}
