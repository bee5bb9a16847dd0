/*
 * Connects to the engine data service of a Bluetooth module, sets up its data channels and turns
 * the notifications it receives into app-wide messages. Initialize runs a fixed sequence: it loads
 * the service and channel configuration, builds one channel per configured item and creates the
 * helper objects. It then starts a CAN check whose result decides whether user variables are read
 * and when channel setup runs. The private flags _checkingCAN, _readingUserVars, _settingChannels
 * and _watchingChannels are shared across these steps. They decide which helper gets each
 * Bluetooth notification, so each step sets its flag before it starts and clears it when it
 * finishes. Once channels are set up and the page reports it is ready, engine values flow through
 * EngineDataHelper and go out on MessagingCenter keys.
 */
using GenericDataAccess;
using GenericDataAccess.Profile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceData;
using VesselViewMobile.Core.DeviceData.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Faults;
using VesselViewMobile.Core.Faults.Models;
using VesselViewMobile.Core.Maintenance;
using VesselViewMobile.Core.Module;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Shared.BLE.Models;
using VesselViewMobile.Shared.Data.Models;
using Xamarin.Forms;

[assembly: Dependency(typeof(VesselViewMobile.Core.Engine.EngineService))]

namespace VesselViewMobile.Core.Engine
{
    /// <summary>
    /// Registered through the assembly Dependency attribute, so callers get the shared instance
    /// with DependencyService.Get. The _gattServiceInfo, _initialized and
    /// _characteristicDescriptorUUID fields it uses are inherited from BluetoothGattService.
    /// </summary>
    public class EngineService : BluetoothGattService, IEngineService
    {
        private EngineServiceConfig _config;
        private SmartCraftData _scData;
        private IBLEService _bleService;
        /// <summary>
        /// Matched exactly against service names in the GATT profile; if no service has this name,
        /// _gattServiceInfo is not set.
        /// </summary>
        private string SERVICE_NAME = "Engine Data Service";
        private EngineDataHelper _engineDataHelper;
        private CANDataHelper _canHelper;
        private UserVarHelper _userVarHelper;
        private ChannelHelper _channelHelper;
        /// <summary>
        /// One entry per configured channel, in the same order as _config.Channels; null until
        /// BuildEngineDataChannels runs with a config.
        /// </summary>
        private List<BLECharacteristicInfo> _channels;
        /// <summary>
        /// Holds only the channels whose universal id was found in _scData, so it can be shorter
        /// than _channels.
        /// </summary>
        private List<SmartCraftDataItem> _channelDataItems;
        /// <summary>
        /// Each of these four flags marks one stage as active. OnCharacteristicChanged and
        /// OnDescriptorWrite use them to route each notification to the helper that is waiting for
        /// it.
        /// </summary>
        private bool _settingChannels = false;
        private bool _checkingCAN = false;
        private bool _readingUserVars = false;
        private bool _watchingChannels = false;
        /// <summary>
        /// Set true when SubscribeToMessages registers handlers and false when
        /// UnsubscribeFromMessages runs.
        /// </summary>
        public bool IsSubscribed = false;
        public int ActiveEngineCount { get; private set; }
        public ActiveEngines ActiveEngines { get; private set; }
        public ChangedEngines ChangedEngines { get; private set; }
        /// <summary>
        /// Kept so UnsubscribeFromMessages can rebuild the same message keys if the service name is
        /// blank by then.
        /// </summary>
        private string _previousGattName;

        public EngineService()
        {
        }

        /// <summary>
        /// The whole sequence runs on a thread pool task. The order matters: channels need _config
        /// and _gattServiceInfo, the helpers need _channels and _scData, and _scData is dropped
        /// only after the helpers have it. The returned task completes once the CAN check has been
        /// started; its result comes later through the CANDataCheck event.
        /// </summary>
        public Task Initialize()
        {
            return Task.Run(async () =>
            {
                InitializeService();
                await GetBLEConfigurations();
                RegisterWithBroker();
                BuildEngineDataChannels();

                SetupBLE();

                CleanupDataHelpers();
                await SetupDataHelpers();
                InitialCleanup();
                await CheckCANData();
            });
        }

