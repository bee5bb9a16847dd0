/*
 * Reads the identifying data of a connected wireless module over a BLE GATT service, compares it
 * with the data stored in the current profile, saves it when a compared field differs, then
 * announces completion. Setup finds the service in the GATT profile, subscribes to the broker's
 * characteristic-changed and descriptor-write messages, and builds the command list by matching
 * IModuleData property names to "Get" commands. VerifyModuleIDData acts as a state machine whose
 * steps set _state and call it again: read, load record, compare, update, complete. Reading is
 * driven by answers: each command is sent, its answer arrives through OnCharacteristicChanged, and
 * a complete answer moves to the next command, while a three-second timer resends a silent one.
 * One-off commands such as broadcast on/off, factory reset and page configuration go through the
 * same ExecuteModuleCommand path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

using GenericDataAccess;

using VesselViewMobile.Shared;
using VesselViewMobile.Shared.Data.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Shared.BLE.Models;
using VesselViewMobile.Core.DeviceData;
using VesselViewMobile.Core.DeviceData.Models;
using Microsoft.AppCenter.Crashes;

[assembly: Dependency(typeof(VesselViewMobile.Core.Module.ModuleService))]

namespace VesselViewMobile.Core.Module
{
    /// <summary>
    /// Registered with Xamarin's DependencyService by the assembly attribute above, so callers
    /// obtain it through DependencyService.Get.
    /// </summary>
    public class ModuleService : BluetoothGattService, IModuleService
    {
        #region Properties
        private IBLEService _bleService;
        /// <summary>
        /// Must equal the Name of a service in the device's GATT profile, or InitializeService
        /// leaves the service uninitialized.
        /// </summary>
        private string SERVICE_NAME = "Module Service";
        private GenericDataAccess.Profile.IModuleData _moduleData;
        /// <summary>
        /// Record taken from the current profile and compared field by field with the freshly read
        /// _moduleData.
        /// </summary>
        private GenericDataAccess.Profile.IModuleData _moduleDataOld;
        public GenericDataAccess.Profile.IModuleData ConnectedModule { get { return _moduleData; } }
        private ModuleStates _state;
        private bool _updateData;
        private bool _moduleDataRead;
        /// <summary>
        /// While true, the next command only enables notifications instead of writing; the write
        /// follows once the descriptor write is reported.
        /// </summary>
        private bool _setNotificaticationIndicate = true;
        private List<ModuleCommands> _commandList;
        private ModuleCommands _currentCommand;
        private BLECharacteristicInfo _currentCommandBCI;
        private bool _readingCommands;
        private int _currentCommandIndex;
        private bool _currentCommandSet;
        /// <summary>
        /// Counts sends of the current command; reset to zero when an answer completes or when
        /// retries are abandoned.
        /// </summary>
        private int _tryCount;
        /// <summary>
        /// Set for commands whose answer can span several notifications; AddToCommand clears it
        /// once the answer is complete.
        /// </summary>
        private bool _commandMultiple;
        /// <summary>
        /// Set once the command bytes are written, so notifications arriving before the write are
        /// not taken as answers.
        /// </summary>
        private bool _didWrite;
        private CancellationTokenSource _waitCancelToken;
        private bool _broadcastOnSuccess;
        /// <summary>
        /// Counts repeated broadcast-on attempts and is shared across the recursive calls of
        /// TurnOnBroadCasting.
        /// </summary>
        private int _reBroadcast;
        public List<uint> DefaultItems { get; set; }
        #endregion

        #region SetUp

        public ModuleService() { }

        /// <summary>
        /// Must run before reading: it resets the notification and broadcast flags, finds the GATT
        /// service, subscribes to broker messages, rebuilds the command list, empties DefaultItems
        /// and rewinds the state machine to its first step.
        /// </summary>
        public void Setup()
        {
            _gattServiceInfo = null;
            _initialized = false;
            _setNotificaticationIndicate = true;
            _broadcastOnSuccess = false;
            InitializeService();
            RegisterWithBroker();
            _commandList = BuildCommandList();
            _state = ModuleStates.ReadModuleData;
            DefaultItems = new List<uint>();
        }

        private void InitializeService()
        {
            var gpc = DependencyService.Get<IDeviceDataService>().GetGattProfile();
            var service = gpc.Service.Where(s => s.Name == SERVICE_NAME).FirstOrDefault();
            if(service != null)
            {
                _gattServiceInfo = service;
                _initialized = true;
            }
        }

        private void RegisterWithBroker()
        {
            var broker = DependencyService.Get<IBLEMessageBroker>();
            if(broker != null)
            {
                broker.RegisterService(_gattServiceInfo);
                // Removing earlier subscriptions first keeps a repeated Setup from delivering each
                // message to this instance twice.
                UnsubscribeFromMessages(broker);
                MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>(this, broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicChanged), async (sender, arg) =>
                {
                    await OnCharacteristicChanged(arg);
                });
                MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>(this, broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.DescriptorWrite), (sender, arg) =>
                {
                    OnDescriptorWrite(arg);
                });
            }
        }

        private void UnsubscribeFromMessages(IBLEMessageBroker broker)
        {
            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(this, broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicChanged));
            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(this, broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.DescriptorWrite));
        }

        /// <summary>
        /// For each property declared on IModuleData, adds the ModuleCommands value named "Get"
        /// plus that property's name, if one exists; for example a property RadioModel maps to
        /// GetRadioModel. The list follows reflection's property order, which is the order commands
        /// are read in.
        /// </summary>
        private List<ModuleCommands> BuildCommandList()
        {
            List<ModuleCommands> returnList = new List<ModuleCommands>();
            var type = typeof(GenericDataAccess.Profile.IModuleData);
            var typInfo = type.GetTypeInfo();
            var members = typInfo.DeclaredProperties;
            foreach (var member in members)
            {
                var name = member.Name;
                var com = "Get" + name;
                foreach (var c in Enum.GetValues(typeof(ModuleCommands)))
                {
                    if(string.Equals(com, c.ToString()))
                    {
                        returnList.Add((ModuleCommands)c);
                        break;
                    }
                }   
            }

            return returnList;
        }
        #endregion

        #region Data
        /// <summary>
        /// Runs the step for the current _state; every step after reading sets the next state and
        /// calls back in, so one call at ReadModuleRecord runs straight through to the completion
        /// message.
        /// </summary>
        public async Task VerifyModuleIDData()
        {
            switch (_state)
            {
                case ModuleStates.ReadModuleData:
                {
                    await GetModuleIDData();
                    break;
                }

                case ModuleStates.ReadModuleRecord:
                {
                    await ReadDBRecord();
                    break;
                }

                case ModuleStates.VerifyModuleData:
                {
                    await VerifyRecordData();
                    break;
                }

                case ModuleStates.UpdateModuleData:
                {
                    await UpdateModuleData();
                    break;
                }
                case ModuleStates.Completed:
                {
                    SendCompleteMessage();
                    break;
                }
            }
        }

        public async Task GetModuleIDData()
        {
            // BEG READ BLE DATA
            _moduleData = DependencyService.Get<IDataObjectFactory>().CreateModuleData();
            _waitCancelToken = new CancellationTokenSource();
            _readingCommands = true;
            _currentCommandIndex = 0;
            
            _setNotificaticationIndicate = true;
            // Returns after the first command's three-second wait; later commands are sent from
            // the notification handler as answers arrive.
            await ReadNextCommand(); // START LOOP OF MESSAGES

            // END READ BLE DATA
        }


        private async Task ReadNextCommand()
        {
            // Passing the last index means every command answered, so the read is marked
            // successful and the state moves on to loading the stored record.
            if (_currentCommandIndex < _commandList.Count)
            {
                _currentCommand = _commandList[_currentCommandIndex];
                _currentCommandSet = false;
                CheckForMultipleMessage();
                // Counts this send toward the three-attempt limit checked in WaitForCommand.
                _tryCount++;
                SetToReadCurrentCommand();
                await WaitForCommand(_currentCommandIndex, _waitCancelToken.Token);
            }
            else
            {
                _readingCommands = false;
                _moduleDataRead = true;
                _state = ModuleStates.ReadModuleRecord;
                await VerifyModuleIDData();
            }
        }

        private void CheckForMultipleMessage()
        {
            switch (_currentCommand)
            {
                case ModuleCommands.GetWirelessModuleSoftwareID:
                case ModuleCommands.GetWirelessModuleCalibrationID:
                case ModuleCommands.GetRadioModel:
                case ModuleCommands.DownloadFaultLog:
                case ModuleCommands.DownloadStartLog:
                case ModuleCommands.DownloadTripLogA:
                case ModuleCommands.DownloadTripLogB:
                case ModuleCommands.GetWirelessModuleSerialNumber:
                {
                    _commandMultiple = true;
                    break;
                }
                default:
                {
                    _commandMultiple = false;
                    break;
                }
            }
        }

        private void SetToReadCurrentCommand()
        {
            ExecuteModuleCommand(_currentCommand, null, null);
        }

        /// <summary>
        /// After three seconds, acts only if reading is still active, no answer has set the
        /// command, and the index has not moved since this wait began, so an old timer cannot act
        /// on a later command. Since _tryCount rises before each send, sends one and two are
        /// followed by a resend; after the third silent send reading is abandoned, _moduleDataRead
        /// is false, and the machine jumps to Completed, skipping the record steps.
        /// </summary>
        private async Task WaitForCommand(int currentIndex, CancellationToken token)
        {
            var temptoken = token.IsCancellationRequested;
            int start = currentIndex;
            await Task.Delay(3000);
            if(_readingCommands && !_currentCommandSet && _currentCommandIndex == start)
            {
                if(_tryCount < 3)
                {
                    string failedItem = "***TIMEOUT*** RETRYING ++ ***" + _currentCommand.ToString() + "***";
                    VesselViewMobile.Core.DeviceInfo.SystemLog.Instance.Info(failedItem);
                    await ReadNextCommand();
                } else {
                _tryCount = 0;
                _readingCommands = false;
                _moduleDataRead = false;
                _state = ModuleStates.Completed;
                await VerifyModuleIDData();
                }
            }
        }

        /// <summary>
        /// During a broadcast command, a three-byte notification whose third byte is 1 records
        /// success for TurnOnBroadCasting to check after its delay; any other notification records
        /// failure.
        /// </summary>
        private async Task OnCharacteristicChanged(BLECharacteristicData bcd)
        {
            if(_currentCommand == ModuleCommands.BroadcastData)
            {
                if(bcd.Data != null && bcd.Data.Length == 3 && bcd.Data[2] == 1)
                {
                    _broadcastOnSuccess = true;
                }
                else
                {
                    _broadcastOnSuccess = false;
                }
            } 
            else   
            {
                // Reset, application-type and factory-reset commands are excluded, so their
                // replies are never stored as module data.
                if (_readingCommands && _didWrite && _currentCommand != ModuleCommands.TripLogAReset && _currentCommand != ModuleCommands.SetApplicationType && _currentCommand != ModuleCommands.FactoryReset)
                {
                await UpdateCurrentCommand(bcd);
                }
            }    
        }

        private async Task UpdateCurrentCommand(BLECharacteristicData bcd)
        {
            // Because && binds before ||, page data is taken when the second byte is 40 on a
            // single-message command, or for any ReadPageChannelIDs notification; new items are
            // added to DefaultItems without duplicates and the current command does not advance.
            if (bcd.Data[1] == 40 && !_commandMultiple || _currentCommand == ModuleCommands.ReadPageChannelIDs)
            {
                var defaultItems = ModuleDataHelper.GetDefaultPageData(bcd.Data);
                if (defaultItems != null && defaultItems.Any())
                {
                    foreach (uint item in defaultItems)
                    {
                        if (!DefaultItems.Contains(item))
                        {
                            VesselViewMobile.Core.DeviceInfo.SystemLog.Instance.Debug("***********Inside TEMP DATA ITEM:" + item.ToString());                                               
                            DefaultItems.Add(item);
                        }
                    }
                }
                return;
            }
            else if (bcd.Data[1] == 31 && !_commandMultiple)
            {
                // there are sometimes multiple 31 messages out ot save 
                return;
            }        

            await AddToCommand(bcd);
            // Multi-message commands advance only on their final part, because AddToCommand clears
            // _commandMultiple before this check.
            if (!_commandMultiple)
            {
                _didWrite = false;
                _currentCommandIndex++;
                _currentCommandSet = true;
                _tryCount = 0;
                await ReadNextCommand();
            }
        }

       

        /// <summary>
        /// When ModuleDataHelper.ProcessCommand returns "more", nothing is stored and the command
        /// does not advance.
        /// </summary>
        private async Task AddToCommand(BLECharacteristicData bcd)
        {
            string temp = ModuleDataHelper.ProcessCommand(bcd);
            if (!string.Equals(temp ,"more"))
            {
                _waitCancelToken?.Cancel();

                // let's print all the stuff below
                VesselViewMobile.Core.DeviceInfo.SystemLog.Instance.Info("ModuleService " + _currentCommand.ToString() + " = [" + temp + "]");
                
                if(_commandMultiple)
                {
                    _commandMultiple = false;
                    await Task.Delay(100);
                }
  
                UpdateModuleData(temp);
            }
        }

        /// <summary>
        /// Stores the answer in the IModuleData property named by the command with "Get" removed,
        /// so GetRadioModel sets RadioModel; a command with no matching property stores nothing.
        /// </summary>
        private void UpdateModuleData(string data)
        {
            var com = _currentCommand.ToString();
            com = com.Replace("Get", "");
            var me = typeof(GenericDataAccess.Profile.IModuleData).GetTypeInfo().DeclaredProperties.Where(item => item.Name == com).FirstOrDefault();
            if(me != null)
            {
                me.SetValue(_moduleData, data);
            }
        }
       
        /// <summary>
        /// The descriptor write confirms notifications are enabled on the command characteristic,
        /// and only then is the pending command written, completing its first send.
        /// </summary>
        private void OnDescriptorWrite(BLECharacteristicData bcd)
        {
            if(_currentCommandBCI != null && string.Equals(bcd.UUID, _currentCommandBCI.CharacteristicUUID) && _readingCommands)
            {
                WriteCurrentCommand();
            }
        }
        
        private void WriteCurrentCommand()
        {
            if(_currentCommandBCI != null)
            {
                _bleService.WriteCharacteristic(_currentCommandBCI);
                _didWrite = true;
            }
        }

        /// <summary>
        /// With no stored record an empty one is created, so the comparison still runs against it.
        /// </summary>
        private Task ReadDBRecord()
        {
            _moduleDataOld = DependencyService.Get<IProfileService>().Current.ModuleData;
            if(_moduleDataOld == null)
            {
                _moduleDataOld = DependencyService.Get<IDataObjectFactory>().CreateModuleData();
            }
            _state = ModuleStates.VerifyModuleData;
            return VerifyModuleIDData();
        }

        /// <summary>
        /// _updateData becomes true at the first differing value among the eight compared fields;
        /// later comparisons are skipped once it is set.
        /// </summary>
        private Task VerifyRecordData()
        {
            if(_moduleDataOld != null)
            {
                if(!_updateData && _moduleData.WirelessModuleSerialNumber != _moduleDataOld.WirelessModuleSerialNumber)
                {
                    _updateData = true;
                }

                if(!_updateData && _moduleData.WirelessModuleHardwareVersion != _moduleDataOld.WirelessModuleHardwareVersion)
                {
                    _updateData = true;
                }

                if(!_updateData && _moduleData.MainAppVersion != _moduleDataOld.MainAppVersion)
                {
                    _updateData = true;
                }

                if (!_updateData && _moduleData.BootloaderVersion != _moduleDataOld.BootloaderVersion)
                {
                    _updateData = true;
                }

                if (!_updateData && _moduleData.WirelessModuleSoftwareID != _moduleDataOld.WirelessModuleSoftwareID)
                {
                    _updateData = true;
                }

                if (!_updateData && _moduleData.WirelessModuleCalibrationID != _moduleDataOld.WirelessModuleCalibrationID)
                {
                    _updateData = true;
                }

                if (!_updateData && _moduleData.RadioModel != _moduleDataOld.RadioModel)
                {
                    _updateData = true;
                }

                if (!_updateData && _moduleData.RadioVersion != _moduleDataOld.RadioVersion)
                {
                    _updateData = true;
                }

               

            } 
            else // WE DONT HAVE A RECORD UPDATE
            {
                _updateData = true;
            }

            _state = ModuleStates.UpdateModuleData;
            return VerifyModuleIDData();
        }

        /// <summary>
        /// Saves the newly read data to the profile only when a difference was found; a save
        /// failure is logged and the machine still completes.
        /// </summary>
        private Task UpdateModuleData()
        {
            if(_updateData)
            {
                try
                {
                    DependencyService.Get<IProfileService>().SetModuleData(_moduleData);
                    VesselViewMobile.Core.DeviceInfo.SystemLog.Instance.Info("ModuleData Updated");

                }
                catch (Exception e)
                {
                    VesselViewMobile.Core.DeviceInfo.SystemLog.Instance.Error("ModuleService.UpdateModuleData : " + e.Message);
                }
               
            }

            _state = ModuleStates.Completed;
            return VerifyModuleIDData();
        }

        private void SendCompleteMessage()
        {
            // The payload is "True" when every command was answered and "False" when reading was
            // abandoned after timeouts.
            MessagingCenter.Send<IModuleService, string>(this, ModuleConstants.MODULE_VERIFY_ID_COMPLETE, _moduleDataRead.ToString());
        }

        #endregion

        #region Commands
        /// <summary>
        /// Builds the payload as the command byte followed by each given optional byte in order,
        /// then c5 as four bytes in the platform's byte order; for example GetDefaultPageConfig(2,
        /// 5) sends the ReadPageChannelIDs byte, then 2, 5 and 1. The command targets the service's
        /// first characteristic with notification on.
        /// </summary>
        public void ExecuteModuleCommand(ModuleCommands command, byte? c1, byte? c2, byte? c4 = null, uint? c5 = null)
        {
            List<byte> data = new List<byte>();
            byte comByte = Convert.ToByte(command);
            data.Add(comByte);
            
            if(c1.HasValue)
            {
                data.Add((byte)c1.Value);
            }

            if (c2.HasValue)
            {
                data.Add((byte)c2.Value);
            }

            if(c4.HasValue)
            {
                data.Add((byte)c4.Value);
            }

            if (c5.HasValue)
            {
                data.AddRange(BitConverter.GetBytes(c5.Value));
            }

            var bci = new BLECharacteristicInfo();
            bci.ServiceUUID = _gattServiceInfo.Uuid;
            bci.CharacteristicUUID = _gattServiceInfo.Characteristics[0].Uuid;
            bci.DescriptorUUID = _characteristicDescriptorUUID;
            bci.Data = data.ToArray();
            bci.DescriptorUUID = _characteristicDescriptorUUID;
            bci.Notify = true;

            _currentCommand = command;
            _currentCommandBCI = bci;
            _readingCommands = true;
            // The first command after Setup or GetModuleIDData only enables notifications and
            // OnDescriptorWrite writes it later; following commands are written directly.
            if (_setNotificaticationIndicate)
            {
                _bleService = DependencyService.Get<IBLEService>();
                _bleService.SetCharacteristicNotification(bci, true);
                _setNotificaticationIndicate = false;
            }
            else
            {
                WriteCurrentCommand();
            }
           
        }

        /// <summary>
        /// Sends broadcast-on and, after 500 ms, checks whether the notification handler recorded
        /// success. On failure it calls itself again while _reBroadcast is below 3, so starting
        /// from zero there are up to four sends; if all fail it reports the error, disconnects and
        /// reconnects to the same device address.
        /// </summary>
        public async Task TurnOnBroadCasting()
        {
            _broadcastOnSuccess = false;
            VesselViewMobile.Core.DeviceInfo.SystemLog.Instance.Debug("Turn On broadcasting");
            var temp = ModuleCommands.BroadcastData;
            ExecuteModuleCommand(temp, null, 1);
            await Task.Delay(500);

            // Turn on broadcasting
            // Need to make sure this is successful ASAP or board will disconnect after 30 seconds
            if(!_broadcastOnSuccess)
            {
                VesselViewMobile.Core.DeviceInfo.SystemLog.Instance.Debug("Turn On broadcasting FAILED, **** Send BROADCAST ON again");
                if (_reBroadcast < 3) 
                {
                    _reBroadcast++;
                    await TurnOnBroadCasting();
                }
                else
                {
                    // make sure we missed this for a reason... error it
                    _reBroadcast = 0;
                    Crashes.TrackError(new Exception("TurnOn broadcasting FAILED after 3 retries, Disconnect and try again"));

                    // record Dis/Connect Address so we can Reconnect after bonding error
                    string moduleAddress = _bleService.GetConnectedDeviceInfo().Address;

                    await _bleService.Disconnect(false);
                    await Task.Delay(250);
                    _bleService.ConnectToDevice(moduleAddress);
                }
            }

        }

        /// <summary>
        /// Sends broadcast-off and waits 500 ms without checking the reply.
        /// </summary>
        public async Task TurnOffBroadCasting()
        {
            VesselViewMobile.Core.DeviceInfo.SystemLog.Instance.Debug("Turn Off broadcasting");
            var temp = ModuleCommands.BroadcastData;
            ExecuteModuleCommand(temp, null, 0);
            await Task.Delay(500);

        }

        public async Task FactoryDataReset()
        {
            SystemLog.Instance.Info("ModuleService.FactoryDataReset executed.");
            var temp = ModuleCommands.FactoryReset;
            ExecuteModuleCommand(temp, null, 1);
            await Task.Delay(500);
        }

        /// <summary>
        /// A maxPageId of 0 means a single page, and the command carries minPageId and 1; otherwise
        /// it carries minPageId, maxPageId and 1. Page IDs are cast to byte, so values above 255
        /// wrap.
        /// </summary>
        public async Task GetDefaultPageConfig(int minPageId, int maxPageId = 0)
        {
            VesselViewMobile.Core.DeviceInfo.SystemLog.Instance.Debug("*************Read Default Page Config :**********" + minPageId.ToString());
            var temp = ModuleCommands.ReadPageChannelIDs;
            if(maxPageId == 0)
            {
                ExecuteModuleCommand(temp, (byte)minPageId, 1);
            }
            else
            {
                ExecuteModuleCommand(temp, (byte)minPageId, (byte)maxPageId, 1);
            }
            await Task.Delay(200);
        }

        /// <summary>
        /// pageId is only logged; the command sent is SaveAllConfigPages with a single argument
        /// byte of 1.
        /// </summary>
        public async Task SavePageConfig(int pageId)
        {
            VesselViewMobile.Core.DeviceInfo.SystemLog.Instance.Debug("*************Save Page Config :**********" + pageId.ToString());
            var temp = ModuleCommands.SaveAllConfigPages;
            ExecuteModuleCommand(temp, 1, null); // THE 1 SEEMS WEIRD SINCE WE NEED TO TELL TO SAVE 

            await Task.Delay(500);
        }

      
        #endregion
    }
}
