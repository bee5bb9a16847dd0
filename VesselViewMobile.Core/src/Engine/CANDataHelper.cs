/*
 * Asks a connected BLE module for two engine user variables, the active-engine set and the
 * changed-engine set, and reports each one through an event. A Check method resets the shared
 * attempt state and builds a characteristic whose data is the two-byte ID plus a zero byte. It
 * then asks the BLE service to enable notification. The owner must forward BLE callbacks to
 * OnDescriptorWrite, which writes the request, and to OnCharacteristicChanged, which parses the
 * reply and raises CANDataCheck or ChangedEnginesCheck. A timed loop repeats the notification
 * request up to three times when no reply is parsed. Both checks share one set of fields, so only
 * one should run at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.DeviceData.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Shared.BLE.Models;
using VesselViewMobile.Shared.Data.Models;
using Xamarin.Forms;

namespace VesselViewMobile.Core.Engine
{
    public class CANDataHelper
    {
        public delegate void CANDataChecked(object sender, CANDataEventArgs e);
        public delegate void ChangedEnginesChecked(object sender, ChangedEngineEventArgs e);

        /// <summary>
        /// The engine count configured in the current profile, or 0 if it could not be read; it is
        /// passed unchanged as NumberOfEngines in CANDataCheck.
        /// </summary>
        private int _engineCount = 1;
        private GATTService _serviceInfo;
        private string _descriptorUUID;
        private IBLEService _BLE;
        /// <summary>
        /// Both IDs are cast to ushort before sending, so they must stay below 65536.
        /// </summary>
        private const uint ACTIVE_ENGINES_ID = 10000;
        private const uint ENGINE_CHANGED_ID = 4042;

        /// <summary>
        /// Marks which request is pending; OnCharacteristicChanged tests _readingActiveEngines
        /// first, so if both flags were set a reply would be handled as the active-engine result.
        /// </summary>
        private bool _readingActiveEngines;
        private bool _readingEngineChanged;

        /// <summary>
        /// Gates replies: a notification is parsed only after OnDescriptorWrite has written the
        /// request, so one arriving before that is ignored.
        /// </summary>
        private bool _didWrite;
        private bool _success;
        /// <summary>
        /// Counts notification attempts for the current request; each Check method and each parsed
        /// reply reset it to 0.
        /// </summary>
        private int _tryCount;
        /// <summary>
        /// When set, the retry wait doubles and both result handlers skip parsing and leave the
        /// read flags set.
        /// </summary>
        private bool _hasMultiplePackets;

        private ActiveEngines _activeEngines;
        private ChangedEngines _changedEngines;
        private int _activeEngineCount;

        /// <summary>
        /// Rebuilt by each Check method; both callbacks match incoming UUIDs against it, so it must
        /// be set before a callback arrives while a read flag is set.
        /// </summary>
        private BLECharacteristicInfo _userVarCharacteristicInfo;
        private SmartCraftDataItem _activeEnginesSCDataItem;
        private SmartCraftDataItem _engineChangedSCDataItem;
        /// <summary>
        /// Replaced by each Check method and cancelled when a reply is handled; WaitForUserVar
        /// checks it once, before its delay, and only logs.
        /// </summary>
        private CancellationTokenSource _waitCancelToken;

        public event CANDataChecked CANDataCheck;
        public event ChangedEnginesChecked ChangedEnginesCheck;

        /// <summary>
        /// Reads the profile engine count and resolves the BLE service once, so the instance
        /// reflects the profile current at construction.
        /// </summary>
        public CANDataHelper(GATTService serviceinfo, string descriptor, SmartCraftDataItem activeEngines, SmartCraftDataItem engineChanged)
        {
            _serviceInfo = serviceinfo;
            _descriptorUUID = descriptor;
            _activeEnginesSCDataItem = activeEngines;
            _engineChangedSCDataItem = engineChanged;

            GetEngineCount();
            SetupBLE();
        }

        /// <summary>
        /// Any failure, including a missing profile service, which makes the property access throw,
        /// sets the count to 0 rather than keeping the default of 1.
        /// </summary>
        private void GetEngineCount()
        {
            try
            {
                var profService = DependencyService.Get<IProfileService>();
                _engineCount = profService.Current.NumberOfEngines;
            }
            catch (Exception e)
            {
                SystemLog.Instance.Error("CANDataHelper.GetEngineCount Failed to get the number of engines Error: " + e.Message);
                _engineCount = 0;
            }
        }

        private void SetupBLE()
        {
            _BLE = DependencyService.Get<IBLEService>();
        }

        /// <summary>
        /// Starts an active-engines read; the resets matter because leftover _didWrite, _success or
        /// _tryCount from the previous request would bypass the write gate or shorten the retries.
        /// </summary>
        public async Task CheckActiveEngines()
        {
            SystemLog.Instance.Debug("CANHelper Check Active Engines");
            _readingActiveEngines = true;
            _didWrite = false;
            _success = false;
            _tryCount = 0;

            _waitCancelToken = new CancellationTokenSource();

            var bytes = new List<byte>();
            // BitConverter uses the platform byte order: on a little-endian device 10000 (0x2710)
            // gives 0x10, 0x27, followed by the trailing 0x00, three bytes in all.
            bytes.AddRange(BitConverter.GetBytes((ushort)ACTIVE_ENGINES_ID));
            bytes.Add(0x00);

            _userVarCharacteristicInfo = BluetoothHelper.BuildBCI(_serviceInfo);
            _userVarCharacteristicInfo.Data = bytes.ToArray();
            _userVarCharacteristicInfo.DescriptorUUID = _descriptorUUID;
            // The request bytes are not written here; they are written only when OnDescriptorWrite
            // sees the descriptor write for this characteristic.
            _userVarCharacteristicInfo.Notify = true;

            await ReadUserVar();
        }

        /// <summary>
        /// Same sequence as CheckActiveEngines but for ENGINE_CHANGED_ID; on a little-endian device
        /// 4042 (0x0FCA) becomes 0xCA, 0x0F, 0x00.
        /// </summary>
        public async Task CheckEngineChanged()
        {
            SystemLog.Instance.Debug("CANHelper Check Engine Changed");

            _readingEngineChanged = true;
            _didWrite = false;
            _success = false;
            _tryCount = 0;

            _waitCancelToken = new CancellationTokenSource();

            var bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes((ushort)ENGINE_CHANGED_ID));
            bytes.Add(0x00);

            _userVarCharacteristicInfo = BluetoothHelper.BuildBCI(_serviceInfo);
            _userVarCharacteristicInfo.Data = bytes.ToArray();
            _userVarCharacteristicInfo.DescriptorUUID = _descriptorUUID;
            _userVarCharacteristicInfo.Notify = true;

            await ReadUserVar();
        }

        /// <summary>
        /// One attempt: it counts the attempt, repeats the notification request, then waits. It
        /// does nothing once no read is pending or a reply has been parsed, which is how the retry
        /// chain ends.
        /// </summary>
        private async Task ReadUserVar()
        {
            if (_readingActiveEngines || _readingEngineChanged)
            {
                if (_success == false)
                {
                    _tryCount++;
                    _BLE.SetCharacteristicNotification(_userVarCharacteristicInfo, true);
                    await WaitForUserVar(_waitCancelToken.Token);
                }
            }
        }

        /// <summary>
        /// Waits 3000 ms, or 6000 ms with multiple packets, then starts another attempt if no reply
        /// was parsed. ReadUserVar increments first, so retries happen while _tryCount is 1 or 2:
        /// attempts begin at 0, 3 and 6 s, and the timeout is logged after about 9 s.
        /// </summary>
        private async Task WaitForUserVar(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                SystemLog.Instance.Info("UserVar Timeout Cancelled before start");
            }

            int timeOutMs = 3000;
            if (_hasMultiplePackets)
                timeOutMs *= 2;

            await Task.Delay(timeOutMs);

            // A reply handled during the delay sets _success and clears the read flag, ending the
            // loop here.
            if (_readingActiveEngines || _readingEngineChanged)
            {
                if (_success == false)
                {
                    if (_tryCount < 3)
                    {
                        var msg = "***TIMEOUT*** RETRYING ++ ***" + _userVarCharacteristicInfo?.Name + "***";
                        SystemLog.Instance.Info(msg);
                        await ReadUserVar();
                        return;
                    }
                    else
                    {
                        SystemLog.Instance.Error("CANDataHelper:" + _userVarCharacteristicInfo?.Name + " timed out");
                    }
                }
            }
        }

        /// <summary>
        /// Writes the pending request only when the reported descriptor write belongs to the
        /// pending user-variable characteristic; callbacks for other characteristics are ignored.
        /// </summary>
        public void OnDescriptorWrite(BLECharacteristicData bcd)
        {
            if (_readingActiveEngines || _readingEngineChanged)
            {
                if (string.Equals(bcd.UUID, _userVarCharacteristicInfo.CharacteristicUUID))
                {
                    _BLE.WriteCharacteristic(_userVarCharacteristicInfo);
                    _didWrite = true;
                }
            }
        }

        /// <summary>
        /// Routes a notification to the handler for the pending request, ignoring other
        /// characteristics and anything received before the request was written.
        /// </summary>
        public void OnCharacteristicChanged(BLECharacteristicData bcd)
        {
            if (_readingActiveEngines)
            {
                if (string.Equals(bcd.UUID, _userVarCharacteristicInfo.CharacteristicUUID))
                {
                    if (_readingActiveEngines && _didWrite)
                    {
                        GetActiveEnginesResult(bcd);
                    }
                }
            }
            else if (_readingEngineChanged)
            {
                if (string.Equals(bcd.UUID, _userVarCharacteristicInfo.CharacteristicUUID))
                {
                    if (_readingEngineChanged && _didWrite)
                    {
                        GetEngineChangedResult(bcd);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the wait token, parses the data against the active-engines item, and derives the
        /// active set and its count. It then marks success so the retry loop stops and raises
        /// CANDataCheck with both the profile count and the module-reported count.
        /// </summary>
        private void GetActiveEnginesResult(BLECharacteristicData bcd)
        {
            _waitCancelToken.Cancel();

            if (!_hasMultiplePackets)
            {
                _readingActiveEngines = false;
                _didWrite = false;

                var items = new List<SmartCraftDataItem> { _activeEnginesSCDataItem };
                var activeEnginesString = BluetoothHelper.ParseUserVar(bcd.Data, items);

                _activeEngines = EngineDataHelper.GetActiveEngineCount(activeEnginesString);
                _activeEngineCount = _activeEngines.Count;
                SystemLog.Instance.Debug("*Active Engines = [" + activeEnginesString + "]");

                _tryCount = 0;
                _success = true;

                CANDataCheck?.Invoke(this, new CANDataEventArgs
                {
                    NumberOfEngines = _engineCount,
                    ActiveEngineCount = _activeEngineCount,
                    ActiveEngines = _activeEngines
                });
            }
        }

        /// <summary>
        /// Mirrors GetActiveEnginesResult for the changed-engine item: the parsed result is kept in
        /// _changedEngines and raised through ChangedEnginesCheck.
        /// </summary>
        private void GetEngineChangedResult(BLECharacteristicData bcd)
        {
            _waitCancelToken.Cancel();

            if (!_hasMultiplePackets)
            {
                _readingEngineChanged = false;
                _didWrite = false;

                var items = new List<SmartCraftDataItem> { _engineChangedSCDataItem };
                var changedEnginesString = BluetoothHelper.ParseUserVar(bcd.Data, items);
                _changedEngines = EngineDataHelper.GetChangedEngines(changedEnginesString);

                SystemLog.Instance.Debug("*Changed Engines = [" + changedEnginesString + "]");

                _tryCount = 0;
                _success = true;

                ChangedEnginesCheck?.Invoke(this, new ChangedEngineEventArgs
                {
                    ChangedEgEngines = _changedEngines
                });
            }
        }
    }

    /// <summary>
    /// NumberOfEngines comes from the profile and ActiveEngineCount from the module reply, so the
    /// two can differ.
    /// </summary>
    public class CANDataEventArgs
    {
        public int NumberOfEngines { get; set; }
        public int ActiveEngineCount { get; set; }
        public ActiveEngines ActiveEngines { get; set; }
    }

    public class ChangedEngineEventArgs
    {
        public ChangedEngines ChangedEgEngines { get; set; }
    }
}
