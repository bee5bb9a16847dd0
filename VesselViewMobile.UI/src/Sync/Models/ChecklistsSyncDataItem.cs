/*
 * Runs the checklists row of the sync screen, using the same pattern as the other rows: it reads
 * and formats the stored last-sync date, subscribes to sync messages and starts a checklist sync
 * on tap. Its status checks four sets of records for anything still marked unsynced: day
 * checklists, their items, master checklists and their items. When records are still unsynced
 * after a completed sync, the completion handler starts one more sync by itself. _secondAttempt
 * limits this to one automatic retry for each completion.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using GenericDataAccess;
using GenericDataAccess.Checklist;
using Xamarin.Forms;

#endregion

namespace VesselViewMobile.UI.Features.Sync.Models
{
    public class ChecklistsSyncDataItem : SyncDataItem
    {
        #region Fields

        ICloudService _cloudService;

        /// <summary>
        /// Written only by GetStatus. It is true when any day or master checklist, or any of their
        /// items, has IsSynced false.
        /// </summary>
        bool _cloudSyncNeeded;
        /// <summary>
        /// True while the single automatic retry is in progress. It is set back to false by the
        /// next processed completion that does not retry.
        /// </summary>
        bool _secondAttempt;
        #endregion

        #region Properties


        #endregion

        #region Constructors

        public ChecklistsSyncDataItem() : base()
        {
            _cloudService = DependencyService.Get<ICloudService>();

            // Must come before GetStatus at the end of the constructor, which compares
            // LastSyncDate with the NA text.
            LastSyncDate = GetLastSyncDate();

            Title = AppResources.Checklist;

            IsSyncing = false;

            TapCommand = new Command(async () => await SyncChecklists());

            SubscribeToMessages();

            Status = GetStatus();
        }

        /// <summary>
        /// Same formatting as the other rows: time alone for today, the culture's short date for
        /// earlier days, and the NA text when nothing usable is stored.
        /// </summary>
        string GetLastSyncDate()
        {
            var repo = DependencyService.Get<IRepositoryHelper>();
         

            var lastSyncDateString = repo.GetProperty(SyncConstants.CHECKLISTS_LAST_SYNC_DATE);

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

            
            //If we locke the RUSH we enter here.
            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START,
                (sender) =>
                {
                    IsSyncing = true;
                    Status = "";
                });

            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.CHECKLISTS_SYNC_START,
                (sender) =>
                {
                    IsSyncing = true;
                    Status = "";
                    LastSyncDate = GetLastSyncDate();
                });

            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.CHECKLISTS_SYNC_COMPLETE,
                async (sender) =>
                {
                    // The guard means a completion counts only after a start message or a tap has
                    // set IsSyncing. This includes the completion of the retry started below.
                    if (IsSyncing)
                    {
                        IsSyncing = false;

                        LastSyncDate = GetLastSyncDate();
                        
                        // Must run before the retry check, because GetStatus is what refreshes
                        // _cloudSyncNeeded from the repository.
                        Status = GetStatus(); // This check if needSync and change state.

                        // Trace: after the first completion, records are still unsynced, so
                        // _secondAttempt becomes true and a sync starts. After that sync
                        // completes, the flag is true, so the else branch clears it and no third
                        // sync starts even if records are still unsynced.
                        if (_cloudSyncNeeded && !_secondAttempt)
                        {
                            _secondAttempt = true;
                             await SyncChecklists();                          
                        }
                        else
                            _secondAttempt = false;
                    }
                });


            // The error handler leaves _secondAttempt and _cloudSyncNeeded as they were.
            MessagingCenter.Subscribe<ISyncErrorSender>(this, SyncConstants.CHECKLISTS_SYNC_ERROR,
                (sender) =>
                {
                    IsSyncing = false;

                    Status = AppResources.Error.ToUpper();

                    LastSyncDate = GetLastSyncDate();


                });
        }

        /// <summary>
        /// Removes the four subscriptions made in SubscribeToMessages; this row has no
        /// silent-completion subscription.
        /// </summary>
        public override void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START);
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.CHECKLISTS_SYNC_START);
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.CHECKLISTS_SYNC_COMPLETE);
            MessagingCenter.Unsubscribe<ISyncErrorSender>(this, SyncConstants.CHECKLISTS_SYNC_ERROR);
        }

        #endregion

        #region Methods

        async Task SyncChecklists()
        {
            // Cleared while the sync runs; the next GetStatus decides whether it is set again.
            IsSyncNeeded = false;
            // Track sync
            MetricsManager.TrackEvent(eEventCategory.Sync, "User Action", new Dictionary<string, string> { { "Action", "Sync Checklists" } });

            SystemLog.Instance.Info("Sync Checklists initiated.");

            var syncService = DependencyService.Get<ISyncService>();

            await syncService.SyncChecklists(true);

            SystemLog.Instance.Info("Sync Checklists complete.");
        }

        /// <summary>
        /// Resets IsSyncNeeded, then scans the day checklists and master checklists for this user.
        /// Both loops stop at the first parent whose items include an unsynced one.
        /// </summary>
        string GetStatus()
        {
            IsSyncNeeded = false;

            var repo = DependencyService.Get<IRepositoryHelper>();

            // check to see if any user checklists are not synced
            var checklists = repo.GetAllFromRepository<IDayChecklist>(_cloudService.UserId);

            // A null result from the repository counts as nothing pending rather than throwing.
            var daysChecklistsNoSync = checklists?.Any(y => y.IsSynced == false) ?? false;

            var daysItemsNeedSync = false;

            if (checklists != null)
            {
                // if checklists is synced, check to see if any items are not synced
                foreach (var dayChecklist in checklists)
                {
                    // Overwritten on each pass, so the loop must break at the first true value or
                    // a later synced checklist would reset it. A null item list counts as false.
                    daysItemsNeedSync = dayChecklist.GetItems()?.Any(y => y.IsSynced == false) ?? false;

                    if (daysItemsNeedSync)
                        break;
                }
            }
            var masterChecklists = repo.GetAllFromRepository<IMasterChecklist>(_cloudService.UserId);

            var masterChecklistNoSync = masterChecklists?.Any(y => y.IsSynced == false) ?? false;

            var masterChecklistsItemsNeedSync = false;

            if (masterChecklists != null)
            {
                // if checklists is synced, check to see if any items are not synced
                foreach (var masterChecklist in masterChecklists)
                {
                    // Same early break as the day-checklist loop; a null MasterListItems counts as
                    // nothing pending.
                    masterChecklistsItemsNeedSync = masterChecklist.MasterListItems?.Any(y => y.IsSynced == false) ?? false;
                    if (masterChecklistsItemsNeedSync)
                        break;
                }
            }

            //Stating that the cloud still has missing data
            _cloudSyncNeeded = daysChecklistsNoSync || daysItemsNeedSync || masterChecklistNoSync || masterChecklistsItemsNeedSync;

            // Even when every record is synced, a missing stored date (NA) still marks a sync as
            // needed and shows the SyncData text.
            if (_cloudSyncNeeded || LastSyncDate == AppResources.NA)
            {
                IsSyncNeeded = true;

                return AppResources.SyncData.ToUpper();
            }

            return LastSyncDate;
        }

        #endregion
    }
}
