// Stand-in for the boat's wireless module (a device, not code): the contents of its data file, module.json.
using System.Collections.Generic;

namespace WirelessModule
{
    /// <summary>
    /// What the module is and measures: its name and address, its versions and ids, its GATT
    /// table, its saved channel configuration, its engines, the values it measures, the settings
    /// it keeps and the faults it raises.
    /// </summary>
    public sealed class ModuleFile
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public int Rssi { get; set; }
        public bool Bonded { get; set; }
        public int AdvertisingMs { get; set; } = 250;
        public ModuleVersions Versions { get; set; }
        public ModuleTexts Texts { get; set; }
        public byte ApplicationType { get; set; }
        public ModuleGatt Gatt { get; set; }
        public List<ChannelConfig> Channels { get; set; }
        public List<EngineState> Engines { get; set; }
        public List<MeasuredItem> Items { get; set; }
        public List<SettingValue> Settings { get; set; }
        public List<FaultEvent> Faults { get; set; }
    }

    /// <summary>
    /// Versions as the app shows them, "major.minor.patch-build".
    /// </summary>
    public sealed class ModuleVersions
    {
        public string Command { get; set; }
        public string MainApp { get; set; }
        public string Bootloader { get; set; }
        public string Radio { get; set; }
        public string Hardware { get; set; }
    }

    public sealed class ModuleTexts
    {
        public string SerialNumber { get; set; }
        public string SoftwareId { get; set; }
        public string CalibrationId { get; set; }
        public string RadioModel { get; set; }
    }

    /// <summary>
    /// The UUIDs of the module's services and characteristics.
    /// </summary>
    public sealed class ModuleGatt
    {
        public string GenericAccess { get; set; }
        public string DeviceName { get; set; }
        public string ModuleService { get; set; }
        public string Command { get; set; }
        public string EngineService { get; set; }
        public string EngineStatus { get; set; }
        public List<string> Channels { get; set; }
        public string Settings { get; set; }
        public string FaultService { get; set; }
        public string FaultAlerts { get; set; }
    }

    /// <summary>
    /// What one data channel carries: the data item, the engines (bit 0 = engine 1) and how often,
    /// in tenths of a second, as the app writes it in a channel configuration.
    /// </summary>
    public sealed class ChannelConfig
    {
        public ushort Id { get; set; }
        public byte EngineMask { get; set; }
        public ushort Rate { get; set; }
        public byte Samples { get; set; }
        public byte Min { get; set; }
        public byte Max { get; set; }

        public ChannelConfig Copy() => (ChannelConfig)MemberwiseClone();
    }

    public sealed class EngineState
    {
        public bool Running { get; set; }
    }

    /// <summary>
    /// A data item the module measures, sent as Type (e.g. "uint2", "sint2") in units of Gain:
    /// one value per engine, or one for the boat. A Trip item counts from the last trip reset.
    /// </summary>
    public sealed class MeasuredItem
    {
        public ushort Id { get; set; }
        public string Type { get; set; }
        public double Gain { get; set; } = 1;
        public bool Trip { get; set; }
        public List<Wave> Engines { get; set; }
        public Wave Boat { get; set; }
    }

    /// <summary>
    /// A value over the seconds t since the module was powered:
    /// Value + PerHour * t / 3600 + Amplitude * sin(2 pi t / Period).
    /// </summary>
    public sealed class Wave
    {
        public double Value { get; set; }
        public double PerHour { get; set; }
        public double Amplitude { get; set; }
        public double Period { get; set; }
    }

    /// <summary>
    /// A setting the module keeps and the app reads or writes: text, or a number of Type in raw
    /// units.
    /// </summary>
    public sealed class SettingValue
    {
        public ushort Id { get; set; }
        public string Type { get; set; }
        public string Text { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// A fault of one engine (1 to 4), active from From until Until seconds after power-on (for
    /// good without Until). Kind "legacy" has only an Id; "universal" has the other fields too.
    /// </summary>
    public sealed class FaultEvent
    {
        public int Engine { get; set; }
        public string Kind { get; set; }
        public ushort Id { get; set; }
        public byte FailureType { get; set; }
        public ushort ShortId { get; set; }
        public ushort LongId { get; set; }
        public ushort Action { get; set; }
        public byte Severity { get; set; }
        public double From { get; set; }
        public double? Until { get; set; }
    }
}
