// Stand-in for the boat's wireless module (a device, not code): a GATT server answering as the module does, driven by module.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace WirelessModule
{
    public sealed class GattService
    {
        public string Uuid { get; set; }
        public List<GattCharacteristic> Characteristics { get; } = new List<GattCharacteristic>();
    }

    public sealed class GattCharacteristic
    {
        public string Uuid { get; set; }
        public bool Notifies { get; set; }
    }

    /// <summary>
    /// The module on the boat, one per process, read from the file named by VVM_MODULE_FILE
    /// (default: Module/module.json in the app's folder). It serves one phone at a time. Commands
    /// written to the command characteristic and setting reads and writes on the settings
    /// characteristic are answered by notifications in 20-byte pages; while broadcasting it sends
    /// each data channel at its rate, and it reports its engines' faults as they come and go.
    /// Notifications go only to characteristics whose descriptor the phone has turned on. It is in
    /// range unless VVM_MODULE_IN_RANGE is 0; going out of range drops the link.
    /// </summary>
    public sealed class Module
    {
        const string ClientConfiguration = "00002902-0000-1000-8000-00805f9b34fb";
        const ushort ActiveEnginesId = 10000;
        const ushort FuelOnboardId = 4050, FuelRemainingId = 8000;
        const int TickMs = 100;
        const int PageSize = 20;

        static readonly Lazy<Module> _instance = new Lazy<Module>(Load);

        readonly ModuleFile _file;
        readonly DateTime _poweredOn = DateTime.UtcNow;
        readonly object _gate = new object();
        readonly HashSet<string> _subscribed = new HashSet<string>();
        readonly Dictionary<ChannelConfig, double> _nextSend = new Dictionary<ChannelConfig, double>();
        HashSet<FaultEvent> _reported = new HashSet<FaultEvent>();
        List<ChannelConfig> _saved;
        List<ChannelConfig> _working;
        Dictionary<ushort, byte[]> _settings;
        byte _applicationType;
        double _tripResetAt;
        double? _fuelWrittenAt;
        double _fuelWritten;
        bool _broadcasting;
        object _client;
        int _connection;
        Action<string, byte[]> _notify;

        Module(ModuleFile file)
        {
            _file = file;
            var gatt = file.Gatt;
            Services = new List<GattService>
            {
                Service(gatt.GenericAccess, (gatt.DeviceName, false)),
                Service(gatt.ModuleService, (gatt.Command, true)),
                Service(gatt.EngineService, new[] { (gatt.EngineStatus, false) }.Concat(gatt.Channels.Select(c => (c, true))).Append((gatt.Settings, true)).ToArray()),
                Service(gatt.FaultService, (gatt.FaultAlerts, true))
            };
            FactoryReset();
        }

        /// <summary>
        /// The module, or null when its file is missing (then no module is ever found).
        /// </summary>
        public static Module Instance => _instance.Value;

        static Module Load()
        {
            var path = Environment.GetEnvironmentVariable("VVM_MODULE_FILE");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppContext.BaseDirectory, "Module", "module.json");
            if (!File.Exists(path))
            {
                Android.Util.Log.Warn("Bluetooth", "No wireless module: " + path + " is missing.");
                return null;
            }
            var file = JsonSerializer.Deserialize<ModuleFile>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            return new Module(file);
        }

        public string Name => _file.Name;

        public string Address => _file.Address;

        public int Rssi => _file.Rssi;

        public bool Bonded => _file.Bonded;

        public int AdvertisingInterval => _file.AdvertisingMs;

        public bool InRange => Environment.GetEnvironmentVariable("VVM_MODULE_IN_RANGE") != "0";

        public IReadOnlyList<GattService> Services { get; }

        /// <summary>
        /// Seconds since the module was powered.
        /// </summary>
        double Now => (DateTime.UtcNow - _poweredOn).TotalSeconds;

        static GattService Service(string uuid, params (string Uuid, bool Notifies)[] characteristics)
        {
            var service = new GattService { Uuid = uuid };
            service.Characteristics.AddRange(characteristics.Select(c => new GattCharacteristic { Uuid = c.Uuid, Notifies = c.Notifies }));
            return service;
        }

        /// <summary>
        /// The advertising data: general discoverable, LE only, and the complete local name.
        /// </summary>
        public byte[] Advertisement()
        {
            var name = Encoding.UTF8.GetBytes(Name);
            return new byte[] { 2, 0x01, 0x06, (byte)(name.Length + 1), 0x09 }.Concat(name).ToArray();
        }

        /// <summary>
        /// Serves the client until it disconnects, or calls lost once the module goes out of
        /// range.
        /// </summary>
        public bool Connect(object client, Action<string, byte[]> notify, Action lost)
        {
            int connection;
            lock (_gate)
            {
                if (_client != null)
                    return _client == client;
                _client = client;
                _notify = notify;
                connection = ++_connection;
            }
            Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(TickMs);
                    lock (_gate)
                    {
                        if (_connection != connection)
                            return;
                        if (InRange)
                        {
                            Tick();
                            continue;
                        }
                    }
                    Disconnect(client);
                    lost();
                    return;
                }
            });
            return true;
        }

        /// <summary>
        /// The link is gone: subscriptions end, broadcasting stops and unsaved channel changes are
        /// dropped.
        /// </summary>
        public void Disconnect(object client)
        {
            lock (_gate)
            {
                if (_client != client)
                    return;
                _client = null;
                _notify = null;
                _connection++;
                _subscribed.Clear();
                _broadcasting = false;
                _working = _saved.Select(c => c.Copy()).ToList();
                _reported = new HashSet<FaultEvent>();
            }
        }

        public bool WriteDescriptor(object client, string characteristic, string descriptor, byte[] value)
        {
            lock (_gate)
            {
                if (_client != client || !Services.SelectMany(s => s.Characteristics).Any(c => c.Uuid == characteristic && c.Notifies))
                    return false;
                if (descriptor != ClientConfiguration)
                    return true;
                if (value == null || value.Length != 2)
                    return false;
                // 1 asks for notifications, 2 for indications, 0 for neither.
                if ((value[0] & 0x03) == 0)
                {
                    _subscribed.Remove(characteristic);
                }
                else if (_subscribed.Add(characteristic) && characteristic == _file.Gatt.FaultAlerts)
                {
                    _reported = new HashSet<FaultEvent>(ActiveFaults());
                    foreach (var fault in _reported)
                        _notify(characteristic, FaultPacket(fault, true));
                }
                return true;
            }
        }

        public bool Write(object client, string characteristic, byte[] value)
        {
            lock (_gate)
            {
                if (_client != client || value == null)
                    return false;
                var gatt = _file.Gatt;
                if (characteristic == gatt.Command && value.Length > 0)
                    Send(characteristic, Command(value));
                else if (characteristic == gatt.Settings)
                    Send(characteristic, Setting(value));
                else if (gatt.Channels.Contains(characteristic))
                    ConfigureChannel(gatt.Channels.IndexOf(characteristic), value);
                else
                    return false;
                return true;
            }
        }

        public byte[] Read(object client, string characteristic)
        {
            lock (_gate)
            {
                if (_client != client)
                    return null;
                if (characteristic == _file.Gatt.DeviceName)
                    return Encoding.UTF8.GetBytes(Name);
                if (characteristic == _file.Gatt.EngineStatus)
                    return new[] { RunningEngines() };
                return null;
            }
        }

        void Send(string characteristic, IEnumerable<byte[]> packets)
        {
            if (!_subscribed.Contains(characteristic))
                return;
            foreach (var packet in packets)
                _notify(characteristic, packet);
        }

        /// <summary>
        /// Every tick: each due channel while broadcasting, then the faults that came or went.
        /// </summary>
        void Tick()
        {
            var now = Now;
            if (_broadcasting)
            {
                for (int i = 0; i < _working.Count && i < _file.Gatt.Channels.Count; i++)
                {
                    var channel = _working[i];
                    if (_nextSend.TryGetValue(channel, out var due) && due > now)
                        continue;
                    _nextSend[channel] = now + Math.Max(channel.Rate, (ushort)1) / 10.0;
                    var reading = Reading(channel, now);
                    if (reading != null)
                        Send(_file.Gatt.Channels[i], new[] { reading });
                }
            }
            var faults = _file.Gatt.FaultAlerts;
            if (_subscribed.Contains(faults))
            {
                var active = new HashSet<FaultEvent>(ActiveFaults());
                foreach (var fault in active.Except(_reported))
                    _notify(faults, FaultPacket(fault, true));
                foreach (var fault in _reported.Except(active))
                    _notify(faults, FaultPacket(fault, false));
                _reported = active;
            }
        }

        #region Commands

        /// <summary>
        /// A command is its code and arguments; the reply starts with page 0 and the code.
        /// </summary>
        IEnumerable<byte[]> Command(byte[] data)
        {
            byte code = data[0];
            var args = data.Skip(1).ToArray();
            var versions = _file.Versions;
            var texts = _file.Texts;
            switch (code)
            {
                case 0x00: return Version(code, versions.Command);
                case 0x01: return Version(code, versions.MainApp);
                case 0x02: return Version(code, versions.Bootloader);
                case 0x06: return Version(code, versions.Radio);
                case 0x15: return Version(code, versions.Hardware);
                case 0x03: return Text(code, texts.SoftwareId);
                case 0x04: return Text(code, texts.CalibrationId);
                case 0x05: return Text(code, texts.RadioModel);
                case 0x16: return Text(code, texts.SerialNumber);
                case 0x0D:
                    // Broadcast on or off; a channel's first reading goes out on the next tick.
                    _broadcasting = args.Length > 0 && args[args.Length - 1] == 1;
                    _nextSend.Clear();
                    return Reply(code, 1);
                case 0x0E:
                    _tripResetAt = Now;
                    return Reply(code, 1);
                case 0x07:
                case 0x08:
                case 0x0F:
                    return Reply(code, 1);
                case 0x12:
                    FactoryReset();
                    return Reply(code, 1);
                case 0x1F:
                    _saved = _working.Select(c => c.Copy()).ToList();
                    return Reply(code, 1);
                case 0x27:
                    return Reply(code, _applicationType);
                case 0x2D:
                    if (args.Length == 0)
                        return Reply(code, 0);
                    _applicationType = args[0];
                    return Reply(code, 1);
                case 0x28:
                    return PageChannels(args);
                default:
                    return Reply(code, 0);
            }
        }

        void FactoryReset()
        {
            _saved = _file.Channels.Select(c => c.Copy()).ToList();
            _working = _saved.Select(c => c.Copy()).ToList();
            _settings = _file.Settings.ToDictionary(s => s.Id, s => s.Type == "string" ? Encoding.UTF8.GetBytes(s.Text ?? "") : Encode(s.Type, s.Value));
            _applicationType = _file.ApplicationType;
            _nextSend.Clear();
        }

        static IEnumerable<byte[]> Reply(byte code, params byte[] values) => new[] { new byte[] { 0, code }.Concat(values).ToArray() };

        /// <summary>
        /// "1.0.3-7" goes out as the four bytes 1, 0, 3, 7.
        /// </summary>
        static IEnumerable<byte[]> Version(byte code, string version)
        {
            return Reply(code, version.Split('.', '-').Select(byte.Parse).ToArray());
        }

        static IEnumerable<byte[]> Text(byte code, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return Pages(new byte[] { 0, code }.Concat(BitConverter.GetBytes((ushort)bytes.Length)).Concat(bytes).ToArray());
        }

        /// <summary>
        /// The channel configuration: a header with the length (entries and CRC) and the pages
        /// asked for, then four bytes per channel (page, slot, item id) and a CRC-16 of the
        /// entries.
        /// </summary>
        IEnumerable<byte[]> PageChannels(byte[] args)
        {
            var entries = _working.SelectMany((c, slot) => new byte[] { 0, (byte)slot }.Concat(BitConverter.GetBytes(c.Id))).ToArray();
            byte first = args.Length > 0 ? args[0] : (byte)0;
            byte last = args.Length > 2 ? args[1] : first;
            var header = new byte[] { 0, 0x28 }.Concat(BitConverter.GetBytes((ushort)(entries.Length + 2))).Concat(new[] { first, last });
            return Pages(header.Concat(entries).Concat(BitConverter.GetBytes(Crc16(entries))).ToArray());
        }

        static ushort Crc16(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        /// <summary>
        /// A reply longer than one notification goes out in 20-byte pages; pages after the first
        /// start with their number.
        /// </summary>
        static IEnumerable<byte[]> Pages(byte[] reply)
        {
            var pages = new List<byte[]> { reply.Take(PageSize).ToArray() };
            byte page = 1;
            for (int i = PageSize; i < reply.Length; i += PageSize - 1)
                pages.Add(new[] { page++ }.Concat(reply.Skip(i).Take(PageSize - 1)).ToArray());
            return pages;
        }

        #endregion

        #region Settings and channels

        /// <summary>
        /// A setting is read with its id and 0, and written with its id, 1 and the value. A read
        /// is answered with page 0, the id, type 1, the length and the value; a write, or a read
        /// of an unknown id, with type 0 and 1 for success or 0 for failure. Writing fuel on board
        /// sets fuel remaining to the amount, falling at its rate from there.
        /// </summary>
        IEnumerable<byte[]> Setting(byte[] data)
        {
            if (data.Length < 3)
                return Enumerable.Empty<byte[]>();
            var id = BitConverter.ToUInt16(data, 0);
            var head = new byte[] { 0, data[0], data[1] };
            if (data[2] == 1)
            {
                bool known = _settings.TryGetValue(id, out var old);
                if (known)
                {
                    var value = data.Skip(3).ToArray();
                    var type = _file.Settings.First(s => s.Id == id).Type;
                    _settings[id] = type == "string" ? value : value.Concat(new byte[old.Length]).Take(old.Length).ToArray();
                    if (id == FuelOnboardId)
                        (_fuelWrittenAt, _fuelWritten) = (Now, BitConverter.ToUInt16(_settings[id], 0));
                }
                return new[] { head.Concat(new byte[] { 0, (byte)(known ? 1 : 0) }).ToArray() };
            }
            byte[] current = id == ActiveEnginesId ? new[] { RunningEngines() } : _settings.TryGetValue(id, out var stored) ? stored : null;
            if (data[2] != 0 || current == null)
                return new[] { head.Concat(new byte[] { 0, 0 }).ToArray() };
            return Pages(head.Concat(new byte[] { 1 }).Concat(BitConverter.GetBytes((ushort)current.Length)).Concat(current).ToArray());
        }

        /// <summary>
        /// Six bytes: item id, engine bits with the rate's low nibble above them, the rest of the
        /// rate with the samples in the top two bits, min and max.
        /// </summary>
        void ConfigureChannel(int index, byte[] data)
        {
            if (data.Length != 6 || index >= _working.Count)
                return;
            _working[index] = new ChannelConfig
            {
                Id = BitConverter.ToUInt16(data, 0),
                EngineMask = (byte)(data[2] & 0x0F),
                Rate = (ushort)((data[2] >> 4) | ((data[3] & 0x3F) << 4)),
                Samples = (byte)(data[3] >> 6),
                Min = data[4],
                Max = data[5]
            };
        }

        byte RunningEngines() => (byte)_file.Engines.Select((e, i) => e.Running ? 1 << i : 0).Sum();

        /// <summary>
        /// A channel reading: the item id, then the running-engine bits for the active engines
        /// item, one value for a boat item, or a value for each of the four engine places (0 for
        /// an engine that is missing, stopped or not in the channel).
        /// </summary>
        byte[] Reading(ChannelConfig channel, double now)
        {
            var packet = new List<byte>(BitConverter.GetBytes(channel.Id));
            if (channel.Id == ActiveEnginesId)
            {
                packet.Add(RunningEngines());
                return packet.ToArray();
            }
            var item = _file.Items.FirstOrDefault(i => i.Id == channel.Id);
            if (item == null)
                return null;
            double since = item.Trip ? _tripResetAt : 0;
            if (item.Boat != null)
            {
                var value = Value(item.Boat, now, since, item.Trip);
                if (item.Id == FuelRemainingId && _fuelWrittenAt != null)
                    value += _fuelWritten - Value(item.Boat, _fuelWrittenAt.Value, since, item.Trip);
                packet.AddRange(Encode(item.Type, value / item.Gain));
                return packet.ToArray();
            }
            for (int e = 0; e < 4; e++)
            {
                bool measured = e < item.Engines.Count && e < _file.Engines.Count && _file.Engines[e].Running && (channel.EngineMask & (1 << e)) != 0;
                packet.AddRange(Encode(item.Type, measured ? Value(item.Engines[e], now, since, item.Trip) / item.Gain : 0));
            }
            return packet.ToArray();
        }

        /// <summary>
        /// A trip value starts again from 0 at the last trip reset.
        /// </summary>
        static double Value(Wave wave, double now, double since, bool trip)
        {
            double t = now - since;
            double value = (trip && since > 0 ? 0 : wave.Value) + wave.PerHour * t / 3600;
            if (wave.Period > 0)
                value += wave.Amplitude * Math.Sin(2 * Math.PI * now / wave.Period);
            return value;
        }

        /// <summary>
        /// Little-endian in the type's width ("uint1" to "uint4", "sint1" to "sint4"), rounded and
        /// held to the type's range.
        /// </summary>
        static byte[] Encode(string type, double raw)
        {
            int width = type[type.Length - 1] - '0';
            bool signed = type.StartsWith("s");
            double max = Math.Pow(2, 8 * width - (signed ? 1 : 0)) - 1;
            double min = signed ? -max - 1 : 0;
            long value = (long)Math.Round(Math.Max(min, Math.Min(max, raw)));
            return BitConverter.GetBytes(value).Take(width).ToArray();
        }

        #endregion

        #region Faults

        IEnumerable<FaultEvent> ActiveFaults()
        {
            var now = Now;
            return _file.Faults.Where(f => f.From <= now && (f.Until == null || now < f.Until));
        }

        /// <summary>
        /// Byte 0: fault type (1 universal, 2 legacy) and the engine bit in the high nibble; byte 1:
        /// 1 while active. A legacy fault then has its id; a universal one 7 bytes of packed fields.
        /// </summary>
        static byte[] FaultPacket(FaultEvent fault, bool active)
        {
            bool universal = fault.Kind == "universal";
            var packet = new List<byte> { (byte)((1 << (fault.Engine - 1)) << 4 | (universal ? 1 : 2)), (byte)(active ? 1 : 0) };
            if (!universal)
            {
                packet.AddRange(BitConverter.GetBytes(fault.Id));
                return packet.ToArray();
            }
            ulong packed = (fault.Severity & 0x7ul)
                | (fault.Action & 0x1FFul) << 3
                | (fault.LongId & 0x7FFul) << 12
                | (fault.ShortId & 0x7FFul) << 23
                | (fault.FailureType & 0x7Ful) << 35
                | (fault.Id & 0x3FFFul) << 42;
            packet.AddRange(BitConverter.GetBytes(packed).Take(7));
            return packet.ToArray();
        }

        #endregion
    }
}