        /// <summary>
        /// Finds the engine service in the device's GATT profile. If none matches, the previous
        /// _gattServiceInfo and _initialized values stay as they were. The flags and channel state
        /// are reset so a second Initialize starts with no stage marked active.
        /// </summary>
        private void InitializeService()
        {
            GATTService gattService = DependencyService.Get<IDeviceDataService>().GetGattProfile().Service.Where(s => s.Name == SERVICE_NAME).FirstOrDefault();
            if (gattService != null)
            {
                _gattServiceInfo = gattService;
                _initialized = true;
            }
            _settingChannels = false;
            _checkingCAN = false;
            _readingUserVars = false;
            _watchingChannels = false;
            _channelDataItems = null;
            _channels = null;
            _config = null;
        }

        /// <summary>
        /// Both values are loaded before any channel or helper is built; later steps read _config
        /// and _scData from these fields.
        /// </summary>
        private async Task GetBLEConfigurations()
        {
            IDeviceDataService dataservice = DependencyService.Get<IDeviceDataService>();
            _config = await dataservice.GetEngineServiceConfig();
            _scData = await dataservice.GetUniversalDataItems();
        }

        /// <summary>
        /// Registration is skipped when no broker is registered with DependencyService.
        /// </summary>
        private void RegisterWithBroker()
        {
            IBLEMessageBroker broker = DependencyService.Get<IBLEMessageBroker>();

            if (broker != null)
            {
                broker.RegisterService(_gattServiceInfo);
            }
        }

