/*
 * Reads engine and general user variables from a BLE module one at a time, stores them on the boat
 * profile, and can write the fuel onboard value back. The constructor sorts the configured
 * SmartCraft items into per-engine and general lists. A read run builds a working set and steps
 * through it with ReadNextUserVar. Requests are written at once, or through OnDescriptorWrite
 * after notifications are enabled. Replies arrive through OnCharacteristicChanged, which parses
 * them and requests the next item. A timed wait retries, then disconnects; bad data or a
 * disconnect stops the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.DeviceData.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Shared;
using VesselViewMobile.Shared.BLE.Models;
using VesselViewMobile.Shared.Data.Models;
using Xamarin.Forms;

namespace VesselViewMobile.Core.Engine
{
  public class UserVarHelper
  {
    private GATTService _serviceInfo;
    private EngineServiceConfig _config;
    private IProfileService _profileService;
    private string _descriptorUUID;
    private SmartCraftData _scData;
    private List<SmartCraftDataItem> _generalUserVars;
    private Dictionary<int, List<SmartCraftDataItem>> _engineUserVars;
    private List<SmartCraftDataItem> _workingSet;
    private IBLEService _BLE;
    private EngineUserVarData _userVarData;
    /// <summary>
    /// Static, so all instances share it. When true, the next request first enables notifications
    /// and the write waits for OnDescriptorWrite; when false, the request is written immediately.
    /// </summary>
    private static bool _setNotificaticationIndicate = true;
    /// <summary>
    /// Position in _workingSet of the variable being read; WaitForUserVar compares it to tell
    /// whether a reply arrived during its wait.
    /// </summary>
    private int _currentUserVarIndex;
    private SmartCraftDataItem _currentUserVar;
    public delegate void UserVarsRead(object sender, EventArgs e);
    public event UserVarsRead FinishedReadingUserVars;
    public delegate void BadDataDetected(object sender, EventArgs e);
    public event BadDataDetected UserVarBadDataDetected;
    private CancellationTokenSource _waitCancelToken;
    private bool _readingUserVars;
    private bool _readingGeneralUserVars;
    private bool _currentUserVarSet;
    /// <summary>
    /// Incremented on every ReadNextUserVar call and cleared only after a complete reply.
    /// </summary>
    private int _tryCount;
    /// <summary>
    /// Set while a reply spans several packets; it doubles the reply wait and holds back the index
    /// advance until the last packet parses.
    /// </summary>
    private bool _hasMultiplePackets;
    private BLECharacteristicInfo _currentUVchar;
    /// <summary>
    /// Highest engine list that BuildWorkingSet includes; taken from the profile, or 4 if there is
    /// no current profile.
    /// </summary>
    private int _EngineCount = 4;

    #region ctor/methods
    public UserVarHelper(GATTService serviceinfo, EngineServiceConfig config, SmartCraftData scdata, string descriptorUUID)
    {
      _serviceInfo = serviceinfo;
      _config = config;
      _scData = scdata;
      _descriptorUUID = descriptorUUID;

      _profileService = DependencyService.Get<IProfileService>();
      _EngineCount = _profileService.Current?.NumberOfEngines ?? 4;

      MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED);
      MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED, (sender, arg) =>
      {
        CleanupOnDisconnect();
      });

      InitUserVarData();
      GetUserVars();
      SetupBLE();
    }

    public void UnsubscribeFromMessages()
    {
      MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED);
    }

    private void InitUserVarData()
    {
      _generalUserVars = new List<SmartCraftDataItem>();
      _engineUserVars = new Dictionary<int, List<SmartCraftDataItem>>();
      // Keys 1 to 4 are always created, so lookups for engines 1 to 4 find a list, even an empty
      // one.
      for (int e = 1; e < 5; e++)
      {
        var list = new List<SmartCraftDataItem>();
        _engineUserVars.Add(e, list);
      }
    }

    private void GetUserVars()
    {
      //Loop through config items and collect the SCDataItems that correspond.
      if (_config != null)
      {
        try
        {
          List<SmartCraftDataItem> items = new List<SmartCraftDataItem>();
          foreach (var uvconfig in _config.UserVars)
          {
            // Config entries with no item of the same UniversalId are skipped; a UniversalId
            // repeated in the config adds the same item twice.
            SmartCraftDataItem item = _scData.DataItems.Where((di) => di.UniversalId == uvconfig.UniversalId).FirstOrDefault();
            if (item != null)
            {
              items.Add(item);
            }
          }

          //add SCDataItems to the correct list items GeneralUserVars, or Engine1UserVars etc..
          foreach (var item in items)
          {
            var found = false;
            // An item goes to the first engine, checked 1 to 4, whose digit appears anywhere in
            // its name; e.g. a name with "2" but no "1" goes to engine 2, and a name with none of
            // those digits is general.
            for (int e = 1; e < 5; e++)
            {
              if (item.Name.Contains(e.ToString()))
              {
                _engineUserVars[e].Add(item);
                found = true;
                break;
              }
            }

            if (!found) _generalUserVars.Add(item);
          }
        }
        catch (Exception ex)
        {
          // A failure is only logged; the lists keep what was added before it and construction
          // continues.
          SystemLog.Instance.Info(ex.Message);
        }
      }

      _userVarData = new EngineUserVarData();
      _config = null;
      _scData = null;
    }

    private void SetupBLE()
    {
      _BLE = DependencyService.Get<IBLEService>();
    }

    #endregion

    #region Read Methods

    public async Task ReadGeneralUserVars()
    {
      await PurgeUserVarReadBuffer();

      SystemLog.Instance.Info("ReadGeneralUserVars");
      _waitCancelToken = new CancellationTokenSource();
      _currentUserVarIndex = 0;
      _readingGeneralUserVars = true;
      _setNotificaticationIndicate = true;

      // With no general variables, no request is made and no completion event is raised, but
      // _readingGeneralUserVars stays true.
      if (_generalUserVars.Any())
      {
        _workingSet = new List<SmartCraftDataItem>();
        _workingSet.AddRange(_generalUserVars);

        await ReadNextUserVar();
      }
    }

    public async Task ReadAllUserVars()
    {
      await PurgeUserVarReadBuffer();

      SystemLog.Instance.Info("ReadAllUserVars");
      _waitCancelToken = new CancellationTokenSource();
      _currentUserVarIndex = 0;
      _readingUserVars = true;
      _setNotificaticationIndicate = true;

      BuildWorkingSet();
      await ReadNextUserVar();
    }

    /// <summary>
    /// Engine lists come first in engine order, then the general list; e.g. with two engines:
    /// engine 1 items, engine 2 items, then general items.
    /// </summary>
    private void BuildWorkingSet()
    {
      _workingSet = new List<SmartCraftDataItem>();
      for (int e = 1; e <= _EngineCount; e++)
      {
        var list = _engineUserVars[e];
        _workingSet.AddRange(list);
      }
      if (_generalUserVars.Any()) _workingSet.AddRange(_generalUserVars);
    }

    /// <summary>
    /// Passes a characteristic description with data 0x00 to SetCharacteristicNotification rather
    /// than WriteCharacteristic, then pauses 500 ms before the caller continues.
    /// </summary>
    private async Task PurgeUserVarReadBuffer()
    {
      SystemLog.Instance.Info("PurgeUserVarReadData");
      List<byte> content = new List<byte>();
      content.Add(0x00);

      BLECharacteristicInfo bci = BluetoothHelper.BuildBCI(_serviceInfo);
      bci.Data = content.ToArray();
      bci.DescriptorUUID = _descriptorUUID;
      bci.Notify = true;
      SetUserVarIndication(bci);

      await Task.Delay(500);
    }

    private async Task ReadNextUserVar()
    {
      // The index is not reset here; a retried read continues from the current index unless
      // ReadAllUserVars, bad data or a disconnect has set it back to 0.
      if (_readingUserVars || _readingGeneralUserVars)
      {
        if (_currentUserVarIndex < _workingSet.Count)
        {
          _currentUserVar = _workingSet[_currentUserVarIndex];

          SystemLog.Instance.Info("UserVarHelper ReadNextUserVar : _currentUserVar=" + _currentUserVar.Name);
          //reset trigger
          _currentUserVarSet = false;
          _tryCount++;
          SetToReadCurrentUserVar();

          // Each request starts its own timed wait; an earlier wait that wakes after the index has
          // moved on does nothing.
          await WaitForUserVar(_currentUserVarIndex, _waitCancelToken.Token);
        }
        else
        {
          // Working set exhausted: a full read stores everything on the profile, and a general
          // read stores only fuel onboard; both then raise FinishedReadingUserVars.
          if (_readingUserVars)
          {
            _readingUserVars = false;
            if (UpdateBoatProfile())
            {
              FinishedReadingUserVars(this, new EventArgs());
            }
          }
          else if (_readingGeneralUserVars)
          {
            _readingGeneralUserVars = false;
            _profileService.Current.SetFuelOnboard(_userVarData.FuelOnboard);
            FinishedReadingUserVars(this, new EventArgs());
          }
        }
      }
    }

    /// <summary>
    /// The request is the UniversalId as two bytes in the platform's byte order, followed by 0x00;
    /// on a little-endian device, id 0x1234 gives 34 12 00. It is kept in _currentUVchar so that
    /// OnDescriptorWrite can send it.
    /// </summary>
    private void SetToReadCurrentUserVar()
    {
      if (_currentUserVar != null)
      {
        List<byte> content = new List<byte>();
        content.AddRange(BitConverter.GetBytes((ushort)_currentUserVar.UniversalId));
        content.Add(0x00);

        BLECharacteristicInfo bci = BluetoothHelper.BuildBCI(_serviceInfo);
        bci.Data = content.ToArray();
        bci.DescriptorUUID = _descriptorUUID;
        bci.Notify = true;
        _currentUVchar = bci;
        if (_setNotificaticationIndicate)
        {
          SetUserVarIndication(bci);
          _setNotificaticationIndicate = false;
        }
        else
        {
          WriteCurrentUserVar();
        }
      }
    }

    private async Task WaitForUserVar(int currentIndex, CancellationToken token)
    {
      if (token.IsCancellationRequested)
      {
        SystemLog.Instance.Info("UserVar Timeout Cancelled before start");
      }
      var index = currentIndex;

      // Reply timeout is 3000 ms, or 6000 ms while a multi-packet reply is in progress.
      int delay = 3000;
      if (_hasMultiplePackets) delay = delay * 2;

      //wait before checking whether the current user var arrived
      await Task.Delay(delay);

      if (_readingUserVars || _readingGeneralUserVars)
      {
        // Acts only if no reply completed and the index has not moved since this wait began;
        // otherwise a later request owns the timeout.
        if (!_currentUserVarSet && _currentUserVarIndex == index)
        {
          // Trace: the first request sets the tries to 1, a retry to 2, a second retry to 3; the
          // third timeout fails this test and disconnects, so each variable gets three attempts.
          if (_tryCount < 3)
          {
            if (_BLE.IsModuleConnected)
            {
              var RETRY = "***TIMEOUT*** RETRYING ++ ***" + _currentUserVar.Name + "***";
              SystemLog.Instance.Info(RETRY);

              // Forcing the flag makes the retry re-enable notifications, so its write waits for
              // OnDescriptorWrite again.
              _setNotificaticationIndicate = true;
              await Task.Delay(500);
              await PurgeUserVarReadBuffer();
              await ReadNextUserVar();
            }
          }
          else
          {
            var FINISHED = "***RETRY COUNT EXCEEDED***  ++ ***" + _currentUserVar.Name + "*** DISCONNECTING!";
            SystemLog.Instance.Info(FINISHED);
            if (_BLE.IsModuleConnected)
            {
              await _BLE.Disconnect(true, true);
            }
          }
        }
      }
    }

    private void SetUserVarIndication(BLECharacteristicInfo bci)
    {
      _BLE.SetCharacteristicNotification(bci, true);
    }

    /// <summary>
    /// Sends the pending request once notification setup is reported for the same characteristic
    /// UUID, and only during a read or write run.
    /// </summary>
    public void OnDescriptorWrite(BLECharacteristicData bcd)
    {
      if (_currentUVchar != null && string.Equals(bcd.UUID, _currentUVchar.CharacteristicUUID))
      {
        if (_readingUserVars || _readingGeneralUserVars || _writingUserVars)
        {
          WriteCurrentUserVar();
        }
      }
    }

    private void WriteCurrentUserVar()
    {
      if (_currentUVchar != null)
      {

        SystemLog.Instance.Info("UserVarHelper.WriteCurrentUserVar : name=" + _currentUVchar.Name + " ServiceUUID=" + _currentUVchar.ServiceUUID + " CharacteristicUUID=" + _currentUVchar.CharacteristicUUID + " data=" + BitConverter.ToString(_currentUVchar.Data));

        _BLE.WriteCharacteristic(_currentUVchar);
        _didWrite = true;
      }
    }

    private bool _didWrite = false;
    private bool _writingUserVars = false;
    /// <summary>
    /// During a read, a notification from the current characteristic feeds the parser and returns;
    /// during a fuel write, it completes the write. Notifications from other characteristics, or
    /// before any request was written, are dropped.
    /// </summary>
    public async Task OnCharacteristicChanged(BLECharacteristicData bcd)
    {
      SystemLog.Instance.Info("UserVarHelper.OnCharacteristicChanged beforeDataCheck : bcd.Data=" + BitConverter.ToString(bcd.Data));

      BluetoothHelper.CheckData(bcd);

      if (_currentUVchar != null && string.Equals(bcd.UUID, _currentUVchar.CharacteristicUUID))
      {
        if (_readingUserVars || _readingGeneralUserVars)
        {
          if (_didWrite)
          {
            CheckUserVarLength(bcd.Data);

            SystemLog.Instance.Info("UserVarHelper.OnCharacteristicChanged : bcd.Status=" + bcd.Status + ", bcd.UUID=" + bcd.UUID + ", bcd.Data=" + BitConverter.ToString(bcd.Data));

            await UpdateCurrentUserVar(bcd);
            return;
          }
        }

        if (_writingUserVars)
        {
          if (_didWrite)
          {
            VerifyUserVarWrite(bcd);
          }
        }
      }
    }

    /// <summary>
    /// Reads bytes 4 and 5 as a length and adds 6. A packet counts as the first of several when
    /// that total exceeds 20 and the packet is exactly 20 bytes; e.g. a length of 30 gives 36, so a
    /// full packet sets the flag. Packets of 6 bytes or fewer are not inspected, and the flag is
    /// never cleared here.
    /// </summary>
    private void CheckUserVarLength(byte[] data)
    {
      if (data.Length > 6)
      {
        //the system sometimes returns more than the max packet size
        //in two parts.
        UInt16 length = BitConverter.ToUInt16(data, 4);

        if (6 + length > 20)
        {
          if (data.Length == 20) _hasMultiplePackets = true;
        }
      }
    }

    /// <summary>
    /// While a multi-packet reply is incomplete nothing advances. Once it is complete, the index
    /// moves only if the run is still active; after bad data it stays at 0, and ReadNextUserVar
    /// requests nothing.
    /// </summary>
    private async Task UpdateCurrentUserVar(BLECharacteristicData bcd)
    {
      await AddToEngineUserVar(bcd);

      if (!_hasMultiplePackets)
      {
        _didWrite = false;

        //increment and reset writing flag
        if (_readingUserVars || _readingGeneralUserVars) _currentUserVarIndex++;
        _currentUserVarSet = true;
        _tryCount = 0;

        await ReadNextUserVar();
      }
    }

    /// <summary>
    /// Anything other than "more" or the two error names counts as the value; the value is stored
    /// after a pause of 200 ms for multi-packet replies and 100 ms otherwise.
    /// </summary>
    private async Task AddToEngineUserVar(BLECharacteristicData bcd)
    {
      string parsedUserVarData = BluetoothHelper.ParseUserVar(bcd.Data, _workingSet);
      if (string.Equals(parsedUserVarData, "more"))
      {
        var MORE = "UserVar " + _currentUserVar.Name + " Wait for more packets.";

        SystemLog.Instance.Info(MORE);
      }
      else if (string.Equals(parsedUserVarData, UserVarResponse.OutofOrder.ToString()))
      {
        //ERROR - need to start over.
        BadorMissingDataDetected();
      }
      else if (string.Equals(parsedUserVarData, UserVarResponse.WrongSize.ToString()))
      {
        BadorMissingDataDetected();
      }
      else
      {
        _waitCancelToken.Cancel();

        var MSG = "UserVar " + _currentUserVar.Name + " ***SUCCESS** = [" + parsedUserVarData + "]";
        SystemLog.Instance.Info(MSG);

        if (_hasMultiplePackets)
        {
          // Clearing the flag here lets UpdateCurrentUserVar advance past this last packet.
          _hasMultiplePackets = false;
          await Task.Delay(100);
        }
        await Task.Delay(100);
        
        UpdateEngineUserVarData(parsedUserVarData);
      }
    }

    private void UpdateEngineUserVarData(string value)
    {
      // Names map to EngineUserVarData properties by dropping spaces, e.g. "Fuel Onboard" becomes
      // FuelOnboard; a name with no matching declared property is ignored.
      string prop = _currentUserVar.Name.Replace(" ", "");
      var property = typeof(EngineUserVarData).GetTypeInfo().DeclaredProperties.Where<System.Reflection.PropertyInfo>(item => item.Name == prop).FirstOrDefault();
      if (property != null)
      {
        if (string.Equals(prop, "FuelOnboard"))
        {
          double fuelOnBoard = 0;
          // Converting to int rounds halves to even: 12.5 becomes 12 and 13.5 becomes 14. Text
          // that does not parse leaves the old value.
          if (double.TryParse(value, out fuelOnBoard))
          {
            property.SetValue(_userVarData, Convert.ChangeType(fuelOnBoard, typeof(int)));
          }
        }
        else
        {
          //GET THIS ONE RIGHT - NEED IT!
          if (prop.Contains("SoftwareId") && value.Length == 0)
          {
            // An empty software id aborts the whole run instead of being stored; other empty
            // values are stored as empty strings.
            BadorMissingDataDetected();
          }
          else
          {
            property.SetValue(_userVarData, value);
          }
        }
      }
    }

    /// <summary>
    /// Stops both read modes, discards all values read so far and raises UserVarBadDataDetected; no
    /// new read is started here.
    /// </summary>
    private void BadorMissingDataDetected()
    {
      SystemLog.Instance.Error("UserVarHelper.BadDataDetected : Bad or Missing SoftwareID. Starting over. Msg: ");

      _readingUserVars = false;
      _readingGeneralUserVars = false;
      _currentUserVarIndex = 0;
      _userVarData = new EngineUserVarData();

      UserVarBadDataDetected(this, new EventArgs());
    }

    /// <summary>
    /// Unlike bad data, a disconnect keeps the values already read in _userVarData; the next read
    /// still starts from the first variable.
    /// </summary>
    private void CleanupOnDisconnect()
    {
      SystemLog.Instance.Info("UserVarHelper.CleanupOnDisconnect : Resetting working state.");
      _readingUserVars = false;
      _readingGeneralUserVars = false;
      _currentUserVarIndex = 0;
    }

    /// <summary>
    /// Stores all four engines' ids and sanitized serial numbers, marks setup complete and stores
    /// fuel onboard; it returns true in every case, so the completion event always follows.
    /// </summary>
    private bool UpdateBoatProfile()
    {
      _profileService.SetSoftwareIds(
          _userVarData.Engine1SoftwareId,
          _userVarData.Engine2SoftwareId,
          _userVarData.Engine3SoftwareId,
          _userVarData.Engine4SoftwareId);

      _profileService.SetCalibrationIds(
        _userVarData.Engine1CalibrationId,
        _userVarData.Engine2CalibrationId,
        _userVarData.Engine3CalibrationId,
        _userVarData.Engine4CalibrationId);

      _profileService.SetSerialNumbers(
        SanitizeSerialNumberData(_userVarData.Engine1SerialNumber),
        SanitizeSerialNumberData(_userVarData.Engine2SerialNumber),
        SanitizeSerialNumberData(_userVarData.Engine3SerialNumber),
        SanitizeSerialNumberData(_userVarData.Engine4SerialNumber), true);

      _profileService.Current.SetSetupComplete(true);
      _profileService.Current.SetFuelOnboard(_userVarData.FuelOnboard);

      SystemLog.Instance.Debug($"Boat Profile updated:SoftwareId");
      SystemLog.Instance.Debug($"Boat Profile updated:IsSetupComplete");

      return true;
    }

    private void VerifyUserVarWrite(BLECharacteristicData bcd)
    {
      _didWrite = false;
      _writingUserVars = false;
    }
    #endregion Read Methods

    /// <summary>
    /// With the flag cleared, the request is written at once; if no general variable is named
    /// exactly "Fuel Onboard", nothing is sent, but write mode stays set.
    /// </summary>
    public void WriteToFuelOnBoard(decimal data)
    {
      _currentUserVar = GetUserVar("Fuel Onboard");

      _writingUserVars = true;
      _setNotificaticationIndicate = false;

      SetToWritedCurrentUserVar(data.ToString(), _currentUserVar, DataType.Decimal);
    }

    private SmartCraftDataItem GetUserVar(string name)
    {
      foreach (var generalUserVar in _generalUserVars)
      {
        if (string.Equals(generalUserVar.Name, name))
        {
          return generalUserVar;
        }
      }
      return null;
    }

    /// <summary>
    /// The write request is the two id bytes, then 0x01 where a read request has 0x00, then the
    /// value encoded for the item and type.
    /// </summary>
    private void SetToWritedCurrentUserVar(string towrite, SmartCraftDataItem item, DataType type)
    {
      if (_currentUserVar != null)
      {
        List<byte> content = new List<byte>();
        content.AddRange(BitConverter.GetBytes((ushort)_currentUserVar.UniversalId));
        content.Add(0x01);

        byte[] userVarData = BluetoothHelper.ParseUserVarEntry(
            item, towrite, type);

        content.AddRange(userVarData);

        BLECharacteristicInfo bci = BluetoothHelper.BuildBCI(_serviceInfo);
        bci.Data = content.ToArray();
        bci.DescriptorUUID = _descriptorUUID;
        bci.Notify = true;
        _currentUVchar = bci;
        if (_setNotificaticationIndicate)
        {
          SetUserVarIndication(bci);
          _setNotificaticationIndicate = false;
        }
        else
        {
          WriteCurrentUserVar();
        }
      }
    }

    #region Test Methods
    public void TestUserVar()
    {
    }

    public void ReadUserVar(string uservar)
    {
    }
    #endregion

    /// <summary>
    /// Returns the serial without NUL characters and outer spaces if it is a letter or digit, then
    /// a letter or digit not followed by six zeros, then six digits, ignoring case. E.g.
    /// "2B654321\0" gives "2B654321"; "2B000000", "12345", null and blank input give null.
    /// </summary>
    private string SanitizeSerialNumberData(string serialNumber)
    {
      //100000000-ZZZZZZZZZ excluding ssn#000000
      var RegEx = @"(\A([0-9]|[A-Z])(([0-9]|[A-Z])(?!000000))(\d{6}\Z))";

      //Rule out obvious wrongy non matches
      if (string.IsNullOrWhiteSpace(serialNumber)) return null;

      //remove null terminators and trim
      var cleanSN = serialNumber?
                                    .Replace("\0", "")?
                                    .Trim();

      if (!System.Text.RegularExpressions.Regex.IsMatch(cleanSN,
                                                        RegEx,
                                                        System.Text.RegularExpressions.RegexOptions.IgnoreCase,
                                                        TimeSpan.FromMilliseconds(250))) cleanSN = null;

      return cleanSN;
    }
  }

  /// <summary>
  /// Holds only the string key PageSetupComplete in a static field.
  /// </summary>
  public class PageSetupCompleteResponder
  {
    public static string Message = "PageSetupComplete";
  }
}
