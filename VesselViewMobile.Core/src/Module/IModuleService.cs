/*
 * Declares commands to the connected wireless module and the byte codes sent with them.
 * ExecuteModuleCommand sends one ModuleCommands code with optional byte and uint arguments. The
 * task methods cover reading and checking module identity, starting and stopping broadcasting,
 * factory reset and page configuration. ConnectedModule exposes the module's data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GenericDataAccess.Profile;

namespace VesselViewMobile.Core.Module
{
  public interface IModuleService
  {
    List<uint> DefaultItems { get; set; }

    IModuleData ConnectedModule { get; }

    void Setup();
    /// <summary>
    /// c1 and c2 must always be passed, though either may be null. c4 and c5 default to null, and
    /// there is no c3.
    /// </summary>
    void ExecuteModuleCommand(ModuleCommands command, byte? c1, byte? c2, byte? c4 = null, uint? c5 = null);
    Task GetModuleIDData();
    Task VerifyModuleIDData();
    Task TurnOnBroadCasting();
    Task TurnOffBroadCasting();
    Task FactoryDataReset();
    Task GetDefaultPageConfig(int minPageId, int maxPageId = 0);
    Task SavePageConfig(int pageId);
  }

  /// <summary>
  /// Codes are bytes, so each must stay within 0x00–0xFF, and Simulator takes the top value.
  /// Members are not in numeric order: 0x2D comes before 0x30, 0x28 and 0x1F. Check the whole list
  /// for reuse before adding a code.
  /// </summary>
  public enum ModuleCommands : byte
  {
    CommandVersion = 0x00,
    GetMainAppVersion = 0x01,
    GetBootloaderVersion = 0x02,
    GetWirelessModuleSoftwareID  = 0x03,
    GetWirelessModuleCalibrationID = 0x04,
    GetRadioModel = 0x05,
    GetRadioVersion = 0x06,
    ResetFaultLog = 0x07,
    ResetStartLog = 0x08,
    DownloadFaultLog = 0x09,
    DownloadStartLog = 0x0A,
    GetFaultLogLength = 0x0B,
    GetStartLogLength = 0x0C,
    BroadcastData = 0x0D,
    TripLogAReset = 0x0E,
    TripLogBReset = 0x0F,
    DownloadTripLogA = 0x10,
    DownloadTripLogB = 0x11,
    FactoryReset = 0x12,
    GetShutdownTimerDelay = 0x13,
    SetShutdownTimerDelay = 0x14,
    GetWirelessModuleHardwareVersion = 0x15,
    GetWirelessModuleSerialNumber = 0x16,
    DownloadRPMBandLog = 0x26,
    GetApplicationType = 0x27,
    SetApplicationType = 0x2D,
    SetStartupApplicationType = 0x30,
    ReadPageChannelIDs = 0x28,
    SaveAllConfigPages = 0x1F,

    Simulator = 0xFF,

    /// <summary>
    /// A configure request (the fuel-used reset) goes out as the trip A reset, which clears fuel used.
    /// </summary>
    Configure = TripLogAReset,

    /// <summary>
    /// The user command of the fuel page's reset goes out the same way.
    /// </summary>
    UTIL_USER_COMMAND = TripLogAReset
  }

  public enum ConfigurationType : byte
  {
    SendNavigationRequest = 0
  }

  public enum NavigationTypes : byte
  {
    FuelUsedReset = 0
  }

  public enum ModuleCommandDownloadFlags : byte
  {
    Null = 0,
    Download = 1
  }

  /// <summary>
  /// Each engine is one bit, so engines combine by OR. For example, Engine1 | Engine3 gives 5.
  /// </summary>
  public enum  ModuleCommandEngineFlags : byte
  {
    Engine1 = 1,
    Engine2 = 2,
    Engine3 = 4,
    Engine4 = 8
  }

  public enum ModuleCommandEnableFlags : byte
  {
    Disable = 0,
    Enable = 1
  }

  public enum ModuleCommandResetFlags : byte
  {
    Null = 0,
    Reset = 1
  }

  /// <summary>
  /// Values are implicit, running from 0 for Marine to 5 for Diagnostics, so reordering or
  /// inserting members changes them.
  /// </summary>
  public enum ModuleApplicationTypeFlags : byte
  {
    Marine,
    Automotive,
    Fleet,
    MarineRacing,
    NMEA,
    Diagnostics
  }

  public enum ModuleStates
  {
    ReadModuleData,
    ReadModuleRecord,
    VerifyModuleData,
    UpdateModuleData,
    Completed
  }
}
