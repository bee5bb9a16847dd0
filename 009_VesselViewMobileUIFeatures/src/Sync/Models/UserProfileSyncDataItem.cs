#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using GenericDataAccess;
using Xamarin.Forms;

#endregion

namespace VesselViewMobile.UI.Features.Sync.Models
{
    /// <summary>
    /// Sync row for the user's cloud profile; "sync needed" depends only on whether a sync date
    /// is stored.
    /// </summary>
    public class UserProfileSyncDataItem : SyncDataItem
    {
        #region Constructors

        public UserProfileSyncDataItem() : base()
        {
            LastSyncDate = GetLastSyncDate();

            Title = AppResources.UserProfile;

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

            var lastSyncDateString = repo.GetProperty(SyncConstants.USER_PROFILE_LAST_SYNC_DATE);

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

            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.USER_PROFILE_SYNC_START,
                (sender) =>
                {
                    IsSyncing = true;
                    Status = "";
                    LastSyncDate = GetLastSyncDate();
                });

            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.USER_PROFILE_SYNC_COMPLETE,
                (sender) =>
                {
                    if (IsSyncing)
                    {
                        IsSyncing = false;

                        LastSyncDate = GetLastSyncDate();

                        Status = GetStatus();
                    }
                });

            MessagingCenter.Subscribe<ISyncErrorSender>(this, SyncConstants.USER_PROFILE_SYNC_ERROR,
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
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.USER_PROFILE_SYNC_START);
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.USER_PROFILE_SYNC_COMPLETE);
            MessagingCenter.Unsubscribe<ISyncErrorSender>(this, SyncConstants.USER_PROFILE_SYNC_ERROR);
        }

        #endregion

        #region Methods

        async Task Sync()
        {
            IsSyncNeeded = false;

            MetricsManager.TrackEvent(eEventCategory.Sync, "User Action", new Dictionary<string, string> { { "Action", "Sync User Profile" } });

            SystemLog.Instance.Info("Sync User Profile initiated.");

            var syncService = DependencyService.Get<ISyncService>();

            await syncService.SyncUserProfile(true);

            SystemLog.Instance.Info("Sync User Profile completed.");
        }

        /// <summary>
        /// With no local records to inspect, the only trigger for "sync needed" is a missing sync
        /// date.
        /// </summary>
        string GetStatus()
        {
            IsSyncNeeded = false;

            if (LastSyncDate == AppResources.NA)
            {
                IsSyncNeeded = true;

                return AppResources.SyncData.ToUpper();
            }

            return LastSyncDate;
        }

        #endregion
    }
}
