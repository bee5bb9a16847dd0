/*
 * Runs the settings row of the sync screen. It uses the same pattern of messages and tap-to-sync
 * as the other rows: the constructor loads the formatted last-sync date, subscribes to the
 * configuration sync messages and computes the status. The status does not inspect any local
 * records. It asks for a sync only when no configuration sync date has been stored yet.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Globalization;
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
    public class ConfigurationSyncDataItem : SyncDataItem
    {
        #region Fields


        #endregion

        #region Properties

        #endregion

        #region Constructors

        public ConfigurationSyncDataItem() : base()
        {
            // Must come before GetStatus, which bases its result only on this value.
            LastSyncDate = GetLastSyncDate();

            Title = AppResources.Settings;

            IsSyncing = false;

            TapCommand = new Command(async () => await SyncConfiguration());

            SubscribeToMessages();

            Status = GetStatus();
        }

        /// <summary>
        /// Reads the configuration last-sync property. It returns the local time for today, the
        /// device culture's short date for earlier days, and the NA text when the property is
        /// missing, empty or already NA.
        /// </summary>
        string GetLastSyncDate()
        {
            var repo = DependencyService.Get<IRepositoryHelper>();

            var lastSyncDateString = repo.GetProperty(SyncConstants.CONFIGURATION_LAST_SYNC_DATE);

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
            // A full sync blanks the status and sets IsSyncing, which lets the later configuration
            // completion pass its guard.
            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START,
                (sender) =>
                {
                    IsSyncing = true;
                    Status = "";
                });

            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.CONFIGURATION_SYNC_START,
                (sender) =>
                {
                    IsSyncing = true;
                    Status = "";
                    LastSyncDate = GetLastSyncDate();
                });

            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.CONFIGURATION_SYNC_COMPLETE,
                (sender) =>
                {
                    // A completion message with no start message or tap before it is ignored,
                    // because IsSyncing is still false.
                    if (IsSyncing)
                    {
                        IsSyncing = false;

                        LastSyncDate = GetLastSyncDate();

                        Status = GetStatus();
                    }
                });

            MessagingCenter.Subscribe<ISyncErrorSender>(this, SyncConstants.CONFIGURATION_SYNC_ERROR,
                (sender) =>
                {
                    // Status shows the upper-cased error text until the next completion runs
                    // GetStatus; IsSyncNeeded is left unchanged.
                    IsSyncing = false;

                    Status = AppResources.Error.ToUpper();

                    LastSyncDate = GetLastSyncDate();
                });
        }

        /// <summary>
        /// Removes the four subscriptions made in SubscribeToMessages.
        /// </summary>
        public override void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START);
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.CONFIGURATION_SYNC_START);
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.CONFIGURATION_SYNC_COMPLETE);
            MessagingCenter.Unsubscribe<ISyncErrorSender>(this, SyncConstants.CONFIGURATION_SYNC_ERROR);
        }

        #endregion

        #region Methods

        async Task SyncConfiguration()
        {
            IsSyncNeeded = false;
            // The metric is labelled as a settings sync even though the service call below is
            // SyncConfigurations.
            MetricsManager.TrackEvent(eEventCategory.Sync, "User Action", new Dictionary<string, string> { { "Action", "Sync Settings" } });

            SystemLog.Instance.Info("Sync Configurations initiated.");

            var syncService = DependencyService.Get<ISyncService>();

            await syncService.SyncConfigurations(true);

            SystemLog.Instance.Info("Sync Configurations completed.");
        }

        /// <summary>
        /// Once any date is stored, this always returns that date and leaves IsSyncNeeded false,
        /// because no local record is checked. Only the NA text sets IsSyncNeeded and gives the
        /// SyncData text.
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
