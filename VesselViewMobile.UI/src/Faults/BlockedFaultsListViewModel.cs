/*
 * Drives the blocked-faults screen: it reads the current boat profile's blocked faults, wraps each
 * undeleted one in a DisplayFault, and groups them by engine name for a grouped list.
 * PopulateProfiles is the entry point that picks a profile (the connected one, the only saved one,
 * or one chosen in SelectProfileView through ProfileTapCommand) and pushes BlockedFaultsListPage
 * bound to this same instance. Page_Appearing, the refresh command and the clear command each
 * rebuild BlockedFaults, FaultsGrouped and HasBlockedFaults from _profileService.Current, so every
 * path needs a current profile set first. Refresh first walks the faults one by one through the
 * cloud service before re-reading them.
 */
using System;
namespace VesselViewMobile.UI.Features.Faults
{
    using GenericDataAccess.Faults;
    using GenericDataAccess.Profile;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using VesselViewMobile.Core.Bluetooth;
    using VesselViewMobile.Core.Cloud;
    using VesselViewMobile.Core.DeviceInfo;
    using VesselViewMobile.Core.Faults;
    using VesselViewMobile.Core.Profile;
    using VesselViewMobile.Globalization;
    using VesselViewMobile.Globalization.Resx;
    using VesselViewMobile.Shared.Data;
    using VesselViewMobile.UI.Features.Maintenance;
    using VesselViewMobile.UI.ViewModels;
    using Xamarin.Forms;
    using System.Windows.Input;
    using Rg.Plugins.Popup.Services;
    using VesselViewMobile.UI.Controls.Popups;
    using VesselViewMobile.Core.AppCenter;
    using VesselViewMobile.UI.Controls.Common;

    public class BlockedFaultsListViewModel : BaseViewModel
    {
        #region Private Fields
        /// <summary>
        /// Queue of faults still waiting for a cloud refresh; ProcessBlockedFault removes each
        /// entry after its refresh succeeds, so a failed refresh leaves that fault and the rest in
        /// place.
        /// </summary>
        private List<IRealmFault> _workingList;
        private ICloudService _cloud;
        private IProfileService _profileService;
        /// <summary>
        /// When true, the next Page_Appearing resets it and skips the reload once.
        /// </summary>
        private bool _isSelectingProfile = false;
        private bool _isOfflineProfileSelected = false;
        private bool _isRefreshing;
        private ICommand _refreshCommand;
        private ICommand _clearBlockedFaultsCommand;
        private string _profileBoatName;
        #endregion