        /// <summary>
        /// Channel i is paired with characteristic i + 1, so channel 0 uses characteristic index 1
        /// and index 0 is never a channel. If the profile has too few characteristics, the index
        /// throws. The exception is logged, and the lists keep the channels built before that
        /// point. With no config, both lists stay null.
        /// </summary>
        private void BuildEngineDataChannels()
        {
            if (_config != null)
            {
                try
                {
                    _channels = new List<BLECharacteristicInfo>();
                    _channelDataItems = new List<SmartCraftDataItem>();

                    for (int i = 0; i < _config.Channels.Count; i++)
                    {
                        BLECharacteristicInfo channelInfo = new BLECharacteristicInfo();
                        channelInfo.ID = _config.Channels[i].UniversalId;
                        channelInfo.ServiceUUID = _gattServiceInfo.Uuid;
                        channelInfo.CharacteristicUUID = _gattServiceInfo.Characteristics[i + 1].Uuid;
                        channelInfo.DescriptorUUID = _characteristicDescriptorUUID;
                        // The second argument of 4 is passed unchanged to the config builder.
                        channelInfo.Data = ChannelConfigBuilder.BuildConfigBytes(_config.Channels[i], 4);
                        string hexString = ChannelConfigBuilder.BuildConfigHexString(_config.Channels[i], 4);

                        SmartCraftDataItem dataItem = GetSmartCraftDataItem(channelInfo.ID);

                        // A channel whose id is not in the universal data items is still added to
                        // _channels, but it has no name and no entry in _channelDataItems.
                        if (dataItem != null)
                        {
                            channelInfo.Name = dataItem.Name;
                            _channelDataItems.Add(dataItem);
                        }

                        _channels.Add(channelInfo);
                    }
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Info(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns null when _scData is not loaded or no item has the id. Because InitialCleanup
        /// clears _scData, this always returns null after initialization.
        /// </summary>
        private SmartCraftDataItem GetSmartCraftDataItem(uint id)
        {
            if (_scData != null)
            {
                return _scData.DataItems.Where(sc => sc.UniversalId == id).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// This must run before InitialCleanup, because the ids looked up here come from _scData.
        /// Each helper's events are wired to a handler in this class; that is how a finished step
        /// starts the next one.
        /// </summary>
        private async Task SetupDataHelpers()
        {
            DependencyService.Get<IInitialData>().CreateInitialMaintenanceData();

            _engineDataHelper = new EngineDataHelper(_channels, _channelDataItems);
            _engineDataHelper.NewEngineData += EngineDataHelper_NewEngineData;

            SmartCraftDataItem activeEnginesSCI = await EngineDataHelper.GetSCItemByID(_scData, 10000);
            SmartCraftDataItem changedEnginesSCI = await EngineDataHelper.GetSCItemByID(_scData, 4042);

            _canHelper = new CANDataHelper(_gattServiceInfo, _characteristicDescriptorUUID, activeEnginesSCI, changedEnginesSCI);
            _canHelper.CANDataCheck += CANHelper_CANDataCheck;
            _canHelper.ChangedEnginesCheck += CANHelper_ChangedEnginesCheck;

            _userVarHelper = new UserVarHelper(_gattServiceInfo, _config, _scData, _characteristicDescriptorUUID);
            _userVarHelper.FinishedReadingUserVars += _userVarHelper_FinishedReadingUserVars;
            _userVarHelper.UserVarBadDataDetected += _userVarHelper_UserVarBadDataDetected;

            _channelHelper = new ChannelHelper(_channels, _config.Channels);
            _channelHelper.DataChannelNotified += _channelHelper_DataChannelNotified;
            _channelHelper.DataChannelSetupCompleted += _channelHelper_DataChannelSetupCompleted;
            _channelHelper.ErrorInChannelSetup += _channelHelper_ErrorInChannelSetup;
        }

        /// <summary>
        /// Detaches this service from the previous helpers so they no longer raise events into it
        /// before new ones are created. If an exception occurs, the method returns at once and any
        /// helpers not yet reached are left as they are.
        /// </summary>
        private void CleanupDataHelpers()
        {
            try
            {
                if (_engineDataHelper != null)
                {
                    _engineDataHelper.NewEngineData -= EngineDataHelper_NewEngineData;
                    _engineDataHelper?.UnsubscribeFromMessages();

                    _engineDataHelper = null;
                }

                if (_canHelper != null)
                {
                    _canHelper.CANDataCheck -= CANHelper_CANDataCheck;
                    _canHelper.ChangedEnginesCheck -= CANHelper_ChangedEnginesCheck;
                    _canHelper = null;
                }

                if (_userVarHelper != null)
                {
                    _userVarHelper.FinishedReadingUserVars -= _userVarHelper_FinishedReadingUserVars;
                    _userVarHelper.UserVarBadDataDetected -= _userVarHelper_UserVarBadDataDetected;
                    _userVarHelper?.UnsubscribeFromMessages();
                    _userVarHelper = null;
                }

                if (_channelHelper != null)
                {
                    _channelHelper.DataChannelNotified -= _channelHelper_DataChannelNotified;
                    _channelHelper.DataChannelSetupCompleted -= _channelHelper_DataChannelSetupCompleted;
                    _channelHelper.ErrorInChannelSetup -= _channelHelper_ErrorInChannelSetup;
                    _channelHelper = null;
                }
            }
            catch (Exception e)
            {
                SystemLog.Instance.Error($"EngineService.CleanupDataHelpers Error resetting data helpers. Most likely due to multiple threads trying to do the same thing. Msg: {e.Message}");
                return;
            }
        }

        /// <summary>
        /// Ends routing of user variable notifications and reports the error state. The catch
        /// blocks in the CAN flow also call this when a read or check throws.
        /// </summary>
        private void _userVarHelper_UserVarBadDataDetected(object sender, EventArgs e)
        {
            _readingUserVars = false;
            MessagingCenter.Send<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_BAD_DATA_READ, EngineServiceStates.USERVARERROR);
        }

        /// <summary>
        /// Clears both the channel setup and user variable reading flags, so no later notification
        /// is routed to either helper.
        /// </summary>
        private void _channelHelper_ErrorInChannelSetup(object sender, EventArgs e)
        {
            _settingChannels = false;
            _readingUserVars = false;
            MessagingCenter.Send<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_CHANNEL_CONFIG_ERROR, EngineServiceStates.CHANNELCONFIGERROR);
        }

        /// <summary>
        /// Passes each channel's name on as it is configured, one message per channel.
        /// </summary>
        private void _channelHelper_DataChannelNotified(object sender, DataChannelEventArgs e)
        {
            MessagingCenter.Send<IEngineService, string>(this, EngineConstants.ENGINE_SERVICE_CHANNEL_CONFIGURED, e.ChannelName);
        }

        /// <summary>
        /// The subscription is made before ENGINE_SERVICE_SETUP_COMPLETE is sent, so a responder
        /// that replies straight away finds it in place. The handler removes itself after one run,
        /// so the completion work happens once per setup.
        /// </summary>
        private void _channelHelper_DataChannelSetupCompleted(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<IPageSetupCompleteResponder>(this, PageSetupCompleteResponder.Message, async (responder) =>
            {
                // Setting _watchingChannels here means engine data starts to flow only after the
                // page reports it is ready, not when the channel writes finish.
                SetChannelsComplete();
                SaveConnectedModule();
                await TurnOnBroadcasting();
                MessagingCenter.Send(DependencyService.Get<IFaultService>(), FaultConstants.START_FAULT_SERVICE, true);
                await SendAppConnectionMessage();
                MetricsManager.TrackEvent(eEventCategory.BLE, "Module Connected", new Dictionary<string, string> { { "Mode", "Manual" } });
                _bleService.SetLastConnectedDevice();

                MessagingCenter.Unsubscribe<IPageSetupCompleteResponder>(this, PageSetupCompleteResponder.Message);
            });

            MessagingCenter.Send<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE, EngineServiceStates.CHANNELSETUPCOMPLETE);
        }

        private void SetChannelsComplete()
        {
            SystemLog.Instance.Debug($"SetChannelsComplete : setting channels to FALSE");
            _settingChannels = false;
            MessagingCenter.Send<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_STATE_CHANGED, EngineServiceStates.CHANNELSETUPCOMPLETE);
            _watchingChannels = true;
        }

        /// <summary>
        /// Whether a full or general read was done, finishing it always moves on to channel setup.
        /// </summary>
        private async void _userVarHelper_FinishedReadingUserVars(object sender, EventArgs e)
        {
            _readingUserVars = false;

            MessagingCenter.Send<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_STATE_CHANGED, EngineServiceStates.USERVARSCOMPLETE);

            await SetChannelConfigs();
        }

        /// <summary>
        /// Decides how much to read. A full read is done when the profile isn't set up, when the
        /// engines changed or no change result came back, or when any engine's software or
        /// calibration id looks invalid. Otherwise only general settings are read. Either read, once
        /// finished, starts channel setup (FinishedReadingUserVars).
        /// </summary>
        private async void CANHelper_ChangedEnginesCheck(object sender, ChangedEngineEventArgs e)
        {
            _checkingCAN = false;
            ChangedEngines = e.ChangedEgEngines;
            // With no current profile there are no engines to inspect here.
            IBoatProfile profile = DependencyService.Get<IProfileService>().Current;
            // With a null profile the arrays are empty, so the id check finds nothing. The
            // decision then rests on ChangedEngines alone.
            int totalEngines = profile?.NumberOfEngines ?? 0;
            string[] engineSoftwareIds = new string[totalEngines];
            string[] engineCalibrationIds = new string[totalEngines];

            for (int x = 0; x < totalEngines; x++)
            {
                // Engine numbers start at 1, so array slot 0 holds engine 1.
                int engineNumber = x + 1;
                IEngineInfo engineInfo = profile.GetEngineInfo(engineNumber);
                engineSoftwareIds[x] = engineInfo.SoftwareId;
                engineCalibrationIds[x] = engineInfo.CalibrationId;
            }

            // Some id being unusable forces a full read.
            bool hasUnusableId = IsEngineSoftwareIdsNullOrZeroOrEngineCalibrationIdsNullOrZero(engineSoftwareIds, engineCalibrationIds);

            // A missing change result counts as changed. For example, a complete profile, a null
            // ChangedEngines and valid ids still lead to a full read.
            if ((profile != null && !profile.IsSetupComplete) || (ChangedEngines?.Changed ?? true) || hasUnusableId)
            {
                string addtlMessageMsg = (hasUnusableId ? " Engine SoftwareIds or CalibrationIds are also null or zero." : "");
                // A null profile also gets the "Profile incomplete" wording, because only a
                // non-null, complete profile selects the changed message.
                string msg = (profile != null && profile.IsSetupComplete ? $"Engine parameters have changed! Read all engine data.{addtlMessageMsg}" : $"Profile incomplete. Read all engine data.{addtlMessageMsg}");
                SystemLog.Instance.Info(msg);
                try
                {
                    await ReadAllUserVars();
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error($"EngineService.CANHelper_ChangedEnginesCheck 1 msg: {ex.Message}");
                    _userVarHelper_UserVarBadDataDetected(this, EventArgs.Empty);
                }
            }
            else
            {
                SystemLog.Instance.Info("Engines have not changed. Skip reading UserVars.");
                try
                {
                    await ReadGeneralUserVars();
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error($"EngineService.CANHelper_ChangedEnginesCheck 2 msg: {ex.Message}");
                    _userVarHelper_UserVarBadDataDetected(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// An id is unusable if it is null or whitespace, made only of '0' characters (for example
        /// "0000"), or exactly "Failure". One such id in either array is enough to return true.
        /// </summary>
        private bool IsEngineSoftwareIdsNullOrZeroOrEngineCalibrationIdsNullOrZero(string[] softwareIds, string[] calibrationIds)
        {
            bool hasUnusableId = softwareIds.Any(t => string.IsNullOrWhiteSpace(t) || t.ToCharArray().All(c => c == '0') || t == "Failure");
            hasUnusableId |= calibrationIds.Any(t => string.IsNullOrWhiteSpace(t) || t.ToCharArray().All(c => c == '0') || t == "Failure");
            return hasUnusableId;
        }

        /// <summary>
        /// Clears the CAN flag before publishing, so later notifications are not routed to the CAN
        /// helper while the result is processed.
        /// </summary>
        private async void CANHelper_CANDataCheck(object sender, CANDataEventArgs e)
        {
            _checkingCAN = false;
            ActiveEngineCount = e.ActiveEngineCount;
            ActiveEngines = e.ActiveEngines;

            ActiveEngineData data = new ActiveEngineData()
            {
                NumberOfEngines = e.NumberOfEngines,
                ActiveEngines = e.ActiveEngines
            };

            MessagingCenter.Send<IEngineService, ActiveEngineData>(this, EngineConstants.ENGINE_SERVICE_ACTIVE_ENGINE_COUNT, data);

            await ProcessCANCheckMessageAsync(data);
        }

        /// <summary>
        /// If fewer engines report as active than the total, for example 1 of 2, the result depends
        /// on the profile. A profile not yet set up disconnects so the user can start every engine.
        /// Otherwise the engine change check and user variable read are skipped and channel setup
        /// runs directly. A null profile also takes that second path. When all engines are active,
        /// the engine change check runs next.
        /// </summary>
        private async Task ProcessCANCheckMessageAsync(ActiveEngineData activeEngineData)
        {
            if (activeEngineData.ActiveEngines.Count < activeEngineData.NumberOfEngines)
            {
                IBoatProfile profile = DependencyService.Get<IProfileService>().Current;

                if (profile != null && !profile.IsSetupComplete)
                {
                    SystemLog.Instance.Info($"EngineService.ProcessCANCheckMessageAsync : Profile setup is not complete! Disconnect BLE to allow user time to turn on all engines.");
                    await _bleService.Disconnect(false, true);
                }
                else
                {
                    try
                    {
                        await SetChannelConfigs();
                    }
                    catch (Exception ex)
                    {
                        SystemLog.Instance.Error($"EngineService.ProcessCANCheckMessage 1 msg: {ex.Message}");
                        _channelHelper_ErrorInChannelSetup(this, EventArgs.Empty);
                    }
                }
            }
            else
            {
                try
                {
                    // The flag is set before awaiting so the CAN helper receives the notifications
                    // that answer this check.
                    _checkingCAN = true;
                    await _canHelper.CheckEngineChanged();
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error($"EngineService.ProcessCANCheckMessage 3 msg: {ex.Message}");
                    _checkingCAN = false;
                    _userVarHelper_UserVarBadDataDetected(this, EventArgs.Empty);
                }
            }
        }

        private void SaveConnectedModule()
        {
            try
            {
                // The save is queued on the main thread, so the catch here covers only queuing the
                // work, not the save itself.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _bleService.GetConnectedDeviceInfo()?.Save();
                });
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"ERROR! EngineService.OnEngineStartupComplete:CHANNELSETUPCOMPLETE saving connected module msg: {ex.Message}");
            }
        }

        private async Task TurnOffBroadcasting()
        {
            IModuleService moduleService = DependencyService.Get<IModuleService>();

            if (moduleService != null)
            {
                await moduleService.TurnOffBroadCasting();
                await Task.Delay(500);
            }
        }

        private async Task TurnOnBroadcasting()
        {
            IModuleService moduleService = DependencyService.Get<IModuleService>();

            if (moduleService != null)
            {
                await moduleService.TurnOnBroadCasting();
            }
        }

        private async Task SendAppConnectionMessage()
        {
            await DependencyService.Get<ICloudService>().SendApplicationConnection();
        }

        /// <summary>
        /// The BLE service must be stored before subscribing, because the completion handler and
        /// the disconnect path call it.
        /// </summary>
        private void SetupBLE()
        {
            _bleService = DependencyService.Get<IBLEService>();

            SubscribeToMessages();
        }

        /// <summary>
        /// INITIALIZED is sent here even though the CAN check has not yet started.
        /// </summary>
        private void InitialCleanup()
        {
            _scData = null;

            MessagingCenter.Send<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_STATE_CHANGED, EngineServiceStates.INITIALIZED);
        }

        public void SubscribeToMessages()
        {
            // With no service found in the profile, no handler is registered and IsSubscribed is
            // left unchanged.
            if (_gattServiceInfo == null)
            {
                return;
            }

            IsSubscribed = true;
            _previousGattName = _gattServiceInfo?.Name;

            IBLEMessageBroker broker = DependencyService.Get<IBLEMessageBroker>();

            // Existing subscriptions are removed first, so calling this again does not register
            // each handler twice.
            UnsubscribeFromMessages(broker);

            MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>(this, broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicChanged), async (sender, arg) =>
            {
                await OnCharacteristicChanged(arg);
            });

            MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>(this, broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicWrite), (sender, arg) =>
            {
                OnCharacteristicWrite(arg);
            });

            MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>(this, broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.DescriptorWrite), (sender, arg) =>
            {
                OnDescriptorWrite(arg);
            });

            // A channel reset request from the BLE service reruns channel setup with the helpers
            // already in place.
            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.RESET_DATA_CHANNELS, async (sender, args) =>
            {
                await SetChannelConfigs();
            });
        }

        /// <summary>
        /// The keys must be built the same way as in SubscribeToMessages, or the earlier
        /// subscriptions stay registered. The stored name is used when the current one is blank.
        /// </summary>
        public void UnsubscribeFromMessages(IBLEMessageBroker broker)
        {
            IsSubscribed = false;

            string gattServiceName = _gattServiceInfo.Name;
            if (string.IsNullOrWhiteSpace(gattServiceName)) {
                gattServiceName = _previousGattName;
            }

            string characteristicChangedKey = broker.BuildMessageKey(gattServiceName, BLEMessageTypes.CharacteristicChanged);
            string characteristicWriteKey = broker.BuildMessageKey(gattServiceName, BLEMessageTypes.CharacteristicWrite);
            string descriptorWriteKey = broker.BuildMessageKey(gattServiceName, BLEMessageTypes.DescriptorWrite);

            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(this, characteristicChangedKey);
            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(this, characteristicWriteKey);
            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(this, descriptorWriteKey);
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.RESET_DATA_CHANNELS);
        }

        /// <summary>
        /// The checks are separate, so a notification goes to every consumer whose flag is set, in
        /// this order: CAN helper, user variable helper, engine data.
        /// </summary>
        private async Task OnCharacteristicChanged(BLECharacteristicData bcd)
        {
            if (_checkingCAN && _canHelper != null)
            {
                SystemLog.Instance.Debug($"Forward to CANHelper");
                _canHelper.OnCharacteristicChanged(bcd);
            }

            if (_readingUserVars && _userVarHelper != null)
            {
                SystemLog.Instance.Debug($"Forward to uservarhelper");
                await _userVarHelper.OnCharacteristicChanged(bcd);
            }

            if (_watchingChannels)
            {
                OnNewChannelData(bcd);
            }
        }

        /// <summary>
        /// Errors while parsing are logged and dropped, so one bad notification does not stop later
        /// ones.
        /// </summary>
        private void OnNewChannelData(BLECharacteristicData bcd)
        {
            try
            {
                _engineDataHelper.UpdateEngineData(bcd);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"EngineService.OnNewChannelData Update Engine Data msg: {ex.Message}");
            }
        }

        /// <summary>
        /// Only channel setup uses characteristic write confirmations; the other helpers receive
        /// descriptor writes only.
        /// </summary>
        private void OnCharacteristicWrite(BLECharacteristicData bcd)
        {
            if (_settingChannels)
            {
                _channelHelper.OnCharacteristicWrite(bcd);
            }
        }

        private void OnDescriptorWrite(BLECharacteristicData bcd)
        {
            if (_checkingCAN && _canHelper != null)
            {
                _canHelper.OnDescriptorWrite(bcd);
            }

            if (_readingUserVars && _userVarHelper != null)
            {
                _userVarHelper.OnDescriptorWrite(bcd);
            }

            if (_settingChannels)
            {
                _channelHelper.OnDescriptorWrite(bcd);
            }
        }

        /// <summary>
        /// Every update goes out on the general ENGINE_DATA_CHANGED key first, then on a key for
        /// its channel type. Misc has only the general message. Active engine updates also refresh
        /// the public properties and send the ActiveEngines object instead of the data list. Run
        /// time updates also check for maintenance.
        /// </summary>
        private async void EngineDataHelper_NewEngineData(object sender, EngineDataEventArgs e)
        {
            MessagingCenter.Send<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_CHANGED, e.Data);

            switch (e.Channel)
            {
                case EngineChannelType.RPM:
                    MessagingCenter.Send<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_RPM_CHANGED, e.Data);
                    break;
                case EngineChannelType.Voltage:
                    MessagingCenter.Send<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_VOLTAGE_CHANGED, e.Data);
                    break;
                case EngineChannelType.StarboardCoolantTemp:
                    MessagingCenter.Send<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_TEMP_CHANGED, e.Data);
                    break;
                case EngineChannelType.EngineRunTime:
                    MessagingCenter.Send<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_RUNTIME_CHANGED, e.Data);
                    await CheckForMaintenanceDue(e.Data);
                    break;
                case EngineChannelType.Fuel:
                    MessagingCenter.Send<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_FUEL_CHANGED, e.Data);
                    break;
                case EngineChannelType.ActiveEngines:
                    ActiveEngineCount = e.ActiveEngines.Count;
                    ActiveEngines = e.ActiveEngines;

                    MessagingCenter.Send<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED, e.ActiveEngines);
                    break;
                case EngineChannelType.OilPressure:
                    MessagingCenter.Send<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_OIL_PRESS_CHANGED, e.Data);
                    break;
                case EngineChannelType.OilTemperature:
                    MessagingCenter.Send<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_OIL_TEMP_CHANGED, e.Data);
                    break;
                case EngineChannelType.BlockPressure:
                    MessagingCenter.Send<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_BLOCK_PRESS_CHANGED, e.Data);
                    break;
                case EngineChannelType.SeawaterTemperature:
                    MessagingCenter.Send<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_SEAWATER_TEMP_CHANGED, e.Data);
                    break;
                case EngineChannelType.Misc:
                    break;
            }
        }

        public ActiveEngines GetCurrentActiveEngines()
        {
            return ActiveEngines;
        }

        private async void EngineDataHelper_RunTimeUpdated(object sender, EngineRunTimeEventArgs e)
        {
            await Task.Run(() =>
            {
                if (MaintenanceIntervalCalculator.AreAnyItemsDue(e.EngineHours, e.EngineID))
                {
                    MessagingCenter.Send<IEngineService, int>(this, EngineConstants.ENGINE_MAINTENANCE_DUE, e.EngineID);
                }
            });
        }

        /// <summary>
        /// Each engine with maintenance due gets its own message. When the user is signed in,
        /// profiles are synced once for each such engine, so two due engines cause two syncs.
        /// </summary>
        private async Task CheckForMaintenanceDue(List<EngineData> data)
        {
            await Task.Run(async () =>
            {
                foreach (EngineData egData in data)
                {
                    if (MaintenanceIntervalCalculator.AreAnyItemsDue(egData.EngineRunTime, egData.EngineID))
                    {
                        MessagingCenter.Send<IEngineService, int>(this, EngineConstants.ENGINE_MAINTENANCE_DUE, egData.EngineID);

                        if (DependencyService.Get<ICloudService>().IsUserAuthenticated)
                        {
                            ISyncService syncService = DependencyService.Get<ISyncService>();
                            await syncService.SyncBoatProfiles(false, true, new bool[] { true, false }, new Func<bool, bool, Task>[] { syncService.SyncEngines, syncService.SyncMaintenance });
                        }
                    }
                }
            });
        }

        /// <summary>
        /// _canHelper must exist, so SetupDataHelpers has to run first. The flag is set before the
        /// await so the replies are routed to the CAN helper.
        /// </summary>
        public async Task CheckCANData()
        {
            _checkingCAN = true;
            await _canHelper.CheckActiveEngines();
        }

        /// <summary>
        /// The flag stays true until the setup complete or error path clears it, and while it is
        /// true write and descriptor confirmations go to the channel helper.
        /// </summary>
        public async Task SetChannelConfigs()
        {
            SystemLog.Instance.Debug($"SETCHANNELCONFIGS : Seeting channels to TRUE");
            _settingChannels = true;
            await _channelHelper.SetupDataChannels();
        }

        /// <summary>
        /// Does nothing and leaves the flag false when the helpers are not set up yet.
        /// </summary>
        public async Task ReadAllUserVars()
        {
            if (_userVarHelper != null)
            {
                _readingUserVars = true;
                await _userVarHelper.ReadAllUserVars();
            }
        }

        public async Task ReadGeneralUserVars()
        {
            if (_userVarHelper != null)
            {
                _readingUserVars = true;
                await _userVarHelper.ReadGeneralUserVars();
            }
        }

        /// <summary>
        /// Has no null check, so it needs the helpers from Initialize.
        /// </summary>
        public void WriteToFuelOnBoard(decimal data)
        {
            _userVarHelper.WriteToFuelOnBoard(data);
        }

        /// <summary>
        /// The id is used as a list index, so it must be between 0 and the count minus 1. Returns
        /// null when the engine data helper is missing.
        /// </summary>
        public EngineData GetCurrentEngineData(int id)
        {
            return _engineDataHelper?.GetCurrentEngineData()[id];
        }

        public List<EngineData> GetCurrentEngineData()
        {
            return _engineDataHelper?.GetCurrentEngineData();
        }

        /// <summary>
        /// Does nothing when the helpers are not set up.
        /// </summary>
        public async Task ResetTotalFuelBurned()
        {
            if (_engineDataHelper != null)
            {
                await _engineDataHelper.ResetFuelBurned();
            }
        }
    }
}
