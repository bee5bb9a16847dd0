/*
 * Backs the sync screen. It builds the fixed list of ten rows, one per data category, and each row
 * subscribes to its own sync messages when it is created. It also provides a command that starts a
 * full user-data sync. IsAllSyncing follows the all-sync start, complete and error messages, and
 * the rows follow their own category messages. UnsubscribeAllMessages removes the view model's
 * subscriptions and each row's, so the handlers stop running.
 */
#region

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.UI.Features.Sync.Models;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

#endregion

namespace VesselViewMobile.UI.Features.Sync
{
    public class SyncDetailViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Assigned in the constructor after the command is created; only SyncAllData uses it.
        /// </summary>
        ISyncService _syncService;

        ObservableCollection<ISyncDataItem> _syncDataItems;

        ICommand _syncAllDataCommand;
        /// <summary>
        /// Changed only by the three all-sync message handlers, never by SyncAllData directly.
        /// </summary>
        bool _isAllSyncing;
        string _status;
        #endregion

        #region Properties

        public bool IsAllSyncing
        {
            get => _isAllSyncing;
            set
            {
                _isAllSyncing = value;
                OnPropertyChanged("IsAllSyncing");
            }
        }

        public ObservableCollection<ISyncDataItem> SyncDataItems
        {
            get => _syncDataItems;
            set
            {
                _syncDataItems = value;
                OnPropertyChanged("SyncDataItems");
            }
        }

        #endregion
        public ICommand SyncAllDataCommand
        {
            get => _syncAllDataCommand;
            set
            {
                _syncAllDataCommand = value;
                OnPropertyChanged("SyncAllDataCommand");
            }
        }







        #region Constructors

        public SyncDetailViewModel()
        {
            SubscribeToMessages();

            // The lambda reads _syncService when the command runs, not when it is created, so
            // assigning the field on the next line is early enough.
            SyncAllDataCommand = new Command(async () => await SyncAllData());

            _syncService = DependencyService.Get<ISyncService>();

            // Building the items runs each row's constructor, which subscribes to messages and
            // reads the repository.
            SyncDataItems = new ObservableCollection<ISyncDataItem>(GetSyncDataItems());
        }

        #endregion

        #region Methods

        void SubscribeToMessages()
        {
            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START,
                (sender) =>
                {
                    IsAllSyncing = true;
                });

            MessagingCenter.Subscribe<ISyncService>(this, SyncConstants.ALL_SYNC_COMPLETE,
                (sender) =>
           
                {
                    IsAllSyncing = false;
                });

            // An error ends the all-sync state in the same way as a completion.
            MessagingCenter.Subscribe<ISyncErrorSender>(this, SyncConstants.ALL_SYNC_ERROR,
                (sender) =>
                {
                    IsAllSyncing = false;
                });
        }

        internal void UnsubscribeAllMessages()
        {
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START);
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.ALL_SYNC_COMPLETE);
            MessagingCenter.Unsubscribe<ISyncErrorSender>(this, SyncConstants.ALL_SYNC_ERROR);

            // Iterates whatever collection SyncDataItems holds now. Rows in a collection that was
            // replaced through the setter are not reached here.
            foreach (var dataItem in SyncDataItems)
            {
                dataItem.UnsubscribeFromMessages();
            }
        }

        /// <summary>
        /// The list order here becomes the order of SyncDataItems.
        /// </summary>
        IEnumerable<ISyncDataItem> GetSyncDataItems()
        {
            var items = new List<ISyncDataItem>();

            items.Add(new UserProfileSyncDataItem());
            items.Add(new BoatProfileSyncDataItem());
            items.Add(new ChecklistsSyncDataItem());
            items.Add(new ConfigurationSyncDataItem());
            items.Add(new MomentsSyncDataItem());
            items.Add(new PerformanceRunsSyncDataItem());
            items.Add(new PreferredDealersSyncDataItem());
            items.Add(new MaintenanceLogsSyncDataItem());
            items.Add(new EnginesSyncDataItem());
            items.Add(new FaultsSyncDataItem());


            return items;
        }

        /// <summary>
        /// Only asks the sync service for a full user-data sync. IsAllSyncing and every row's
        /// IsSyncing and status change through the messages the service sends, for example
        /// ALL_SYNC_START.
        /// </summary>
        public async Task SyncAllData()
        {
            MetricsManager.TrackEvent(eEventCategory.Sync, "User Action",
                new Dictionary<string, string> { { "Action", "Sync All" } });

            await _syncService.SyncUserData(true);


        }
        #endregion
    }
}
