/*
 * Receives fault notifications from the device's Bluetooth fault characteristic, turns them into
 * decoded Fault records and keeps the list of currently active faults. Characteristic changes
 * arrive through the message broker subscription. Active faults are queued in _workingList and
 * drained one at a time by ProcessWorkingFaults and ProcessActiveFault. For each one, these reuse
 * a stored translation for the current profile or ask the cloud service to decode it, then add the
 * result to _activeFaults and publish NEW_FAULT_ALERT. Inactive faults remove matching entries by
 * fault key and engine position. Setup must find the GATT service before the broker registration
 * and EnableFaultAlerts can use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceData;
using VesselViewMobile.Core.DeviceData.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Faults.Models;
using VesselViewMobile.Core.Profile;
using GenericDataAccess;
using VesselViewMobile.Core.AppCenter;
using Xamarin.Forms;
using VesselViewMobile.Globalization.Resx;
using GenericDataAccess.Faults;
using VesselViewMobile.Shared.BLE.Models;
using VesselViewMobile.Core.Cloud.Models;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Core.Faults.FaultService))]

namespace VesselViewMobile.Core.Faults
{
    public class FaultService : BluetoothGattService, IFaultService
    {
        /// <summary>
        /// Set while ProcessActiveFault handles the head of _workingList; a caller that finds it
        /// set returns at once and leaves its item for the running loop to reach.
        /// </summary>
        private bool _IsProcessingFault = false;
        private ICloudService _cloud;
        private IEngineService _engine;
        private IProfileService _profileService;
        /// <summary>
        /// Decoded faults currently treated as active, at most one per fault key and engine
        /// position as enforced by CheckNewActiveFault. Created in SetupData, so it is null until
        /// the constructor finishes Setup.
        /// </summary>
        private List<Fault> _activeFaults;
        /// <summary>
        /// Raw faults waiting to be processed, handled in arrival order from index 0. An item
        /// leaves the list once ProcessActiveFault is done with it, whether it succeeded, threw, or
        /// its engine was inactive.
        /// </summary>
        private List<IFault> _workingList;
        private IDataObjectFactory _dataObjectFactory;
        private IRepositoryHelper _helper;
        /// <summary>
        /// Name matched against the device data GATT profile to find this service's description.
        /// </summary>
        private string SERVICE_NAME = "Fault Service";

        public bool HasActiveFaults
        {
            get
            {
                if (_activeFaults != null && _activeFaults.Count > 0)
                    return true;

                return false;
            }
        }

        public bool IsServiceOn { get; set; }

        /// <summary>
        /// Dependencies are resolved through the Xamarin.Forms DependencyService before Setup runs,
        /// since Setup and the handlers it registers use them.
        /// </summary>
        public FaultService()
        {
            IsServiceOn = false;

            _cloud = Xamarin.Forms.DependencyService.Get<ICloudService>();
            _engine = Xamarin.Forms.DependencyService.Get<IEngineService>();
			_profileService = DependencyService.Get<IProfileService>();
            _dataObjectFactory = DependencyService.Get<IDataObjectFactory>();
            _helper = DependencyService.Get<IRepositoryHelper>();

            SystemLog.Instance.Debug("***Fault Service Starting");
			Setup();
        }

        /// <summary>
        /// InitializeService runs first because RegisterWithBroker reads _gattServiceInfo.Name to
        /// build its message key; SetupData creates the two lists afterwards, still inside the
        /// constructor.
        /// </summary>
        private void Setup()
        {
            InitializeService();

            // A START_FAULT_SERVICE message sent by an IFaultService carries a flag: true switches
            // IsServiceOn on and also turns characteristic notifications on, while false only
            // turns notifications off and leaves IsServiceOn unchanged.
            MessagingCenter.Subscribe<IFaultService, bool>(this, FaultConstants.START_FAULT_SERVICE, (sender, args) =>
            {
                OnFaultServiceStart(args);
            });
            RegisterWithBroker();
            SetupData();
        }

        /// <summary>
        /// Re-decodes every active fault when the user is authenticated. The list is snapshotted
        /// with ToArray because each entry is removed from _activeFaults inside the loop; each
        /// one's original BaseFault is then staged again with isRefreshing true, which suppresses
        /// new alerts.
        /// </summary>
        public async Task RefreshFaultData()
        {
            if (_cloud.IsUserAuthenticated == false)
            {
                return; 
            }
            var faults = _activeFaults.ToArray();
            if (faults != null && faults.Length > 0)
            {
                foreach (var f in faults)
                {
                    RemoveActiveFault(f);
                    var baseFault = f.Base;
                    await StageFault(baseFault, true);
                }
            };
            // Runs even when no fault was active, so anything already queued is still drained in
            // refresh mode.
            await ProcessWorkingFaults(true);
        }

        private void OnFaultServiceStart(bool args)
        {
            if (args)
                IsServiceOn = true;
            // Fault alerts were turned off while connecting (BLEService.AssumeBondedDeviceFix).
            EnableFaultAlerts(args);
        }


        private void InitializeService()
        {
            // Takes the first service in the GATT profile whose name equals SERVICE_NAME; if none
            // matches, neither _gattServiceInfo nor _initialized is assigned here.
            var svc = Xamarin.Forms.DependencyService.Get<IDeviceDataService>().GetGattProfile().Service.Where(s => s.Name == SERVICE_NAME).FirstOrDefault();

            if (svc != null)
            {
                _gattServiceInfo = svc;
                _initialized = true;
            }
        }

        private void RegisterWithBroker()
        {
            // When no broker is registered nothing is subscribed, and fault characteristic changes
            // do not reach OnCharacteristicChanged from this class.
            var broker = Xamarin.Forms.DependencyService.Get<IBLEMessageBroker>();
            if (broker != null)
            {
                broker.RegisterService(_gattServiceInfo);
                MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>(this, broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicChanged), async (sender, arg) =>
                {
                    await OnCharacteristicChanged(arg);
                });
            }
        }

        private void SetupData()
        {
            _activeFaults = new List<Fault>();
            _workingList = new List<IFault>();
        }

        /// <summary>
        /// Parses the raw characteristic bytes with FaultFactory once BluetoothHelper.CheckData
        /// accepts them, stamps the fault with the local receive time, and routes it: active faults
        /// are queued for decoding, inactive ones clear any matching active entry. Parse or
        /// processing errors are logged and not rethrown.
        /// </summary>
        private async Task OnCharacteristicChanged(BLECharacteristicData bcd)
        {
            SystemLog.Instance.Debug("got fault characteristic ");
            if (BluetoothHelper.CheckData(bcd))
            {
                try
                {
                    var fault = FaultFactory.GetFault(bcd.Data);

                    var faultId = fault.FaultId;

                    fault.TimeStamp = DateTime.Now;

                    if (fault.IsActive)
                    {
                        await StageFault(fault);
                    }
                    else
                    {
                        ClearActiveFault(fault);
                    }
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error($"FaultService.OnCharacteristicChanged msg: {ex.Message}");
                }
            }
        }


        /// <summary>
        /// Appends to the queue and tries to start draining; if a drain is already running this
        /// returns right away and the new item waits its turn.
        /// </summary>
        private Task StageFault(IFault fault, bool isRefreshing = false)
        {
            _workingList.Add(fault);
            return ProcessWorkingFaults(isRefreshing);
        }

        /// <summary>
        /// Starts ProcessActiveFault on the head item only when no item is being processed.
        /// ProcessActiveFault calls back here after removing its item, so the list drains one fault
        /// at a time until it is empty. The flag is set before ProcessActiveFault's first await, so
        /// a call arriving during a cloud decode finds it set.
        /// </summary>
        private async Task ProcessWorkingFaults(bool isRefresh = false)
        {
            //if we are already processing then we dont need to do anything
            if (!_IsProcessingFault)
            {
                if (_workingList != null && _workingList.Count > 0) //then process the working list
                {
                    await ProcessActiveFault(_workingList[0], isRefresh);  //process working
                }
            }
            else //just return and the running task will tell us to process more if we have things in the working list
            {
                return;
            }
        }

        /// <summary>
        /// Will process an active fault for decoding
        /// </summary>
        /// <param name="fault"></param>
        /// <param name="isRefreshing">Whether the fault is in the process of refreshing</param>
        /// <returns></returns>
        private async Task ProcessActiveFault(IFault fault, bool isRefreshing = false)
        {
            _IsProcessingFault = true;

            // Wraps the raw fault to compute its FaultKey and engine position, which drive the
            // stored-record lookup and the refresh removal.
            var newFault = new Fault(fault);

            if (isRefreshing)
            {
                _activeFaults.Remove(newFault);
            }
            SystemLog.Instance.Debug($"Add Active Fault {fault.FaultId.ToString()}");
            // Faults for an engine that is not currently reported active are dropped from the
            // queue without being decoded or alerted.
            var engineActive = EngineIsActive(fault.Position);
            if (engineActive)
            {
                try
                {
                    Fault f = null;
                    bool valid = true;
                    var currentProfile = DependencyService.Get<IProfileService>().Current.Id;
                    var previousFault = _helper.GetFault(currentProfile, newFault.FaultKey, newFault.EnginePosition);
                    // A stored record that is already translated, or that is blocked, is reused
                    // without a cloud call. Blocked faults stop here: they are neither added to
                    // _activeFaults nor alerted.
                    if (previousFault != null && (previousFault.IsTranslationComplete || previousFault.IsBlocked))
                    {
                        f = new Fault(fault, previousFault);
                        if (!previousFault.IsBlocked)
                        {
                            AddActiveFault(f);
                            if (!isRefreshing)
                                SendFaultAlert(fault);
                        }
                    }
                    else
                    {
                        // Only legacy faults need a software version for decoding; universal
                        // faults are decoded with an empty version. A legacy fault with no known
                        // version is not sent to the cloud. It gets a placeholder whose action
                        // text reports an invalid software version and which is marked as not
                        // translated.
                        string softwareVersion = string.Empty;
                        if (fault.FaultType == FaultType.Legacy)
                        {
                            softwareVersion = FaultHelper.GetSoftwareVersionForFault(fault);
                            valid = string.IsNullOrEmpty(softwareVersion) ? false : true;
                        }
                        if (valid)
                            f = await _cloud.DecodeFault(fault, softwareVersion);
                        else
                        {
                            f = new Fault(fault, new DecodeFaultResponse
                            {
                                Action = AppResources.InvalidSoftwareVersion
                            },
                            false);

                            var analyticsParams = new System.Collections.Generic.Dictionary<string, string>()
                            {
                                { "Software Version", softwareVersion },
                            };
                            MetricsManager.TrackEvent(eEventCategory.Faults, "Invalid Software Version", analyticsParams);
                        }

                        // During a refresh the fault is re-added but no alert is sent, so
                        // refreshed faults do not notify again.
                        AddActiveFault(f, isRefreshing);
                        if (!isRefreshing)
                        {
                            SendFaultAlert(fault);
                        }
                    }
                    _IsProcessingFault = false;
                    // Reached only on success. On an exception the fault is taken off the queue in
                    // the catch below, so later faults still run.
                    _workingList.Remove(fault);
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error($"FaultService.ProcessActiveFault msg: {ex.Message}");
                    _IsProcessingFault = false;
                    _workingList.Remove(fault);
                }
                // Moves on to the next queued fault once this one is off the list.
                await ProcessWorkingFaults(isRefreshing);
            }
            else
            {
                _IsProcessingFault = false;
                _workingList.Remove(fault);
                await ProcessWorkingFaults(isRefreshing);
            }
        }

        /// <summary>
        /// Maps the fault's position to the matching flag from the engine service's current active
        /// engines; any position other than Engine1 to Engine4 counts as inactive.
        /// </summary>
        private bool EngineIsActive(Models.Engine position)
        {
            var engines = _engine.GetCurrentActiveEngines();
            if (position == Models.Engine.Engine1)
                return engines.Engine1;
            else if (position == Models.Engine.Engine2)
                return engines.Engine2;
            else if (position == Models.Engine.Engine3)
                return engines.Engine3;
            else if (position == Models.Engine.Engine4)
                return engines.Engine4;

            return false;
        }

        /// <summary>
        /// Removes every active entry matching the fault's key and engine, then publishes
        /// NEW_FAULT_ALERT with the inactive fault and, when signed in, triggers a fault sync.
        /// </summary>
        private void ClearActiveFault(IFault fault)
        {
            SystemLog.Instance.Debug($"Remove Active Fault {fault.FaultId.ToString()}");
            RemoveActiveFault(fault);
            SendFaultAlert(fault);
        }

        /// <summary>
        /// Matches on EnginePosition, copying matches with ToList first so removal does not disturb
        /// the query. The engine's notification is cancelled only when the list had entries;
        /// engineId is cast directly to NotificationId.
        /// </summary>
        public void ClearActiveFaultsByEngine(int engineId)
        {
            if (_activeFaults != null && _activeFaults.Count > 0)
            {
                foreach (var af in _activeFaults.Where(x => x.EnginePosition == engineId).ToList())
                {
                    RemoveActiveFault(af);
                }

                DependencyService.Get<INotify>().CancelNotification((NotificationId)engineId);
            }
        }

        /// <summary>
        /// Adds the fault only if no entry with the same key and engine position exists, then logs
        /// it and passes it to the profile service. Duplicate detection rests on
        /// CheckNewActiveFault, since Contains uses Fault's default reference equality.
        /// </summary>
        private void AddActiveFault(Fault fault, bool isRefreshing = false)
        {
            bool isNew = CheckNewActiveFault(fault);

            if (_activeFaults != null && !_activeFaults.Contains(fault) && isNew)
            {
                _activeFaults.Add(fault);
                SystemLog.Instance.Info(
                    $"AddActiveFault Engine[{fault.EnginePosition}] key[{fault.FaultKey}] SWVersion[{fault.SoftwareVersion ?? string.Empty}] InputDate[{fault.TimeStamp}]");

                _profileService.AddFault(fault);
            }
        }

        /// <summary>
		/// Determines whether the fault is a new active fault
        /// </summary>
        private bool CheckNewActiveFault(Fault fault)
        {
            var faultKey = fault.FaultKey;
            var engineId = fault.EnginePosition;
            var prev = _activeFaults.Where(x => x.FaultKey == faultKey && x.EnginePosition == engineId).ToList();

                return prev.Count <= 0;
        }

        /// <summary>
        /// Collects all entries with the same key and engine position first and removes them
        /// afterwards, because removing from a List while enumerating it throws.
        /// </summary>
        private void RemoveActiveFault(Fault fault)
        {
            var engineId = fault.EnginePosition;
            if (_activeFaults != null && _activeFaults.Count > 0)
            {
                var toRemove = new List<Fault>();
                foreach (var af in _activeFaults)
                {
                    if (af.FaultKey == fault.FaultKey && af.EnginePosition == engineId)
                    {
                        toRemove.Add(af);
                    }
                }

                foreach (var rm in toRemove)
                {
                    _activeFaults.Remove(rm);
                }
            }
        }

        /// <summary>
        /// Same removal for a raw fault: the key comes from GetFaultKey and the engine id from
        /// FaultHelper, matching how the Fault constructor derives them.
        /// </summary>
        private void RemoveActiveFault(IFault fault)
        {
            var engineId = FaultHelper.GetFaultEngineIdByPosition(fault.Position);
            var faultKey = GetFaultKey(fault);
            if (_activeFaults != null && _activeFaults.Count > 0)
            {
                var toRemove = new List<Fault>();
                foreach (var af in _activeFaults)
                {
                    if (af.FaultKey == faultKey && af.EnginePosition == engineId)
                    {
                        toRemove.Add(af);
                    }
                }

                foreach (var rm in toRemove)
                {
                    _activeFaults.Remove(rm);
                }
            }
        }


		/// <summary>
		/// Public removal by key and engine position, with the same two-pass removal; does nothing
		/// when the list is empty.
		/// </summary>
		public void RemoveActiveFault(string faultKey, int enginePosition)
		{
			if (_activeFaults != null && _activeFaults.Count > 0)
			{
				var toRemove = new List<Fault>();
				foreach (var af in _activeFaults)
				{
					if(af.FaultKey == faultKey && af.EnginePosition == enginePosition)
					{
						toRemove.Add(af);
					}
				}

				foreach (var rm in toRemove)
				{
					_activeFaults.Remove(rm);
				}
			}
		}

        /// <summary>
        /// Builds the key used to match faults across the active list and stored records. It is
        /// FaultId with a -Legacy suffix for any non-universal fault, or FaultId and FailureTypeId
        /// for universal ones. For example, FaultId 512 gives 512-Legacy, while a universal fault
        /// with FaultId 512 and FailureTypeId 3 gives 512-3. A fault typed Universal must be a
        /// UniversalFault, or the cast throws.
        /// </summary>
        public string GetFaultKey(IFault fault)
        {
            var faultKey = $"{fault.FaultId.ToString()}-Legacy";
            if (fault.FaultType == FaultType.Universal)
            {
                var f = (UniversalFault)fault;
                faultKey = fault.FaultId.ToString() + $"-{f.FailureTypeId.ToString()}";
            }

            return faultKey;
        }

        /// <summary>
        /// Publishes NEW_FAULT_ALERT with the raw fault, then, for an authenticated user, starts a
        /// boat profile sync that includes faults. An exception from either step is logged and not
        /// rethrown.
        /// </summary>
        private void SendFaultAlert(IFault fault)
        {
            try
            {
                MessagingCenter.Send<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT, fault);
                if (_cloud.IsUserAuthenticated)
                {
                    var sync = DependencyService.Get<ISyncService>();
                    sync.SyncBoatProfiles(false, true, new[] { false }, sync.SyncFaults);
                }
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"FaultService.SendFaultAlert msg: {ex.Message}");
            }
        }

        /// <summary>
        /// Asks the BLE service to turn notifications on or off for this service's first
        /// characteristic, using the descriptor UUID from the base class. It depends on
        /// InitializeService having found the GATT service.
        /// </summary>
        public void EnableFaultAlerts(bool notify)
        {
            BLECharacteristicInfo bci = new BLECharacteristicInfo();
            bci.ServiceUUID = _gattServiceInfo.Uuid;
            bci.CharacteristicUUID = _gattServiceInfo.Characteristics[0].Uuid; //bit of an assumption but should work since it only has one Fault characteristic at this time
            bci.DescriptorUUID = _characteristicDescriptorUUID;
            bci.Notify = notify;

            DependencyService.Get<IBLEService>().SetCharacteristicNotification(bci, true);
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers alter this service's
        /// state.
        /// </summary>
        public List<Fault> GetActiveFaults()
        {
            return _activeFaults;
        }

        /// <summary>
        /// Returns a new list holding only the entries for that engine that are flagged active.
        /// </summary>
        public List<Fault> GetActiveFaultsByEngineId(int enginePosition)
        {
            return _activeFaults.Where(x => x.EnginePosition == enginePosition && x.IsActive == true).ToList();
        }

        /// <summary>
        /// When any faults are held, this only answers for the engine and leaves notifications
        /// alone; only an empty list cancels the engine's notification before returning false.
        /// </summary>
        public bool CheckActiveFaultsByEngineId(int enginePosition)
        {
            if (_activeFaults != null && _activeFaults.Count > 0)
            {
                return _activeFaults.Any(x => x.EnginePosition == enginePosition && x.IsActive == true);
            }

            var notification = DependencyService.Get<INotify>();
            notification.CancelNotification((NotificationId)enginePosition);//not a fault so clear the notification if active

            return false;
        }

        /// <summary>
        /// Looks up the stored record for the current profile, whose id is null when there is no
        /// current profile. A missing record counts as not silenced.
        /// </summary>
        public bool CheckFaultIgnored(string key, int enginePosition)
        {
            var bid = DependencyService.Get<IProfileService>().Current?.Id;
            var fault = _helper.GetFault(bid, key, enginePosition);
            return fault != null && fault.IsSilenced;
        }

        /// <summary>
        /// Same lookup as CheckFaultIgnored; a missing record counts as not blocked.
        /// </summary>
        public bool CheckFaultBlocked(string key, int enginePosition)
        {
            var bid = DependencyService.Get<IProfileService>().Current?.Id;
            var fault = _helper.GetFault(bid, key, enginePosition);
            return fault != null && fault.IsBlocked;
        }

        /// <summary>
        /// Empties the active list and cancels the notifications for all four engines.
        /// </summary>
        public void ClearAllActiveFaults()
        {
            _activeFaults.Clear();
            var notification = DependencyService.Get<INotify>();
            notification.CancelNotification(NotificationId.Eng1Fault);
            notification.CancelNotification(NotificationId.Eng2Fault);
            notification.CancelNotification(NotificationId.Eng3Fault);
            notification.CancelNotification(NotificationId.Eng4Fault);
        }
    }
}
