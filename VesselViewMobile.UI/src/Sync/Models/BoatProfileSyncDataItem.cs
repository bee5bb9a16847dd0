/*
 * Runs the saved-boat-profiles row of the sync screen. It reads the stored last-sync timestamp,
 * formats it for display and works out a status text that either shows that date or asks the user
 * to sync. The constructor reads the date first, then subscribes to sync-service messages, then
 * computes the status, because GetStatus compares LastSyncDate with the NA text. The message
 * handlers switch IsSyncing on and off and refresh the date and status as the sync service reports
 * start, completion, silent completion or error. Tapping the row asks the sync service to sync
 * boat profiles.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading.Tasks;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using GenericDataAccess;
using GenericDataAccess.Profile;
using Xamarin.Forms;

#endregion

namespace VesselViewMobile.UI.Features.Sync.Models
{
    public class BoatProfileSyncDataItem : SyncDataItem
    {
        #region Fields

        /// <summary>
        /// Supplies the UserId that limits the repository query in GetStatus to the signed-in
        /// user's boat profiles.
        /// </summary>
        ICloudService _cloudService;

        #endregion

        #region Constructors

        public BoatProfileSyncDataItem() : base()
        {
            _cloudService = DependencyService.Get<ICloudService>();

            // Must run before GetStatus below, which checks LastSyncDate for the NA text.
            LastSyncDate = GetLastSyncDate();

            Title = AppResources.SavedProfiles;

            IsSyncing = false;

            // The command only starts the sync; IsSyncing, the date and the status change later,
            // when the sync service sends its messages.
            TapCommand = new Command(async () => await SyncBoatProfiles());

            SubscribeToMessages();

            Status = GetStatus();
        }

        /// <summary>
        /// Returns the local time alone when the stored timestamp falls on today's local date, and
        /// a short date otherwise. A missing, empty or already-NA property gives the NA text. The
        /// stored string is parsed with the invariant culture, so it must be in a format that
        /// culture accepts.
        /// </summary>
        string GetLastSyncDate()
        {
            var repo = DependencyService.Get<IRepositoryHelper>();

            var lastSyncDateString = repo.GetProperty(SyncConstants.BOAT_PROFILE_LAST_SYNC_DATE);

            if (!string.IsNullOrEmpty(lastSyncDateString) && lastSyncDateString != AppResources.NA)
            {
                var syncDate = Convert.ToDateTime(lastSyncDateString, CultureInfo.InvariantCulture).ToLocalTime();

                // if same day, show time otherwise show date.
                if (syncDate.Date == DateTime.Now.Date)
                {
                    // The 12-hour pattern is fixed whatever the culture is, so a sync this
                    // afternoon shows as, for example, 3:05 PM.
                    return syncDate.ToString("h:mm tt");
                }
                else
                {
                    var localize = DependencyService.Get<ILocalize>();
                  
                    var systemCurrentCulture = localize.GetCurrentCultureInfo();
                    var cultureDependentDateTimeFormatInfo = DateTimeFormatInfo.GetInstance(systemCurrentCulture);

                    // The "d" pattern is the short date of the culture that ILocalize reports, so
                    // the order of day, month and year follows the device setting.
                    return syncDate.Date.ToString("d", cultureDependentDateTimeFormatInfo);
                }
            }

            return AppResources.NA;
        }

        void SubscribeToMessages()
        {
            // A full sync blanks the status but leaves the old date in place until this category's
            // own messages arrive.
            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START,
                (sender) =>
                {
                    IsSyncing = true;
                    Status = "";
                });

            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.BOAT_PROFILE_SYNC_START,
                (sender) =>
                {
                    IsSyncing = true;
                    Status = "";
                    LastSyncDate = GetLastSyncDate();
                });

            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.BOAT_PROFILE_SYNC_COMPLETE,
                (sender) =>
                {
                    // The guard drops a completion message unless a start message, or a tap, set
                    // IsSyncing first. A completion with no start is left to the silent message
                    // below.
                    if (IsSyncing)
                    {
                        IsSyncing = false;

                        LastSyncDate = GetLastSyncDate();

                        Status = GetStatus();
                    }
                });

            //If we pop from loading screen we don't lock the remaining RUSH sync and the silent one runs.
            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.BOAT_PROFILE_SYNC_COMPLETE_SILENT,
                (sender) =>
                {
                    // Refreshes the date and status whatever IsSyncing is, and does not change
                    // IsSyncing itself.
                    LastSyncDate = GetLastSyncDate();

                    Status = GetStatus();
                });

            // GetStatus is not called on error, so IsSyncNeeded keeps whatever value it had
            // before.
            MessagingCenter.Subscribe<ISyncErrorSender>(this, SyncConstants.BOAT_PROFILE_SYNC_ERROR,
                (sender) =>
                {
                    IsSyncing = false;

                    Status = AppResources.Error.ToUpper();

                    LastSyncDate = GetLastSyncDate();
                });
        }

        /// <summary>
        /// Removes the five subscriptions made in SubscribeToMessages. SyncDetailViewModel calls
        /// this for each row in UnsubscribeAllMessages.
        /// </summary>
        public override void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START);
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.BOAT_PROFILE_SYNC_START);
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.BOAT_PROFILE_SYNC_COMPLETE);
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.BOAT_PROFILE_SYNC_COMPLETE_SILENT);
            MessagingCenter.Unsubscribe<ISyncErrorSender>(this, SyncConstants.BOAT_PROFILE_SYNC_ERROR);
        }

        #endregion

        #region Methods

        async Task SyncBoatProfiles()
        {
            // Cleared before the call so the row stops asking for a sync while one runs; GetStatus
            // sets it again after completion if needed.
            IsSyncNeeded = false;

            MetricsManager.TrackEvent(eEventCategory.Sync, "User Action", new Dictionary<string, string> { { "Action", "Sync Boat Profiles" } });

            SystemLog.Instance.Info("Sync Boat Profiles initiated.");

            var syncSerivce = DependencyService.Get<ISyncService>();

            await syncSerivce.SyncBoatProfiles(true);

            SystemLog.Instance.Info("Sync Boat Profiles complete.");
        }

        /// <summary>
        /// Resets IsSyncNeeded, then sets it again and returns the upper-cased SyncData text when
        /// any of the user's profiles has IsSynced false or no sync date is stored. For example,
        /// three profiles with one unsynced still give the SyncData text even if a date exists.
        /// Otherwise it returns the formatted LastSyncDate.
        /// </summary>
        string GetStatus()
        {
            IsSyncNeeded = false;

            var repo = DependencyService.Get<IRepositoryHelper>();

            var boats = repo.GetAllFromRepository<IBoatProfile>(_cloudService.UserId);

            // check to see if any are not synced.
            if ((boats.Any(y => y.IsSynced == false) || LastSyncDate == AppResources.NA))
            {
                IsSyncNeeded = true;

                return AppResources.SyncData.ToUpper();
            }

            return LastSyncDate;
        }

        #endregion
    }
}
