/*
 * Drives the progress screen shown while the app connects to a module and configures its engine
 * channels. The constructor subscribes seven MessagingCenter handlers for Bluetooth, module and
 * engine messages, and each handler raises Progress, toggles IsScanning, or reacts to errors.
 * Bluetooth state strings reset and advance the bar. The channel-setup-complete engine state saves
 * the connected device and closes the popups through ScanTapExecuted. Channel configuration errors
 * arm a reconnect or, after repeated failures, show an alert and pop to root. Disappearing
 * disconnects an unfinished session and removes every subscription, and _device is filled from the
 * BLE service when none was passed in, then saved on success.
 */
using GenericDataAccess;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Profile;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Module;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Module
{
    /// <summary>
    /// Once this class is created the cancelTapCommand becomes active and we
    /// listen for messages from the module communication service and respond to the user with status updates.
    /// </summary>
    public class CommunicationViewModel : BaseViewModel
    {
        /// <summary>
        /// Fetched from DependencyService in the constructor. It is used for every disconnect and
        /// for reading the connected device when _device is null.
        /// </summary>
        IBLEService _BLE;
        IEngineService _Engine;
        IModuleService _ModuleService;

        /// <summary>
        /// Either the device passed to the constructor or, when that was null, whatever
        /// SetConnectedDevice reads from the BLE service; it is saved once channel setup completes.
        /// </summary>
        private IDeviceInfo _device;
        /// <summary>
        /// Armed by OnChannelConfigError; the next "DISCONNECTED" Bluetooth message clears it and
        /// turns the scanner back on, so each armed flag yields one restart.
        /// </summary>
        bool _reconnect;
        /// <summary>
        /// Counts channel configuration errors: at 0 and 1 a reconnect is armed and the count
        /// rises, so the third consecutive error (count 2) shows the alert instead and resets it to
        /// 0.
        /// </summary>
        int _reconnectCount;

        ICommand _cancelTapCommand;

        #region Bindable Properties
        private string _status;
        public string Status
        {
            get
            {
                return _status;
            }

            set
            {
                if (Status != value)
                {
                    _status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        //Controls scanner visibility
        private bool _isScanning;
        public bool IsScanning
        {
            get
            {
                return _isScanning;
            }
            set
            {
                if (_isScanning != value)
                {
                    _isScanning = value;
                    OnPropertyChanged(nameof(IsScanning));
                }
            }
        }

        private bool _isContinue;
        /// <summary>
        /// Becomes true only in ScanTapExecuted, after channel setup completes; while false,
        /// Disappearing treats the session as unfinished and broadcasts MODULE_DISCONNECTED.
        /// </summary>
        public bool IsContinue
        {
            get
            {
                return _isContinue;
            }
            set
            {
                if (_isContinue != value)
                {
                    _isContinue = value;
                    OnPropertyChanged(nameof(IsContinue));
                }
            }
        }

        //Estimated Progress bar
        private double _progress;
        /// <summary>
        /// A percentage built up by AdjustProgress; it accumulates across messages and is set back
        /// to 0 only by CONNECTING, and also by CONNECTED on iOS.
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set
            {
                if (Progress != value)
                {
                    _progress = value;
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        /// <summary>
        /// Turns a fraction into percentage points and adds them: .01m adds 1 point and .05m adds
        /// 5. The decimal keeps the fraction exact until the cast to double.
        /// </summary>
        void AdjustProgress(decimal value)
        {
            Progress += (double)(value * 100);
        }

        /// <summary>
        /// Bindable property that holds the text of the cancel button
        /// </summary>
        string _cancelButtonText;
        public string CancelButtonText
        {
            get { return _cancelButtonText; }
            set
            {
                if (CancelButtonText != value)
                {
                    _cancelButtonText = value;
                    OnPropertyChanged(nameof(CancelButtonText));
                }
            }
        }

        #endregion

        /// <summary>
        /// Stores the device, subscribes to the module communication messages and sets up the cancel command.
        /// </summary>
        /// <param name="device"></param>
        public CommunicationViewModel(IDeviceInfo device)
        {
            _device = device;
            _BLE = DependencyService.Get<IBLEService>();
            // Subscriptions are made once per instance here and removed only in Disappearing, so
            // handlers keep firing until that is called.
            SubscribeToBLEMessages();

            // The lambda awaits CancelTapExecuted, whose own try/catch logs any failure of the
            // disconnect.
            CancelTapCommand = new Command(async () => await CancelTapExecuted());
            CancelButtonText = AppResources.Cancel;
        }

        /// <summary>
        /// Subscribe to messages this viewmodel is interested in.  
        /// </summary>
        void SubscribeToBLEMessages()
        {
            //Message Center subscriptions
            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, async (sender, arg) => await ProcessBLEMessage(arg));
            // The payload of the ID-verified message is ignored; it only adds one point.
            MessagingCenter.Subscribe<IModuleService, string>(this, ModuleConstants.MODULE_VERIFY_ID_COMPLETE, (sender, arg) => ProcessModuleMessage(arg));
            MessagingCenter.Subscribe<IEngineService, ActiveEngineData>(this, EngineConstants.ENGINE_SERVICE_ACTIVE_ENGINE_COUNT, (sender, arg) => ProcessCANCheckMessage(arg));
            // Each configured channel adds 5 points, so four channels contribute 20 to the bar.
            MessagingCenter.Subscribe<IEngineService, string>(this, EngineConstants.ENGINE_SERVICE_CHANNEL_CONFIGURED, (sender, arg) => { AdjustProgress(.05m); });
            MessagingCenter.Subscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_STATE_CHANGED, (sender, arg) => OnEngineStartupComplete(arg));
            MessagingCenter.Subscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_CHANNEL_CONFIG_ERROR, async (sender, arg) => await OnChannelConfigError(arg));
            MessagingCenter.Subscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_BAD_DATA_READ, async (sender, arg) => await OnUserVarError(arg));
        }

        /// <summary>
        /// Unsubscribes from messages.
        /// </summary>
        void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED);
            MessagingCenter.Unsubscribe<IModuleService, string>(this, ModuleConstants.MODULE_VERIFY_ID_COMPLETE);
            MessagingCenter.Unsubscribe<IEngineService, ActiveEngineData>(this, EngineConstants.ENGINE_SERVICE_ACTIVE_ENGINE_COUNT);
            MessagingCenter.Unsubscribe<IEngineService, string>(this, EngineConstants.ENGINE_SERVICE_CHANNEL_CONFIGURED);
            MessagingCenter.Unsubscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_STATE_CHANGED);
            MessagingCenter.Unsubscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_CHANNEL_CONFIG_ERROR);
            MessagingCenter.Unsubscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_BAD_DATA_READ);
        }

        /// <summary>
        /// Both branches set IsScanning; a supplied device additionally refetches _BLE if it was
        /// cleared. SetConnectedDevice then fills _device from the BLE service only when no device
        /// was supplied.
        /// </summary>
        public void Appearing()
        {
            if (_device != null)
            {
                if (_BLE == null)
                    _BLE = DependencyService.Get<IBLEService>();

                IsScanning = true;
            }
            else
            {
                IsScanning = true;
            }
            SetConnectedDevice();
        }

        /// <summary>
        /// We will stop the scan process but we will not dispose of the BLE object becauselld causse the
        /// application to crash on iOS.  
        /// </summary>
        public async Task Disappearing()
        {   
            try
            {
                //Clicked the back button while scanning and the process was not completed.  DisappearingChecks

                if (IsScanning || !IsContinue)
                {

                    // Entered when scanning is still shown or setup never reached ScanTapExecuted.
                    // A still-connected module is disconnected, and during setup
                    // MODULE_DISCONNECTED is sent with the BLE service as sender.
                    if (_BLE.IsModuleConnected)
                    {
                        SystemLog.Instance.Info("CommunicationViewModel.Disappearing : User exited connection configuration before the process completed. Likely used back button.");
                        await _BLE.Disconnect(false, true);
                    }

                    if (!IsContinue) //Setup
                    {
                        MessagingCenter.Send(_BLE, BLEConstants.MODULE_DISCONNECTED);
                    }
                }
            }catch(Exception ex)
            {
                SystemLog.Instance.Error("CommunicationViewModel.Disappearing Error waiting for module to disconnect. Msg: " + ex.Message);
                // On failure, the catch repeats the disconnect only if the module still reports
                // connected, and it still sends MODULE_DISCONNECTED for an unfinished setup.
                if (_BLE.IsModuleConnected)
                {
                    SystemLog.Instance.Info("CommunicationViewModel.Disappearing Exception handler trying to disconnect since there was an issue in the previous attempt. Likely used back button.");
                    await _BLE.Disconnect(false, true);
                }

                if (!IsContinue) //Setup
                {
                    MessagingCenter.Send(_BLE, BLEConstants.MODULE_DISCONNECTED);
                }
            }finally
            {
                // Runs even if the handler above throws, so the scanner is hidden and no
                // subscribed handler touches this instance afterwards.
                IsScanning = false;
                UnsubscribeFromMessages();
            }            
        }

        #region Message Processor

        /// <summary>
        /// Handles bluetooth messages.
        /// </summary>
        /// <param name="message"></param>
        async Task ProcessBLEMessage(string message)
        {
            // Null and unrecognised strings fall through without changing any state.
            if (message != null)
            {
                switch (message)
                {
                    case "TIMEOUT":
                        SystemLog.Instance.Debug("CommunicationViewModel.ProcessBLEMessage TIMEOUT");
                        IsScanning = false;

                        break;
                    case "DISCONNECTED":

                        SystemLog.Instance.Debug("CommunicationViewModel.ProcessBLEMessage DISCONNECTED");
                        // A disconnect restarts scanning only when OnChannelConfigError armed a
                        // reconnect and both the service and a device are present; otherwise it is
                        // only logged.
                        if (_reconnect == true)
                        {
                            _reconnect = false;

                            if (_BLE != null && _device != null)
                            {

                                IsScanning = true;
                            }
                        }
                        break;

                    case "CONNECTING":
                        SystemLog.Instance.Debug("CommunicationViewModel.ProcessBLEMessage CONNECTING");
                        // Starts a new attempt: the bar returns to 0 and moves to 1.
                        Progress = 0;
                        AdjustProgress(.01m);

                        break;
                    case "BONDED":
                        SystemLog.Instance.Debug("CommunicationViewModel.ProcessBLEMessage BONDED");
                        break;
                    case "CONNECTED":
                        SystemLog.Instance.Debug("CommunicationViewModel.ProcessBLEMessage CONNECTED");
                        // On iOS the bar is reset here and ends at 2. Elsewhere it adds to
                        // CONNECTING's point, so the sequence CONNECTING, CONNECTED,
                        // SERVICES_DISCOVERED reads 1, 2, 3.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            Progress = 0;
                            AdjustProgress(.01m); //iOS 
                        }
                        AdjustProgress(.01m);
                        // Fills _device only if it is still null, so a device passed to the
                        // constructor is never replaced.
                        SetConnectedDevice();
                        break;
                    case "SERVICES_DISCOVERED":
                        SystemLog.Instance.Debug("CommunicationViewModel.ProcessBLEMessage SERVICES_DISCOVERED");
                        AdjustProgress(.01m);
                        SetConnectedDevice();
                        break;
                }
            }
        }


        /// <summary>
        /// Stored connected module in case we need to save it to the connected modules repo
        /// </summary>
        void SetConnectedDevice()
        {
            if (_device == null)
            {
                // Stays null when _BLE is null or when the service returns no device.
                _device = _BLE?.GetConnectedDeviceInfo();
            }
        }

        /// <summary>
        /// Takes a message string and converts to proper sentence case.  Will account for '_' and replace with space.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        string FormatMessage(string message)
        {
            // Underscores become spaces, the text is lowercased, and each word gets a capital
            // first letter and a trailing space, so "CHANNEL_SETUP" becomes "Channel Setup ". Each
            // word must be non-empty, because word[0] throws IndexOutOfRangeException on an empty
            // word, such as one produced by two spaces in a row.
            if(message.Contains("_"))
            {
                message = message.Replace('_', ' ');
            }

            string[] words = message.ToLower().Split(' ');

            StringBuilder sb = new StringBuilder();
            foreach (var word in words)
            {
                sb.Append(char.ToUpper(word[0]) + word.Substring(1));
                //Add with a space after
                sb.Append(" ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// This function takes the initial connection message to the module and advances the progress bar
        /// </summary>
        /// <param name="arg"></param>
        void ProcessModuleMessage(string arg)
        {
            // The message text is ignored; only the progress step matters.
            AdjustProgress(.01m);
        }

        /// <summary>
        /// This function takes the engine count message, advances the progress bar and logs the engine count
        /// </summary>
        /// <param name="ActiveEngineData"></param>
        void ProcessCANCheckMessage(ActiveEngineData ActiveEngineData)
        {
            AdjustProgress(.01m);
            // Builds a log line such as "1 of 2 Engines Detected".
            string msg = $"{ActiveEngineData.ActiveEngines.Count.ToString()} of {ActiveEngineData.NumberOfEngines.ToString()} Engines Detected";
            SystemLog.Instance.Info(msg);

            //If we couldn't find all of the engines and we are in the new module setup, we need to warn our user that the module might not be configured
            //properly.  This is most likely a problem with the boat manufacturer - some manufactrues only setup the engine that is active or running.

            IBoatProfile profile = DependencyService.Get<IProfileService>().Current;
            // A shortfall is an error only during first-time setup. For example, with 1 of 2
            // engines active and a profile whose setup is not complete, scanning stops and the
            // alert is shown; with a null or completed profile, the shortfall is only logged.
            if (ActiveEngineData.ActiveEngines.Count < ActiveEngineData.NumberOfEngines && profile != null && !profile.IsSetupComplete)
            {
                IsScanning = false;
                _Engine = null;
                DisplayNoCANError();
            }

        }

        private void DisplayNoCANError()
        {
            // The popup and the navigation run on the main thread: the alert is pushed first, then
            // the stack is popped to root.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Error, AppResources.ErrorModuleInitialSetup, AppResources.OK, null, false), true);
                await Application.Current.MainPage.Navigation.PopToRootAsync();

            });

        }
     
        /// <summary>
        /// Only CHANNELSETUPCOMPLETE changes state here; CONNECTED and INITIALIZED are only logged,
        /// and USERVARSCOMPLETE adds one point.
        /// </summary>
        void OnEngineStartupComplete(EngineServiceStates state)
        {
            switch (state)
            {
                case EngineServiceStates.CONNECTED:
                    SystemLog.Instance.Debug("CommunicatioinViewModel.OnEngineStartupComplete CONNECTED");
                    break;
                case EngineServiceStates.INITIALIZED:
                    SystemLog.Instance.Debug("CommunicatioinViewModel.OnEngineStartupComplete INITIALIZED");
                    break;
                case EngineServiceStates.CHANNELSETUPCOMPLETE:
                    SystemLog.Instance.Debug("CommunicatioinViewModel.OnEngineStartupComplete CHANNELSETUPCOMPLETE");
                    // The save is queued on the main thread before scanning is hidden and the
                    // popups are closed.
                    SaveConnectedModule();

                    IsScanning = false;
                    ScanTapExecuted();
                    break;
                case EngineServiceStates.USERVARSCOMPLETE:
                    SystemLog.Instance.Debug("CommunicatioinViewModel.OnEngineStartupComplete USERVARSCOMPLETE");
                    //Odd behavior, if this progress message is sent too early it gets ignored.

                    AdjustProgress(0.01m);
                    break;
            }
        }

        private void SaveConnectedModule()
        {
            // The save runs on the main thread, and any exception, including a null _device, is
            // logged and not rethrown.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    _device.Save();
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error("ERROR! SystemScanViewModel.OnEngineStartupComplete:CHANNELSETUPCOMPLETE saving connected module msg: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Unlike a channel configuration error, bad engine data gets no retry: scanning stops, the
        /// module is disconnected, and then the alert is shown and navigation returns to root.
        /// </summary>
        async Task OnUserVarError(EngineServiceStates state)
        {
            IsScanning = false;
            _Engine = null;
            SystemLog.Instance.Info($"{nameof(CommunicationViewModel)}.{nameof(OnUserVarError)} : EngineServicesStates:{state} Disconnect when 0 engines detected at first time setup.");

            await _BLE.Disconnect(false, true);

            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Error, AppResources.ErrorReadingEngineData, AppResources.OK, null, false), true);
                await Application.Current.MainPage.Navigation.PopToRootAsync();
            });
        }

        async Task OnChannelConfigError(EngineServiceStates state)
        {
            //Disconnect our module
            IsScanning = false;

            // The first two consecutive failures retry and the third gives up; see
            // _reconnectCount.
            if (_reconnectCount < 2)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SystemLog.Instance.Info($"{nameof(CommunicationViewModel)}.{nameof(OnChannelConfigError)} : Error Establishing Engine Connection.  Reconnecting...");
                });

                // After a one-second pause, the flag is armed before the Disconnect at the end of
                // this method, so a DISCONNECTED message that follows it restarts the scanner.
                await Task.Delay(1000);
                _reconnect = true;

                _reconnectCount++;
               
            }
            else //release module
            {
           
                Device.BeginInvokeOnMainThread(async () =>
                {
                    SystemLog.Instance.Info($"{nameof(CommunicationViewModel)}.{nameof(OnChannelConfigError)} : Error Establishing Engine Connection.  Restart Module. ");
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Error, AppResources.ErrorCannotEstablishEngineConnection, AppResources.OK, null, false), true);
                    await Application.Current.MainPage.Navigation.PopToRootAsync();
                });
                // Resetting the count gives a later session its two retries again.
                _reconnectCount = 0;

            }

            _Engine = null;
          
            SystemLog.Instance.Info($"{nameof(CommunicationViewModel)}.{nameof(OnChannelConfigError)} : Disconnect from module due to error Establishing Engine Connection.");
            // Both branches end here, so every channel configuration error disconnects the module.
            await _BLE.Disconnect(false, true);
           
        }

        #endregion

        /// <summary>
        /// Command bound to the cancel/scan button in the header
        /// </summary>
        public ICommand CancelTapCommand
        {
            get { return _cancelTapCommand; }
            set
            {
                _cancelTapCommand = value;
                OnPropertyChanged(nameof(CancelTapCommand));
            }
        }
      
        /// <summary>
        /// Called when channel setup completes, after IsScanning was cleared there. Setting
        /// IsContinue makes the Disappearing check false, so a completed session is not
        /// disconnected when the page leaves.
        /// </summary>
        void ScanTapExecuted()
        {
           
            IsContinue = true;
            CloseConnectionWindow();
        }

        void CloseConnectionWindow()
        {

            try
            {
                // The popups are removed on the main thread one at a time until the popup stack is
                // empty; a failure is logged and the dealer prompt is still attempted.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        //pop spinner page
                        while (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                    }
                    catch (Exception e)
                    {
                        SystemLog.Instance.Error("CommunicationViewModel.CloseConnectionWindow - Error removing popup windows. msg:" + e.Message);
                    }

                    IRepositoryHelper repositoryHelper = DependencyService.Get<IRepositoryHelper>();
                    // A null property means the preferred-dealer prompt has not been answered.
                    // Both buttons store "true", so the prompt appears only until the user taps
                    // either one.
                    if (repositoryHelper.GetProperty("WHATSNEW_POPUP_PreferredDealer") == null)
                    {
                        //Dealers found in repo?
                        string title;
                        string message;
                        // Only dealers not marked deleted count; any such dealer switches the
                        // prompt to the "visit the page" wording.
                        bool hasDealer = repositoryHelper.GetAllFromRepository<GenericDataAccess.Dealer.IPreferredDealer>().Any(d => !d.IsDeleted);
                        if (hasDealer)
                        {
                            title = AppResources.New;
                            message = AppResources.VisitThePreferredDealerPage;
                        }
                        else
                        {
                            title = AppResources.PreferredDealer;
                            message = AppResources.PickAPreferredDealerNow;
                        }
                        ModalAlertPage alert = new ModalAlertPage(title, message,
                            AppResources.Continue,
                            async () =>
                            {
                                VesselViewMobile.UI.Features.PreferredDealer.PreferredDealerListPage preferredDealerPage = new Features.PreferredDealer.PreferredDealerListPage(
                                    new Features.PreferredDealer.PreferredDealerListViewModel()
                                    {
                                        RedirectIfNoDealers = true,
                                    });
                                await Application.Current.MainPage.Navigation.PushAsync(preferredDealerPage);
                                repositoryHelper.SetProperty("WHATSNEW_POPUP_PreferredDealer", "true");
                            },
                            AppResources.Later,
                            () =>
                            {
                                repositoryHelper.SetProperty("WHATSNEW_POPUP_PreferredDealer", "true");
                            });
                        await PopupNavigation.Instance.PushAsync(alert);
                    }
                });
            }
            catch (Exception e)
            {
                // This catch covers scheduling only; exceptions inside the main-thread lambda are
                // handled only by its inner try around popup removal.
                SystemLog.Instance.Error($"{nameof(CommunicationViewModel)}.{nameof(CloseConnectionWindow)}: " + e.Message);

            }
        }

        /// <summary>
        /// The module is disconnected, then the popups are closed. IsContinue stays false, so a
        /// later Disappearing still broadcasts MODULE_DISCONNECTED.
        /// </summary>
        async Task CancelTapExecuted()
        {
            try
            {
                SystemLog.Instance.Info($"{nameof(CommunicationViewModel)}.{nameof(CancelTapExecuted)} : User activated the cancel button during the configuration process.");

                await _BLE.Disconnect(false, true);
                CloseConnectionWindow();
            }
            catch (Exception e)
            {
                SystemLog.Instance.Error($"{nameof(CommunicationViewModel)}.{nameof(CancelTapExecuted)}: " + e.Message);
            }
        }
    }
}
