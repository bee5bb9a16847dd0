/*
 * Supplies the list of active faults for one engine. It reads faults from the fault service by
 * engine id and wraps each one in a DisplayFault. It exposes the list, a refresh flag, a refresh
 * command and a call-dealer command for binding. The page calls Page_Appearing, which clears the
 * engine's notification, subscribes to new-fault, module-disconnect and cloud-auth messages, loads
 * the list, and refreshes from the service if any fault is unprocessed. Page_Disappearing removes
 * those subscriptions. Every reload replaces the whole collection rather than editing it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GenericDataAccess;
using GenericDataAccess.Dealer;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine.Helpers;
using VesselViewMobile.Core.Faults;
using VesselViewMobile.Core.Faults.Models;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Shared.Device;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Features.PreferredDealer;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Faults
{
    public class ActiveFaultsListViewModel : BaseViewModel
    {
        IFaultService _faultService;
        ObservableCollection<DisplayFault> _activeFaults;
        bool _isRefreshing;
        ICommand _refreshCommand;
        ICommand _callDealerCommand;
        bool _hasActiveFaults;
        /// <summary>
        /// The engine whose faults are listed. It is also cast to NotificationId to cancel that
        /// engine's notification.
        /// </summary>
        int _engineId;

        public ObservableCollection<DisplayFault> ActiveFaults
        {
            get { return _activeFaults; }
            set
            {
                // This setter raises the change notice without checking equality. Each load
                // assigns a new collection, so the bound list rebinds to the replacement.
                _activeFaults = value;
                OnPropertyChanged("ActiveFaults");
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        public ICommand RefreshCommand
        {
            get { return _refreshCommand; }
            set
            {
                _refreshCommand = value;
                OnPropertyChanged("RefreshCommand");
            }
        }

        public ICommand CallDealerCommand
        {
            get { return _callDealerCommand; }
            set
            {
                if (value != _callDealerCommand)
                {
                    _callDealerCommand = value;
                    OnPropertyChanged("CallDealerCommand");
                }
            }
        }

        public bool HasActiveFaults
        {
            get { return _hasActiveFaults; }
            set
            {
                if (value != _hasActiveFaults)
                {
                    _hasActiveFaults = value;
                    OnPropertyChanged("HasActiveFaults");
                }
            }
        }

        public int EngineId
        {
            get { return _engineId; }
            set
            {
                if (value != _engineId)
                {
                    _engineId = value;
                    OnPropertyChanged("EngineId");
                    // Title is computed from EngineId, so it has to be re-announced whenever
                    // EngineId changes.
                    OnPropertyChanged("Title");
                }
            }
        }
        /// <summary>
        /// For engine id 1, this is the upper-cased ActiveFaults resource, then " : ", then
        /// whatever name EngineHelper returns for id 1.
        /// </summary>
        public string Title =>
          $"{AppResources.ActiveFaults.ToUpper()} : {EngineHelper.GetEngineNameById(EngineId)}";

        public ActiveFaultsListViewModel(int engineId)
        {
            // The value goes through the property, so an id of 0 equals the default field and
            // raises no change notices.
            EngineId = engineId;
            _faultService = DependencyService.Get<IFaultService>();

            // Both commands run async lambdas that the Command does not await, so Execute returns
            // before the work completes.
            RefreshCommand = new Command(async () => { await OnRefreshCommandExecute(); });
            CallDealerCommand = new Command(async () => { await CallDealerExecuted(); });
        }

        async Task OnRefreshCommandExecute()
        {
            MetricsManager.TrackEvent(eEventCategory.General,
                                      "User Action",
                                      new Dictionary<string, string> { { "Action", "Refresh Active Faults List" } });

            // The flag stays true while the service refresh and the local reload run, and then
            // goes back to false.
            IsRefreshing = true;
            await _faultService.RefreshFaultData();
            GetActiveFaults();
            IsRefreshing = false;
        }

        public void Page_Disappearing()
        {
            UnsubscribeFromMessages();
        }

        public void Page_Appearing()
        {
            //clears the engine's notification
            DependencyService.Get<INotify>().CancelNotification((NotificationId)EngineId);

            SubscribeToMessages();
            // Resetting to false first means that if faults remain, the reload sets the value back
            // to true and raises a change notice.
            HasActiveFaults = false;
            GetActiveFaults();

            // If any fault has IsProcessed false, a full service refresh starts. It is not
            // awaited, so Page_Appearing returns while the refresh is still running.
            bool isBusy = ActiveFaults.Any(f => f.IsProcessed == false);
            if (isBusy)
            {
                OnRefreshCommandExecute();
            }
        }

        void SubscribeToMessages()
        {
            // Each subscription uses this instance as the subscriber, which is the same key the
            // Unsubscribe calls in UnsubscribeFromMessages use.
            MessagingCenter.Subscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT, (sender, arg) =>
            {
                OnFaultAlert(arg);
            });

            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED, (sender, arg) =>
            {
                UpdateBLEStatus(arg);
            });

            // Only a true value triggers the service refresh and reload. A false value is ignored.
            MessagingCenter.Subscribe<ICloudService, bool>(this, "CloudAuthUpdate", async (service, value) =>
            {
                if (value)
                {
                    await OnRefreshCommandExecute();
                }
            });
        }

        /// <summary>
        /// The fault argument is not used; the whole list is reloaded from the service instead. Any
        /// exception from the reload is caught and discarded.
        /// </summary>
        void OnFaultAlert(IFault fault)
        {
            try
            {
                GetActiveFaults();
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
            }
        }

        void UpdateBLEStatus(string bleStatus)
        {
            // Only the exact string "DISCONNECTED" clears every active fault in the service, after
            // which the list is reloaded from the cleared state.
            if (bleStatus == "DISCONNECTED")
            {
                _faultService.ClearAllActiveFaults();
                GetActiveFaults();
            }
        }

        void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT);
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED);
            MessagingCenter.Unsubscribe<ICloudService, bool>(this, "CloudAuthUpdate");
        }

        public void GetActiveFaults()
        {
            List<Fault> faults = _faultService.GetActiveFaultsByEngineId(EngineId);
            // An empty result sets the flag to false and binds an empty collection.
            HasActiveFaults = faults.Count > 0;
            ActiveFaults = new ObservableCollection<DisplayFault>(faults.Select(fault => new DisplayFault(fault)));
        }

        async Task CallDealerExecuted()
        {
            try
            {
                var repositoryHelper = DependencyService.Get<IRepositoryHelper>();
                List<IPreferredDealer> dealers = repositoryHelper.GetAllFromRepository<IPreferredDealer>();
                // Dealers marked IsDeleted are dropped. The count that remains (one, more than
                // one, or none) decides which branch runs below.
                var preferredDealers = new ObservableCollection<IPreferredDealer>(dealers.Where(dealer => dealer.IsDeleted == false).ToList());
                if (preferredDealers.Count == 1)
                {
                    bool useModal = true;
                    // Only iOS checks the version. On every other platform the confirmation modal
                    // is always used.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        IDeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>();
                        // A version string with no dot keeps the modal. For example, "10.3.1"
                        // gives major 10 and minor 3, so the modal is skipped. "10.2" and "9.3"
                        // keep the modal, and "11.0" skips it.
                        if (deviceInfo.OsVersion.Contains("."))
                        {
                            var versionArray = deviceInfo.OsVersion.Split('.');
                            int versionMajor = Convert.ToInt32(versionArray[0]);
                            if (versionMajor > 10)
                            {
                                useModal = false;
                            }
                            else if (versionMajor == 10 && Convert.ToInt32(versionArray[1]) >= 3)
                            {
                                useModal = false;
                            }
                        }

                    }
                    if (useModal)
                    {
                        // use modal because on iOS versions 8+ to 10.3, an alert screen then calling 
                        // does not return to the alert when the call is ended
                        var modalAlert = new ModalAlertPage(preferredDealers[0].Phone, $"{AppResources.Call} {preferredDealers[0].Name}", AppResources.Call,
                            () =>
                            {
                                // The number is dialled only after the user confirms in the modal.
                                Device.OpenUri(new Uri("tel:" + preferredDealers[0].Phone));
                            }, AppResources.Cancel);

                        await PopupNavigation.Instance.PushAsync(modalAlert);
                    }
                    else
                    {
                        Device.OpenUri(new Uri("tel:" + preferredDealers[0].Phone));
                    }
                }
                else if (preferredDealers.Count > 1)
                {
                    // With several dealers, the user chooses one from a list page, with
                    // RedirectIfNoDealers set on its view model.
                    var preferredDealerListPage = new PreferredDealerListPage(new PreferredDealerListViewModel() { RedirectIfNoDealers = true });
                    await Application.Current.MainPage.Navigation.PushAsync(preferredDealerListPage);
                }
                else if (preferredDealers.Count == 0)
                {
                    var dealerListPage = new DealerListPage(new DealerListViewModel { });
                    await Application.Current.MainPage.Navigation.PushAsync(dealerListPage);
                }

            }
            catch (Exception e)
            {
                // Any failure, including a version part that Convert.ToInt32 cannot parse, is
                // logged and not rethrown.
                SystemLog.Instance.Error($"MaintenanceViewModel.CallDealerExecuted() msg: {e}");

            }
        }
    }
}
