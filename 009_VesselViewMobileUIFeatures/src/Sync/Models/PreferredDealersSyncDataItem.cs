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
using GenericDataAccess.Dealer;
using Xamarin.Forms;

#endregion

namespace VesselViewMobile.UI.Features.Sync.Models
{
    /// <summary>
    /// Sync row for preferred dealers; its status shows "sync needed" while any stored dealer is
    /// unsynced or no sync date is stored.
    /// </summary>
    public class PreferredDealersSyncDataItem : SyncDataItem
    {
        #region Fields

        ICloudService _cloudService;

        #endregion

        #region Constructors

        public PreferredDealersSyncDataItem() : base()
        {
            _cloudService = DependencyService.Get<ICloudService>();

            LastSyncDate = GetLastSyncDate();

            Title = AppResources.PreferredDealer;

            IsSyncing = false;

            TapCommand = new Command(async () => await Sync());

            SubscribeToMessages();

            Status = GetStatus();
        }

        /// <summary>
        /// Returns the stored sync time as local time today, as a short date for earlier days, or
        /// NA when nothing usable is stored.
        /// </summary>
        string GetLastSyncDate()
        {
            var repo = DependencyService.Get<IRepositoryHelper>();

            var lastSyncDateString = repo.GetProperty(SyncConstants.PREFERRED_DEALERS_LAST_SYNC_DATE);

            if (!string.IsNullOrEmpty(lastSyncDateString) && lastSyncDateString != AppResources.NA)
            {
                var syncDate = Convert.ToDateTime(lastSyncDateString, CultureInfo.InvariantCulture).ToLocalTime();

                // if same day, show time otherwise show date.
                if (syncDate.Date == DateTime.Now.Date)
                {
                    return syncDate.ToString("h:mm tt");
                }
                else
                {
                    var localize = DependencyService.Get<ILocalize>();
                    var systemCurrentCulture = localize.GetCurrentCultureInfo();
                    var cultureDependentDateTimeFormatInfo = DateTimeFormatInfo.GetInstance(systemCurrentCulture);

                    return syncDate.Date.ToString("d", cultureDependentDateTimeFormatInfo);
                }
            }

            return AppResources.NA;
        }

        void SubscribeToMessages()
        {
            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START,
                (sender) =>
                {
                    IsSyncing = true;
                    Status = "";
                });

            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.PREFERRED_DEALERS_SYNC_START,
                (sender) =>
                {
                    IsSyncing = true;
                    Status = "";
                    LastSyncDate = GetLastSyncDate();
                });

            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.PREFERRED_DEALERS_SYNC_COMPLETE,
                (sender) =>
                {
                    if (IsSyncing)
                    {
                        IsSyncing = false;

                        LastSyncDate = GetLastSyncDate();

                        Status = GetStatus();
                    }
                });

            MessagingCenter.Subscribe<ISyncErrorSender>(this, SyncConstants.PREFERRED_DEALERS_SYNC_ERROR,
                (sender) =>
                {
                    IsSyncing = false;

                    Status = AppResources.Error.ToUpper();

                    LastSyncDate = GetLastSyncDate();
                });
        }

        public override void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START);
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.PREFERRED_DEALERS_SYNC_START);
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.PREFERRED_DEALERS_SYNC_COMPLETE);
            MessagingCenter.Unsubscribe<ISyncErrorSender>(this, SyncConstants.PREFERRED_DEALERS_SYNC_ERROR);
        }

        #endregion

        #region Methods

        async Task Sync()
        {
            IsSyncNeeded = false;

            MetricsManager.TrackEvent(eEventCategory.Sync, "User Action", new Dictionary<string, string> { { "Action", "Sync Preferred Dealers" } });

            SystemLog.Instance.Info("Sync Preferred Dealers initiated.");

            var syncService = DependencyService.Get<ISyncService>();

            await syncService.SyncPreferredDealers(true);

            SystemLog.Instance.Info("Sync Preferred Dealers completed.");
        }

        /// <summary>
        /// Sets IsSyncNeeded as a side effect: a sync is needed while any stored record is
        /// unsynced or no sync date is stored.
        /// </summary>
        string GetStatus()
        {
            IsSyncNeeded = false;

            var repo = DependencyService.Get<IRepositoryHelper>();

            var records = repo.GetAllFromRepository<IPreferredDealer>(_cloudService.UserId);

            // check to see if any are not synced.
            if ((records.Any(y => y.IsSynced == false) || LastSyncDate == AppResources.NA))
            {
                IsSyncNeeded = true;

                return AppResources.SyncData.ToUpper();
            }

            return LastSyncDate;
        }

        #endregion
    }
}
