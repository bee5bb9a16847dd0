#region

using System.Windows.Input;
using VesselViewMobile.UI.ViewModels;

#endregion

namespace VesselViewMobile.UI.Features.Sync.Models
{
    /// <summary>
    /// Base of the sync rows: the title, the status text (last sync date, "sync needed" or error)
    /// and the syncing state the row shows, and the command a tap on the row runs.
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

        public virtual void UnsubscribeFromMessages()
        {
        }

        #endregion
    }
}
