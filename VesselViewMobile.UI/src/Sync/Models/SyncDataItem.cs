#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.ViewModels;
using GenericDataAccess;
using Xamarin.Forms;

#endregion

namespace VesselViewMobile.UI.Features.Sync.Models
{
    /// <summary>
    /// Base of the sync rows: the title, the status text (last sync date, "sync needed" or error)
    /// and the syncing state the row shows, and the command a tap on the row runs. A row built
    /// with its name, sync date key, sync messages and sync call keeps them itself.
    /// </summary>
    public abstract class SyncDataItem : BaseViewModel, ISyncDataItem
    {
        #region Fields

        string _title;
        string _lastSyncDate;
        string _status;
        bool _isSyncing;
        bool _isSyncNeeded;
        ICommand _tapCommand;
        readonly string _name, _lastSyncDateKey, _startMessage, _completeMessage, _errorMessage;
        readonly Func<ISyncService, Task> _sync;
        readonly Func<IRepositoryHelper, string, bool> _anyUnsynced;

        #endregion

        #region Constructors

        protected SyncDataItem()
        {
        }

        /// <summary>
        /// anyUnsynced tells, from the store and the signed-in user's id, whether a stored record
        /// waits for a sync; without it only a missing sync date does.
        /// </summary>
        protected SyncDataItem(string title, string name, string lastSyncDateKey, string startMessage, string completeMessage, string errorMessage,
            Func<ISyncService, Task> sync, Func<IRepositoryHelper, string, bool> anyUnsynced = null)
        {
            (_name, _lastSyncDateKey, _startMessage, _completeMessage, _errorMessage, _sync, _anyUnsynced) =
                (name, lastSyncDateKey, startMessage, completeMessage, errorMessage, sync, anyUnsynced);

            LastSyncDate = GetLastSyncDate();

            Title = title;

            IsSyncing = false;

            TapCommand = new Command(async () => await Sync());

            SubscribeToMessages();

            Status = GetStatus();
        }

        #endregion

        #region Properties

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string LastSyncDate
        {
            get => _lastSyncDate;
            set
            {
                _lastSyncDate = value;
                OnPropertyChanged("LastSyncDate");
            }
        }

        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// While a sync runs the row shows its activity indicator instead of the status text.
        /// </summary>
        public bool IsSyncing
        {
            get => _isSyncing;
            set
            {
                _isSyncing = value;
                OnPropertyChanged("IsSyncing");
                OnPropertyChanged("ShowLastSyncDate");
            }
        }

        public bool ShowLastSyncDate => !IsSyncing;

        public bool IsSyncNeeded
        {
            get => _isSyncNeeded;
            set
            {
                _isSyncNeeded = value;
                OnPropertyChanged("IsSyncNeeded");
            }
        }

        public ICommand TapCommand
        {
            get => _tapCommand;
            set
            {
                _tapCommand = value;
                OnPropertyChanged("TapCommand");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the stored sync time as local time today, as a short date for earlier days, or
        /// NA when nothing usable is stored.
        /// </summary>
        string GetLastSyncDate()
        {
            var lastSyncDateString = DependencyService.Get<IRepositoryHelper>().GetProperty(_lastSyncDateKey);

            if (!string.IsNullOrEmpty(lastSyncDateString) && lastSyncDateString != AppResources.NA)
            {
                var syncDate = Convert.ToDateTime(lastSyncDateString, CultureInfo.InvariantCulture).ToLocalTime();

                // if same day, show time otherwise show date.
                if (syncDate.Date == DateTime.Now.Date)
                    return syncDate.ToString("h:mm tt");

                var systemCurrentCulture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                return syncDate.Date.ToString("d", DateTimeFormatInfo.GetInstance(systemCurrentCulture));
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

            MessagingCenter.Subscribe<ISyncService>(this, _startMessage,
                (sender) =>
                {
                    IsSyncing = true;
                    Status = "";
                    LastSyncDate = GetLastSyncDate();
                });

            MessagingCenter.Subscribe<ISyncService>(this, _completeMessage,
                (sender) =>
                {
                    if (IsSyncing)
                    {
                        IsSyncing = false;
                        LastSyncDate = GetLastSyncDate();
                        Status = GetStatus();
                    }
                });

            MessagingCenter.Subscribe<ISyncErrorSender>(this, _errorMessage,
                (sender) =>
                {
                    IsSyncing = false;
                    Status = AppResources.Error.ToUpper();
                    LastSyncDate = GetLastSyncDate();
                });
        }

        public virtual void UnsubscribeFromMessages()
        {
            if (_name == null)
                return;
            MessagingCenter.Unsubscribe<ISyncService>(this, SyncConstants.ALL_SYNC_START);
            MessagingCenter.Unsubscribe<ISyncService>(this, _startMessage);
            MessagingCenter.Unsubscribe<ISyncService>(this, _completeMessage);
            MessagingCenter.Unsubscribe<ISyncErrorSender>(this, _errorMessage);
        }

        async Task Sync()
        {
            IsSyncNeeded = false;

            MetricsManager.TrackEvent(eEventCategory.Sync, "User Action", new Dictionary<string, string> { { "Action", $"Sync {_name}" } });

            SystemLog.Instance.Info($"Sync {_name} initiated.");

            await _sync(DependencyService.Get<ISyncService>());

            SystemLog.Instance.Info($"Sync {_name} completed.");
        }

        /// <summary>
        /// Sets IsSyncNeeded as a side effect: a sync is needed while any stored record is
        /// unsynced or no sync date is stored.
        /// </summary>
        string GetStatus()
        {
            IsSyncNeeded = false;

            // check to see if any are not synced.
            if ((_anyUnsynced != null && _anyUnsynced(DependencyService.Get<IRepositoryHelper>(), DependencyService.Get<ICloudService>().UserId))
                || LastSyncDate == AppResources.NA)
            {
                IsSyncNeeded = true;

                return AppResources.SyncData.ToUpper();
            }

            return LastSyncDate;
        }

        #endregion
    }
}