        #region Properties
        /// <summary>
        /// Set true for the duration of the refresh and clear commands, and false once each has
        /// re-read the list.
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return _refreshCommand;
            }
            set
            {
                _refreshCommand = value;
                OnPropertyChanged("RefreshCommand");
            }
        }

        public ICommand ClearBlockedFaultsCommand
        {
            get
            {
                return _clearBlockedFaultsCommand;
            }
            set
            {
                _clearBlockedFaultsCommand = value;
                OnPropertyChanged("ClearBlockedFaultsCommand");
            }
        }

        public string ProfileBoatName
        {
            get
            {
                return _profileBoatName;
            }
            set
            {
                _profileBoatName = value;
                OnPropertyChanged("ProfileBoatName");
            }
        }

        public ObservableCollection<IBoatProfile> ProfileList { get; set; }
     
        public ICommand ProfileTapCommand { get; set; }

        private List<Grouping<string, DisplayFault>> _faultsGrouped;
        /// <summary>
        /// One group per engine, built by GroupFaults; each group's key is
        /// DisplayFault.EngineDisplayName, which also serves as the header text.
        /// </summary>
        public List<Grouping<string, DisplayFault>> FaultsGrouped
        {
            get { return _faultsGrouped; }
            set
            {
                _faultsGrouped = value;
                OnPropertyChanged();
            }
        }

        private List<DisplayFault> _blockedFaults;
        public List<DisplayFault> BlockedFaults
        {
            get { return _blockedFaults; }
            set
            {
                _blockedFaults = value;
                OnPropertyChanged();
            }
        }

        private bool _hasBlockedFaults;
        /// <summary>
        /// Only recomputed in GetBlockedFaults, from the count of undeleted faults.
        /// </summary>
        public bool HasBlockedFaults
        {
            get => _hasBlockedFaults;
            set
            {
                _hasBlockedFaults = value;
                OnPropertyChanged();
            }
        }

        private bool _showClearFaults;
        public bool ShowClearFaults
        {
            get => _showClearFaults;
            set
            {
                _showClearFaults = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Resolves services through the Xamarin.Forms DependencyService and builds the three
        /// commands; none of them runs until bound UI invokes it.
        /// </summary>
        public BlockedFaultsListViewModel()
        {
            _profileService = DependencyService.Get<IProfileService>();
            _cloud = DependencyService.Get<ICloudService>();
            _profileService = DependencyService.Get<IProfileService>();
            _workingList = new List<IRealmFault>();

            // Handles a tap on a profile in SelectProfileView: the tap lock keeps a double tap
            // from pushing two pages, and it is released only after the push completes. The
            // argument must be an IBoatProfile; anything else is only logged.
            ProfileTapCommand = new Command(async (arg) =>
            {
                if (this.AcquireTapLock())
                {
                    if (arg is IBoatProfile boatProfile)
                    {
                        // Setting the offline profile makes it _profileService.Current, which
                        // every later fault read on this instance uses.
                        _profileService.SetOfflineProfile(boatProfile.Id);
                        _isOfflineProfileSelected = true;
                        ProfileBoatName = _profileService.Current.BoatName;
                        var page = new BlockedFaultsListPage(this);
                        page.BindingContext = this;
                        await Application.Current.MainPage.Navigation.PushAsync(page);
                    }
                    else
                    {
                        SystemLog.Instance.Error("this should have been a profile...");
                    }
                    this.ReleaseTapLock();
                }
            });
            RefreshCommand = new Command(async () => await OnRefreshCommandExecute());
            ClearBlockedFaultsCommand = new Command(async () => await OnClearBlockedFaultsCommandExecute());
        }

        /// <summary>
        /// Filters out faults flagged IsDeleted, so soft-deleted rows stay in the profile but never
        /// reach the list; five stored faults with two deleted yield three DisplayFaults and
        /// HasBlockedFaults true. Any exception, such as from a null Current profile, leaves the
        /// previous list values in place.
        /// </summary>
        public void GetBlockedFaults()
        {
            try
            {
                var dbFaults = _profileService.Current.BlockedFaults.Where(bf => !bf.IsDeleted);
                BlockedFaults = dbFaults.Select(blockedFault => new DisplayFault(blockedFault)).ToList();
                GroupFaults();
                HasBlockedFaults = BlockedFaults.Count > 0;
            }
            catch (Exception ex)
            {
                var er = ex.Message;
            }
        }

        /// <summary>
        /// Refreshes from the cloud first and only then re-reads the profile, so the list shows the
        /// refreshed data before IsRefreshing drops back to false.
        /// </summary>
        private async Task OnRefreshCommandExecute()
        {
            IsRefreshing = true;
            await RefreshFaultData();
            GetBlockedFaults();
            GroupFaults();
            IsRefreshing = false;
        }

        /// <summary>
        /// Does nothing while the user is signed out. Copies the profile's blocked faults into
        /// _workingList so the recursive processing removes entries from the copy, not from the
        /// profile's own collection; an empty profile keeps whatever _workingList already held.
        /// </summary>
        private async Task RefreshFaultData()
        {
            if (!_cloud.IsUserAuthenticated)
            {
                return;
            }

            try
            {
                var dbFaults = _profileService.Current.BlockedFaults;
                if (dbFaults.Count > 0)
                {
                    _workingList = new List<IRealmFault>(dbFaults);
                }
                await ProcessWorkingFaults();
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error("SavedFaultsListViewModel.RefreshFaultData() msg: " + ex.Message);
            }
        }
        /// <summary>
        /// Handles the head of the queue only; ProcessBlockedFault calls back here after each
        /// success, so three faults run as three sequential awaits and the chain ends when the list
        /// is empty.
        /// </summary>
        private async Task ProcessWorkingFaults()
        {
            if (_workingList != null && _workingList.Count > 0)
            {
                await ProcessBlockedFault(_workingList[0]);
            }
        }
        /// <summary>
        /// A failed refresh is logged and ends the chain, leaving this fault and the ones after it
        /// in _workingList.
        /// </summary>
        private async Task ProcessBlockedFault(IRealmFault fault)
        {
            try
            {
                await _cloud.RefreshFault(fault);
                _workingList.Remove(fault);
                await ProcessWorkingFaults();
            }
            catch (Exception ex)
            {
                var er = ex.Message;
                SystemLog.Instance.Error(er);
            }
        }

        /// <summary>
        /// Clears every blocked fault through the profile service, then re-reads so the list and
        /// HasBlockedFaults reflect the emptied profile.
        /// </summary>
        private async Task OnClearBlockedFaultsCommandExecute()
        {
            IsRefreshing = true;
            RemoveAllBlockedFaults();
            GetBlockedFaults();
            GroupFaults();
            IsRefreshing = false;
        }

        public void RemoveAllBlockedFaults()
        {
            var profileService = DependencyService.Get<IProfileService>();
            profileService.ClearBlockedFaults();
        }

        /// <summary>
        /// Sorts by engine name, then newest first, and groups by that name; GroupBy keeps source
        /// order, so groups come out in engine-name order and each group's faults stay newest
        /// first. With a null or empty BlockedFaults nothing is rebuilt.
        /// </summary>
        public void GroupFaults()
        {
            if (BlockedFaults != null && BlockedFaults.Count > 0)
            {
                try
                {
                    var sortedGroups = BlockedFaults.OrderBy(fault => fault.EngineDisplayName)
                        .ThenByDescending(fault => fault.TimeStamp)
                        .GroupBy(fault => fault.EngineDisplayName)
                        .Select(faultGroup => new Grouping<string, DisplayFault>(faultGroup.Key, faultGroup));
                    FaultsGrouped = new List<Grouping<string, DisplayFault>>(sortedGroups);
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error(ex.Message);
                }
            }
        }

        public void Page_Appearing()
        {
            if (_isSelectingProfile)
            {
                _isSelectingProfile = false;
                return;
            }

            GetBlockedFaults();
            GroupFaults();
        }
        #endregion

        /// <summary>
        /// Without a connected module, the offline profile is set with an empty id before Current
        /// is checked; a profile that is still current afterwards opens the list directly.
        /// Otherwise the saved profiles decide: none shows an alert, exactly one is selected
        /// automatically, and two or more open SelectProfileView, whose taps go through
        /// ProfileTapCommand.
        /// </summary>
        public async void PopulateProfiles()
        {
            var bleService = DependencyService.Get<IBLEService>();
            if (!bleService.IsModuleConnected)
            {
                _profileService.SetOfflineProfile("");
            }

            if (_profileService.Current != null)
            {
                ProfileBoatName = _profileService.Current.BoatName;
                var page = new BlockedFaultsListPage(this);
                page.BindingContext = this;
                await Application.Current.MainPage.Navigation.PushAsync(page);
                return;
            }
            var offlineProfiles = _profileService.GetProfiles().ToList();
            ProfileList = new ObservableCollection<IBoatProfile>(offlineProfiles);
            if (ProfileList.Count == 0)
            {
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.ObservedFaults, AppResources.SavedProfileRequiredToViewObservedFaults, AppResources.OK, null, false), true);
            }
            else
            {
                if (offlineProfiles.Count == 1)
                {
                    _profileService.SetOfflineProfile(offlineProfiles[0].Id);
                    ProfileBoatName = _profileService.Current.BoatName;
                    var page = new BlockedFaultsListPage(this);
                    page.BindingContext = this;
                    await Application.Current.MainPage.Navigation.PushAsync(page);
                }
                else
                {
                    var selectBoatPage = new SelectProfileView();
                    selectBoatPage.BindingContext = this;
                    await Application.Current.MainPage.Navigation.PushAsync(selectBoatPage);
                }
            }
        }
    }
}
