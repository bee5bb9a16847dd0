using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Module;
using VesselViewMobile.Globalization;
using VesselViewMobile.Shared.BLE;
using VesselViewMobile.Shared.BLE.Models;
using VesselViewMobile.Shared.Data;
using VesselViewMobile.Shared.Data.Models;
using VesselViewMobile.Shared.Device;
using Newtonsoft.Json;
using Xamarin.Forms;
using PhoneInfo = VesselViewMobile.Shared.Device.IDeviceInfo;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// The phone's side of the services the core looks up, which the Android head supplies in the
    /// app: Bluetooth with one simulated module in reach, an English phone, a documents folder and
    /// the module definition files. Registered once, before the core's services are first looked up.
    /// </summary>
    static class CorePhone
    {
        public static readonly string Documents = Path.Combine(FormsFixture.DataFolder, "documents");
        public static readonly List<string> OpenedPdfs = new List<string>();
        public static readonly PhoneBluetooth Bluetooth = new PhoneBluetooth();
        static bool _started;

        public static void Start()
        {
            lock (OpenedPdfs)
            {
                if (_started)
                    return;
                _started = true;
                Directory.CreateDirectory(Documents);
                DependencyService.RegisterSingleton<IBLEDeviceService>(Bluetooth);
                DependencyService.Register<PhoneInfo, Phone>();
                DependencyService.Register<IOrientationProvider, Phone>();
                DependencyService.Register<ILocalize, Phone>();
                DependencyService.Register<ISystemSetting, Phone>();
                DependencyService.Register<IMethods, Phone>();
                DependencyService.Register<INotify, Phone>();
                DependencyService.Register<IBuzz, Phone>();
                DependencyService.Register<IFileManager, ModuleFiles>();
            }
        }

        class Phone : PhoneInfo, IOrientationProvider, ILocalize, ISystemSetting, IMethods, INotify, IBuzz
        {
            public double ScreenWidth => 1080;
            public double ScreenHeight => 1920;
            public double AppWidth => 360;
            public double AppHeight => 640;
            public double Scale => 3;
            public string Brand => "Test";
            public string Model => "Phone";
            public string Os => "Android";
            public string OsVersion => "14";
            public string Provider => "None";
            public string Id => "test-phone";
            public bool TestIfGooglePlayServicesIsInstalled() => false;

            public string OrientationState => "PortraitState";

            public CultureInfo GetCurrentCultureInfo() => new CultureInfo("en-US");
            public void SetLocale(CultureInfo ci) { }
            public Tuple<string, string> GetLanguageAndCulture() => Tuple.Create("en", "US");

            public bool CheckIs24TimeFormat() => true;
            public string GetDeviceTime_Format(string format) => format == "g" ? "yyyy-MM-dd HH:mm" : string.Empty;
            public void NavToBlueToothSettings() { }
            public void NavToLocationSettings() { }

            public Task CloseApplication() => Task.CompletedTask;
            public string GetDocumentsPath() => Documents;
            public void OpenPdf(string path)
            {
                lock (OpenedPdfs)
                    OpenedPdfs.Add(path);
            }
            public bool DeletePdf(string path)
            {
                File.Delete(path);
                return true;
            }
            public event EventHandler PdfEndPreview { add { } remove { } }

            public void SendNotification(string title, string message, NotificationId id) { }
            public void CancelNotification(NotificationId id) { }
            public void LogToFile(string logMessageTag, string logMessage) { }
            public Task AskForNotificationPermissions() => Task.CompletedTask;

            public void BuzzPhone() { }
        }

        /// <summary>
        /// The module definition files the app ships: the GATT profile of the module's three
        /// services, the engine service configuration (data channels and engine settings) and the
        /// data item definitions. The simulated module answers by the same files.
        /// </summary>
        public class ModuleFiles : IFileManager
        {
            public const string CommandCharacteristic = "0000a101-0000-1000-8000-00805f9b34fb";
            public const string SettingsCharacteristic = "0000e1ff-0000-1000-8000-00805f9b34fb";
            public const string FaultCharacteristic = "0000fa01-0000-1000-8000-00805f9b34fb";
            public const ushort ActiveEngines = 10000, ChangedEngines = 4042, Rpm = 1, RunTime = 2, FuelFlow = 10, FuelOnboard = 4200;

            /// <summary>
            /// The data channels in channel order; channel i notifies on the engine service's
            /// characteristic i + 1, and RPM comes last in each broadcast.
            /// </summary>
            public static readonly ushort[] Channels = { ActiveEngines, FuelFlow, RunTime, Rpm };
            public static readonly string[] ChannelCharacteristics = Channels.Select((c, i) => $"0000e1{i + 2:x2}-0000-1000-8000-00805f9b34fb").ToArray();

            /// <summary>
            /// Per-engine settings: software id, calibration id and serial number of engine e are
            /// 4100 + 10 e + 0, 1 and 2.
            /// </summary>
            public static readonly string[] EngineSettings = { "Software Id", "Calibration Id", "Serial Number" };

            public static readonly GATT Gatt = new GATT
            {
                Service = new[]
                {
                    Service("Module Service", "0000a100-0000-1000-8000-00805f9b34fb", CommandCharacteristic),
                    Service("Engine Data Service", "0000e100-0000-1000-8000-00805f9b34fb",
                        new[] { "0000e101-0000-1000-8000-00805f9b34fb" }.Concat(ChannelCharacteristics).Append(SettingsCharacteristic).ToArray()),
                    Service("Fault Service", "0000fa00-0000-1000-8000-00805f9b34fb", FaultCharacteristic)
                }
            };

            public static readonly UDISmartCraftDataItem[] DataItems = new[]
            {
                Item(ActiveEngines, "Active Engines", "uint1", "1", "enumerated", "{0-1:Engine 1,1-1:Engine 2,2-1:Engine 3,3-1:Engine 4}"),
                Item(ChangedEngines, "Changed Engines", "uint1", "1", "enumerated", "{0-1:Engine 1,1-1:Engine 2,2-1:Engine 3,3-1:Engine 4}"),
                Item(Rpm, "RPM", "uint2", "1", "revs/minute"),
                Item(FuelFlow, "Fuel Flow Total", "uint2", "0.1", "liters/hour"),
                Item(RunTime, "Engine Run Time", "uint4", "1", "minutes"),
                Item(FuelOnboard, "Fuel Onboard", "uint2", "1", "liters")
            }.Concat(Enumerable.Range(1, 4).SelectMany(e => EngineSettings.Select((name, k) => Item((ushort)(4100 + 10 * e + k), $"Engine {e} {name}", "string", "-", "-")))).ToArray();

            static readonly EngineServiceConfig Config = new EngineServiceConfig
            {
                Channels = Channels.Select(id => new ChannelConfigInfo { UniversalId = id, Name = DataItems.First(d => d.Id == id.ToString()).Name, Samples = 1, Rate = 10 }).ToList(),
                UserVars = DataItems.Where(d => d.Type == "string" || d.Id == FuelOnboard.ToString())
                    .Select(d => new EngineServiceConfigItem { UniversalId = uint.Parse(d.Id), Name = d.Name }).ToList()
            };

            public Task<GATT> GetGattProfile() => Task.FromResult(Gatt);
            public Task<string> GetEngineServiceConfig() => Task.FromResult(JsonConvert.SerializeObject(Config));
            public Task<UniversalDataItems> GetUniversalDataItems() => Task.FromResult(new UniversalDataItems { SmartCraftDataItem = DataItems });
            public Task<string> GetBLEServiceInfoJsonAsync(string serviceName) => Task.FromResult<string>(null);
            public Task<string> GetSmartcraftProfileJsonAsync() => Task.FromResult<string>(null);

            static GATTService Service(string name, string uuid, params string[] characteristics) => new GATTService
            {
                Name = name,
                Uuid = uuid,
                Characteristics = characteristics.Select(c => new GATTServiceCharacteristic { Uuid = c }).ToArray()
            };

            static UDISmartCraftDataItem Item(ushort id, string name, string type, string gain, string units, string bits = "{}") => new UDISmartCraftDataItem
            {
                Id = id.ToString(), Name = name, Type = type, Min = "-", Max = "-", Gain = gain, Units = units,
                Enum = "{}", Bits = bits, AccessPoint = "{}", ReadWrite = "R"
            };
        }
    }

    /// <summary>
    /// The phone's Bluetooth link as the Android head gives it to the core, with one module in
    /// reach. As on Android, results come back later on the radio's own thread, one at a time, as
    /// MessagingCenter messages sent by IBLEDeviceService; what a handler throws there is kept in
    /// Errors.
    /// </summary>
    class PhoneBluetooth : IBLEDeviceService
    {
        public readonly SimulatedModule Module = new SimulatedModule();
        public readonly List<Exception> Errors = new List<Exception>();
        readonly object _gate = new object();
        Task _radio = Task.CompletedTask;
        volatile bool _connected;

        public bool IsBluetoothEnabled => true;
        public bool IsModuleConnected => _connected;
        public bool HadPreviousConnection => false;
        public bool ShowDisconnectAlert { get; private set; } = true;

        public Task BeginScanningForDevices() => Task.CompletedTask;
        public void StopScanningForDevices(bool sendmessage) { }
        public void SetScanTimeout(int timeout) { }
        public List<string> GetDiscoveredDevices() => new List<string> { Module.Name };
        public bool IsDeviceInRange(string deviceAddress) => deviceAddress == Module.Address;
        public BLEDeviceInfo GetConnectedBLEDevice() => _connected ? new BLEDeviceInfo(Module.Name, Module.Address, 0) : null;

        public void ConnectToDevice() => ConnectToDevice(Module.Address);

        public void ConnectToDevice(string deviceAddress)
        {
            if (deviceAddress != Module.Address)
                return;
            MessagingCenter.Send<IBLEDeviceService, bool>(this, BLEDeviceConstants.BLE_USER_INITIATED_CONNECTION_EVENT, false);
            State(BLEStates.Connecting);
            Radio(() =>
            {
                _connected = true;
                State(BLEStates.Connected);
            });
        }

        public async Task Disconnect(bool showAlert = true)
        {
            if (!_connected)
                return;
            ShowDisconnectAlert = showAlert;
            if (!showAlert)
                MessagingCenter.Send<IBLEDeviceService, bool>(this, BLEDeviceConstants.BLE_USER_INITIATED_CONNECTION_EVENT, true);
            State(BLEStates.Disconnecting);
            Radio(() =>
            {
                _connected = false;
                Module.Disconnected();
                State(BLEStates.Disconnected);
                State(BLEStates.DisconnectComplete);
            });
            await WhenIdle();
            ShowDisconnectAlert = true;
        }

        public void DiscoverServices() => Radio(() => State(BLEStates.ConnectedAndReady));

        public void SetCharacteristicNotification(string serviceuuid, string charuuid, string descriptoruuid, bool notify) => Notify(charuuid, notify);

        public void SetCharacteristicIndicate(string serviceuuid, string charuuid, string descriptoruuid, bool indicate) => Notify(charuuid, indicate);

        public void WriteCharacteristic(string serviceuuid, string charuuid, byte[] data)
        {
            var value = data.ToArray();
            Radio(() =>
            {
                Send(BLEDeviceConstants.BLE_CHARACTERISTIC_WRITE, charuuid, value, "Success");
                Changed(Module.Write(charuuid, value));
            });
        }

        public void ReadCharacteristic(string serviceuuid, string charuuid) { }

        /// <summary>
        /// One round of the module's broadcast; done once the core has taken it in.
        /// </summary>
        public Task Broadcast()
        {
            Radio(() => Changed(Module.Readings()));
            return WhenIdle();
        }

        public Task RaiseFault(byte[] fault)
        {
            Radio(() => Changed(Module.RaiseFault(fault)));
            return WhenIdle();
        }

        public Task ClearFault(byte[] fault)
        {
            Radio(() => Changed(Module.ClearFault(fault)));
            return WhenIdle();
        }

        public async Task WhenIdle()
        {
            Task last;
            do
            {
                lock (_gate)
                    last = _radio;
                await last;
            }
            while (last != _radio);
        }

        void Notify(string charuuid, bool on)
        {
            Radio(() =>
            {
                var sent = Module.Notify(charuuid, on);
                Send(BLEDeviceConstants.BLE_DESCRIPTOR_WRITE, charuuid, null, "Success");
                Changed(sent);
            });
        }

        void Changed(IEnumerable<(string Uuid, byte[] Data)> notifications)
        {
            foreach (var n in notifications)
                Send(BLEDeviceConstants.BLE_CHARACTERISTIC_CHANGED, n.Uuid, n.Data, null);
        }

        void Send(string message, string uuid, byte[] data, string status) =>
            MessagingCenter.Send<IBLEDeviceService, BLECharacteristicData>(this, message, new BLECharacteristicData { UUID = uuid, Data = data, Status = status });

        void State(BLEStates state) => MessagingCenter.Send<IBLEDeviceService, BLEStates>(this, BLEDeviceConstants.BLE_STATE_CHANGED, state);

        void Radio(Action callback)
        {
            lock (_gate)
            {
                _radio = _radio.ContinueWith(_ =>
                {
                    try
                    {
                        callback();
                    }
                    catch (Exception e)
                    {
                        lock (Errors)
                            Errors.Add(e);
                    }
                }, TaskScheduler.Default);
            }
        }
    }

    /// <summary>
    /// A wireless module on a boat with up to four engines. It answers the module commands and
    /// the engine setting reads written to it, notifies only on characteristics the phone turned
    /// notifications on for, and while broadcasting sends each data channel of its page
    /// configuration and the engines' active faults.
    /// </summary>
    class SimulatedModule
    {
        public class EngineState
        {
            public bool Running;
            public int Rpm;
            public double FuelFlow;
            public int RunMinutes;
            public string SoftwareId, CalibrationId, SerialNumber;
        }

        public string Name = "VVM_Test";
        public string Address = "";
        public readonly string SerialNumber = "WM20391";
        public readonly EngineState[] Engines = Enumerable.Range(1, 4).Select(e => new EngineState
        {
            SoftwareId = $"SW-88{e}204",
            CalibrationId = $"CAL-5520{e}",
            SerialNumber = $"1B12345{e}"
        }).ToArray();
        public int FuelOnboard = 120;

        readonly HashSet<string> _notifying = new HashSet<string>();
        readonly List<byte[]> _faults = new List<byte[]>();
        /// <summary>
        /// Its page configuration: which data item each channel characteristic carries, as the
        /// app set it up on an earlier connection.
        /// </summary>
        readonly Dictionary<string, ushort> _channels = CorePhone.ModuleFiles.ChannelCharacteristics
            .Zip(CorePhone.ModuleFiles.Channels).ToDictionary(c => c.First, c => c.Second);
        volatile bool _broadcasting;

        public bool Broadcasting => _broadcasting;
        public bool FaultAlertsOn { get { lock (_notifying) return _notifying.Contains(CorePhone.ModuleFiles.FaultCharacteristic); } }

        public IEnumerable<(string, byte[])> Notify(string uuid, bool on)
        {
            lock (_notifying)
            {
                if (!on)
                    _notifying.Remove(uuid);
                else if (_notifying.Add(uuid) && uuid == CorePhone.ModuleFiles.FaultCharacteristic)
                    return _faults.Select(f => (uuid, f)).ToList();
            }
            return Enumerable.Empty<(string, byte[])>();
        }

        public void Disconnected()
        {
            lock (_notifying)
                _notifying.Clear();
            _broadcasting = false;
        }

        public IEnumerable<(string, byte[])> Write(string uuid, byte[] data)
        {
            if (uuid == CorePhone.ModuleFiles.CommandCharacteristic)
                return Notifying(uuid, Command(data));
            if (uuid == CorePhone.ModuleFiles.SettingsCharacteristic)
                return Notifying(uuid, Setting(data));
            if (_channels.ContainsKey(uuid) && data.Length == 6)
                _channels[uuid] = BitConverter.ToUInt16(data, 0);
            return Enumerable.Empty<(string, byte[])>();
        }

        public IEnumerable<(string, byte[])> Readings()
        {
            if (!_broadcasting)
                return Enumerable.Empty<(string, byte[])>();
            return _channels.SelectMany(c => Notifying(c.Key, new[] { Reading(c.Value) })).ToList();
        }

        public IEnumerable<(string, byte[])> RaiseFault(byte[] fault)
        {
            _faults.Add(fault);
            return Notifying(CorePhone.ModuleFiles.FaultCharacteristic, new[] { fault });
        }

        /// <summary>
        /// The fault is sent again with its active bit cleared.
        /// </summary>
        public IEnumerable<(string, byte[])> ClearFault(byte[] fault)
        {
            _faults.RemoveAll(f => f.SequenceEqual(fault));
            var cleared = fault.ToArray();
            cleared[1] &= 0xFE;
            return Notifying(CorePhone.ModuleFiles.FaultCharacteristic, new[] { cleared });
        }

        IEnumerable<(string, byte[])> Notifying(string uuid, IEnumerable<byte[]> packets)
        {
            lock (_notifying)
                return _notifying.Contains(uuid) ? packets.Select(p => (uuid, p)).ToList() : new List<(string, byte[])>();
        }

        /// <summary>
        /// Replies carry the page number in byte 0 and the command in byte 1.
        /// </summary>
        IEnumerable<byte[]> Command(byte[] data)
        {
            var command = (ModuleCommands)data[0];
            switch (command)
            {
                case ModuleCommands.BroadcastData:
                    _broadcasting = data[1] == 1;
                    return Reply(command, 1);
                case ModuleCommands.GetMainAppVersion:
                    return Reply(command, 1, 0, 3, 7);
                case ModuleCommands.GetBootloaderVersion:
                    return Reply(command, 1, 0, 0, 2);
                case ModuleCommands.GetRadioVersion:
                    return Reply(command, 3, 2, 1, 0);
                case ModuleCommands.GetWirelessModuleHardwareVersion:
                    return Reply(command, 2, 1, 0, 0);
                case ModuleCommands.GetWirelessModuleSerialNumber:
                    return Text(command, SerialNumber);
                case ModuleCommands.GetWirelessModuleSoftwareID:
                    return Text(command, "WM-SW-104");
                case ModuleCommands.GetWirelessModuleCalibrationID:
                    return Text(command, "WM-CAL-7");
                case ModuleCommands.GetRadioModel:
                    return Text(command, "BLE-R2");
                case ModuleCommands.ReadPageChannelIDs:
                    // Four bytes per channel with the item id in the last two, then a 2-byte CRC
                    // that the length counts.
                    var entries = _channels.Values.SelectMany((id, slot) => new byte[] { 0, (byte)slot }.Concat(BitConverter.GetBytes(id))).ToList();
                    var header = new byte[] { 0, (byte)command }.Concat(BitConverter.GetBytes((ushort)(entries.Count + 2))).Concat(new byte[] { 0, 0 });
                    return Pages(header.Concat(entries).Concat(new byte[] { 0, 0 }).ToArray());
                default:
                    return Reply(command, 1);
            }
        }

        static IEnumerable<byte[]> Reply(ModuleCommands command, params byte[] values) => new[] { new byte[] { 0, (byte)command }.Concat(values).ToArray() };

        static IEnumerable<byte[]> Text(ModuleCommands command, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return Pages(new byte[] { 0, (byte)command }.Concat(BitConverter.GetBytes((ushort)bytes.Length)).Concat(bytes).ToArray());
        }

        /// <summary>
        /// An engine setting read: the item id and 0, or 1 and a value to write. A read is
        /// answered with the id, type 1, the value's length and the value; a write with type 0 and
        /// 1 for success.
        /// </summary>
        IEnumerable<byte[]> Setting(byte[] data)
        {
            if (data.Length < 3)
                return Enumerable.Empty<byte[]>();
            var id = BitConverter.ToUInt16(data, 0);
            var head = new byte[] { 0, data[0], data[1] };
            if (data[2] == 1)
            {
                if (id == CorePhone.ModuleFiles.FuelOnboard)
                    FuelOnboard = BitConverter.ToUInt16(data, 3);
                return new[] { head.Concat(new byte[] { 0, 1 }).ToArray() };
            }
            var value = SettingValue(id);
            if (value == null)
                return new[] { head.Concat(new byte[] { 0, 0 }).ToArray() };
            return Pages(head.Concat(new byte[] { 1 }).Concat(BitConverter.GetBytes((ushort)value.Length)).Concat(value).ToArray());
        }

        byte[] SettingValue(ushort id)
        {
            if (id == CorePhone.ModuleFiles.ActiveEngines)
                return new[] { RunningFlags() };
            if (id == CorePhone.ModuleFiles.ChangedEngines)
                return new byte[] { 0 };
            if (id == CorePhone.ModuleFiles.FuelOnboard)
                return BitConverter.GetBytes((ushort)FuelOnboard);
            int engine = (id - 4100) / 10, setting = id % 10;
            if (id < 4110 || engine > 4 || setting > 2)
                return null;
            var e = Engines[engine - 1];
            return Encoding.UTF8.GetBytes(new[] { e.SoftwareId, e.CalibrationId, e.SerialNumber }[setting]);
        }

        byte RunningFlags() => (byte)Engines.Select((e, i) => e.Running ? 1 << i : 0).Sum();

        /// <summary>
        /// A channel reading: the item id, then one value per engine in the item's width and gain.
        /// The active engines channel carries its flags byte only.
        /// </summary>
        byte[] Reading(ushort id)
        {
            var packet = new List<byte>(BitConverter.GetBytes(id));
            if (id == CorePhone.ModuleFiles.ActiveEngines)
                packet.Add(RunningFlags());
            foreach (var e in Engines)
            {
                if (id == CorePhone.ModuleFiles.Rpm)
                    packet.AddRange(BitConverter.GetBytes((ushort)(e.Running ? e.Rpm : 0)));
                else if (id == CorePhone.ModuleFiles.FuelFlow)
                    packet.AddRange(BitConverter.GetBytes((ushort)Math.Round(e.Running ? e.FuelFlow * 10 : 0)));
                else if (id == CorePhone.ModuleFiles.RunTime)
                    packet.AddRange(BitConverter.GetBytes((uint)e.RunMinutes));
            }
            return packet.ToArray();
        }

        /// <summary>
        /// Splits a reply into 20-byte notifications; pages after the first start with their
        /// number.
        /// </summary>
        static IEnumerable<byte[]> Pages(byte[] reply)
        {
            yield return reply.Take(20).ToArray();
            byte page = 1;
            for (int i = 20; i < reply.Length; i += 19)
                yield return new[] { page++ }.Concat(reply.Skip(i).Take(19)).ToArray();
        }
    }
}

