/*
 * Drives the Moments row of the sync screen, showing when moments last synced and whether any need
 * syncing. The constructor reads the stored last-sync date, wires the tap to a user-started sync
 * and subscribes to MessagingCenter sync messages. It then computes the status text. The message
 * handlers update IsSyncing, Status and LastSyncDate as a sync starts, completes or fails.
 * UnsubscribeFromMessages removes exactly the four subscriptions that SubscribeToMessages adds.
 */
using System;
using System.Globalization;
using System.Linq;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Core.AppCenter;
using Xamarin.Forms;
using GenericDataAccess;
using VesselViewMobile.Globalization;

namespace VesselViewMobile.UI.Features.Sync.Models
{
    public class MomentsSyncDataItem : SyncDataItem
    {
        ICloudService _cloudService;

        public MomentsSyncDataItem()
        {
            _cloudService = DependencyService.Get<ICloudService>();
            // LastSyncDate must be set before GetStatus runs at the end of the constructor,
            // because GetStatus compares it with the NA text.
            LastSyncDate = GetLastSyncDate();
            Title = AppResources.Moments;
            IsSyncing = false;
            TapCommand = new Command(async () =>
            {
                await SyncMoments();
            });

            SubscribeToMessages();
            Status = GetStatus();
        }

        private string GetLastSyncDate()
        {
            var lastSyncDate = DependencyService.Get<IRepositoryHelper>().GetProperty(SyncConstants.MOMENTS_LAST_SYNC_DATE);
            if (!string.IsNullOrEmpty(lastSyncDate) && lastSyncDate != AppResources.NA)
            {
                // The stored value is parsed with the invariant culture and shifted to local time;
                // a value parsed with Unspecified kind is treated as UTC by ToLocalTime.
                DateTime dateTimeSync = Convert.ToDateTime(lastSyncDate, CultureInfo.InvariantCulture).ToLocalTime();
                if (dateTimeSync.Date == DateTime.Now.Date)
                {
                    // A sync earlier today shows only the time, e.g. "3:07 PM"; older syncs fall
                    // through to the culture's short date pattern.
                    return dateTimeSync.ToString("h:mm tt");
                }
                return dateTimeSync.Date.ToString("d", DateTimeFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo()));
            }
            return AppResources.NA;
        }

        private void SubscribeToMessages()
        {
            // listen to ALL_SYNC_START message if all sync is initated
            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START, sender => {
                IsSyncing = true;
                // Unlike the moments-specific start message, an all-sync start does not re-read
                // LastSyncDate.
                Status = "";
            });

            // listen to MOMENTS_SYNC_START message if still syncing
            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.MOMENTS_SYNC_START, sender => {
                // display syncing message
                IsSyncing = true;
                Status = "";
                LastSyncDate = GetLastSyncDate();
            });

            // listen to MOMENTS_SYNC_COMPLETE message if sync is complete
            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.MOMENTS_SYNC_COMPLETE, sender =>
            {
                // A complete message with no earlier start or all-sync start is ignored, so the
                // status is not recomputed then.
                if (IsSyncing)
                {
                    IsSyncing = false;
                    LastSyncDate = GetLastSyncDate();
                    Status = GetStatus();
                }
            });

            // listen to MOMENTS_SYNC_ERROR if an error has occured
            MessagingCenter.Subscribe<ISyncErrorSender>(this, SyncConstants.MOMENTS_SYNC_ERROR, sender =>
            {
                IsSyncing = false;
                // An error leaves Status as the upper-cased error text until a later message or a
                // new item replaces it.
                Status = AppResources.Error.ToUpper();
                LastSyncDate = GetLastSyncDate();
            });
        }

        public override void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START);
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.MOMENTS_SYNC_START);
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.MOMENTS_SYNC_COMPLETE);
            MessagingCenter.Unsubscribe<ISyncErrorSender>(this, SyncConstants.MOMENTS_SYNC_ERROR);
        }

        async System.Threading.Tasks.Task SyncMoments()
        {
            // The sync-needed flag is cleared as soon as the user taps, before the sync itself
            // finishes.
            IsSyncNeeded = false;
            MetricsManager.TrackEvent(eEventCategory.UserEvent, "User Action", new System.Collections.Generic.Dictionary<string, string>
            {
                { "Action", "Sync Moments" }
            });
            Core.DeviceInfo.SystemLog.Instance.Info("Sync Moments initiated.");
            var sync = DependencyService.Get<ISyncService>();
            // The moments sync is passed as the only delegate, paired with one false flag, so the
            // profile sync call runs it as its single step.
            await sync.SyncBoatProfiles(true, true, new[] { false }, new Func<bool, bool, System.Threading.Tasks.Task>[] { sync.SyncMoments });
            Core.DeviceInfo.SystemLog.Instance.Info("Sync Moments completed.");
        }

        string GetStatus()
        {
            IsSyncNeeded = false;
            var repository = DependencyService.Get<IRepositoryHelper>();
            // get all moments that requires sync
            var moments = repository.GetAllFromRepository<GenericDataAccess.Moments.IMoment>(_cloudService.UserId, true);
            moments.AddRange(repository.GetAllFromRepository<GenericDataAccess.Moments.IPhotoMoment>(_cloudService.UserId, true));
            moments.AddRange(repository.GetAllFromRepository<GenericDataAccess.Moments.IFishMoment>(_cloudService.UserId, true));
            moments.AddRange(repository.GetAllFromRepository<GenericDataAccess.Moments.IHazardMoment>(_cloudService.UserId, true));
            moments.AddRange(repository.GetAllFromRepository<GenericDataAccess.Moments.ISpeedMoment>(_cloudService.UserId, true));
            moments.AddRange(repository.GetAllFromRepository<GenericDataAccess.Moments.IFuelMoment>(_cloudService.UserId, true));
            // A sync is needed when any moment of any kind is unsynced or no sync date is stored;
            // otherwise the status is the last-sync text.
            if (moments.Any(y => y.IsSynced == false) || LastSyncDate == AppResources.NA)
            {
                IsSyncNeeded = true;
                return AppResources.SyncData.ToUpper();
            }
            return LastSyncDate;
        }
    }
}
