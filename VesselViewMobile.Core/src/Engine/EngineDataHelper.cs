/*
 * Turns incoming BLE characteristic payloads into per-engine values. The first two payload bytes
 * select a channel from a lookup table that the constructor builds from the channels and data
 * items. The payload is then decoded into up to four values, scaled by the item's gain and
 * converted to imperial units when metric is off. Each value is written by reflection onto the
 * EngineData property whose name matches the item name with spaces removed. The shared EngineData
 * list, the active-engine flags, the fuel arrival flags and the last-published runtimes decide
 * when NewEngineData fires. Initialize must read the engine count before building the data store,
 * and that store must exist before any update arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.DeviceData;
using VesselViewMobile.Core.DeviceData.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Extensions;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Shared.BLE.Models;
using Xamarin.Forms;

namespace VesselViewMobile.Core.Engine
{
    public class EngineDataHelper
    {
        #region Private Propeties
        
        /// <summary>
        /// Multiplicative factors for converting metric values to imperial units.
        /// </summary>
        const double LITERS_TO_GALLONS = .264172;
        const double LITERS_TO_UKGALLONS = .219969;
        const double METER_TO_FEET = 3.2808399;
        const double KILOMETER_TO_MILE = .62137119;
        const double KILOMETER_TO_NAUTICALMILE = .539957;
        const double KPA_TO_PSI = .145037738;

        private List<BLECharacteristicInfo> _channels;
        private List<SmartCraftDataItem> _channelData;
        /// <summary>
        /// Engine slots created in the data store. GetEngineSettings sets this to 4, and runtime
        /// handling indexes four entries.
        /// </summary>
        private int _EngineCount = 4;
        /// <summary>
        /// Keyed by data item UniversalId, which equals the channel ID taken from the first two
        /// payload bytes.
        /// </summary>
        private Dictionary<UInt32, ChannelDataItemPair> _ChannelLookupTable;
        private List<EngineData> _EngineData;
        /// <summary>
        /// Runtimes published last time, or null before the first runtime update.
        /// </summary>
        private List<double> _oldEngineRuntimeData;
        /// <summary>
        /// Initialised to STANDARD and not reassigned in this class, so ConvertToUnitType runs on
        /// every decoded payload.
        /// </summary>
        private UnitType _UnitConversion = UnitType.STANDARD;
        /// <summary>
        /// Fuel arrival flags. They collect FuelBurnedTripA, FuelFlowTotal and FuelRemaining until
        /// all three have been seen, then reset together.
        /// </summary>
        private bool _receivedFuelBurnedTripA = false;
        private bool _recievedFuelFlowTotal = false;
        private bool _recievedFuelRemaining = false;
        /// <summary>
        /// Starts at -1, so the first active-engine check differs from any non-negative count.
        /// </summary>
        private int _oldEngineCount = -1;
        private bool _isMetric;
        private IUserSettings _userSettings;
        private ActiveEngines _activeEngines;
        #endregion

        public delegate void EngineDataChanged(object sender, EngineDataEventArgs e);
        public event EngineDataChanged NewEngineData;

        /// <summary>
        /// Returns the live list, not a copy. Later updates keep changing the objects it holds, and
        /// the same list is passed in every event.
        /// </summary>
        public List<EngineData> GetCurrentEngineData()
        {
            return _EngineData;
        }

        #region Public
        /// <summary>
        /// The metric setting is read once here. After that it changes only through the
        /// UnitsOfMeasureUpdated message.
        /// </summary>
        public EngineDataHelper(List<BLECharacteristicInfo> channels, List<SmartCraftDataItem> dataitems)
        {
            _channels = channels;
            _channelData = dataitems;
            _userSettings = DependencyService.Get<IUserSettings>();
            _isMetric = _userSettings.IsMetric;
            Initialize();
        }

        /// <summary>
        /// Call this when discarding the helper, so MessagingCenter stops invoking the unit-change
        /// callback on this instance.
        /// </summary>
        public void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<UserSettings>(this, "UnitsOfMeasureUpdated");
        }

        #endregion
        #region Private Methods
        void Initialize()
        {
            // Unsubscribing first keeps this instance at a single subscription even if Initialize
            // ran again.
            MessagingCenter.Unsubscribe<UserSettings>(this, "UnitsOfMeasureUpdated");
            MessagingCenter.Subscribe<UserSettings, bool>(this, "UnitsOfMeasureUpdated", (sender, arg) => { UnitOfMeasureSettingChanged(arg); });
            GetEngineSettings();

            BuildDataStore();
            BuildChannelTable();
            _activeEngines = new ActiveEngines();
        }

        void UnitOfMeasureSettingChanged(bool isMetric)
        {
            _isMetric = isMetric;
        }

        void GetEngineSettings()
        {
            _EngineCount = 4;
        }

        void BuildDataStore()
        {
            _EngineData = new List<EngineData>();
            for (int i = 0; i < _EngineCount; i++)
            {
                EngineData data = new EngineData() { EngineID = (i + 1) };
                _EngineData.Add(data);
            }
        }

        void BuildChannelTable()
        {
            try
            {
                _ChannelLookupTable = new Dictionary<UInt32, ChannelDataItemPair>();
                if ((_channels != null) && (_channelData != null))
                {
                    for (int i = 0; i < _channels.Count; i++)
                    {
                        ChannelDataItemPair pair = new ChannelDataItemPair();
                        pair.Channel = _channels[i];

                        // When no data item matches the channel ID, that channel is skipped and
                        // the table build continues with the next one.
                        SmartCraftDataItem sc = GetSCDataitembyID(_channels[i].ID);
                        
                        if (sc != null)
                        {
                            pair.SCDataItem = sc;
                        }
                        else
                        {
                            continue;
                        }

                        // A channel ID that appears twice makes Dictionary.Add throw. The catch
                        // below only logs it, so the table keeps only the entries added before
                        // that point.
                        _ChannelLookupTable.Add(pair.SCDataItem.UniversalId, pair);
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Info(ex.Message);
            }
        }

        SmartCraftDataItem GetSCDataitembyID(UInt32 id)
        {
            if (_channelData != null)
            { 
                // Returns the first data item with a matching UniversalId, or null when none
                // matches.
                return (from sc in _channelData where sc.UniversalId == id
                        select sc).FirstOrDefault();
            }
            else return null;
        }
        #endregion

        #region Public Methods
        public void UpdateEngineData(BLECharacteristicData bcd)
        {
           // Payloads rejected by CheckData, and channels missing from the lookup table (null from
           // FormatByUnitType), change nothing and raise no event.
           if(BluetoothHelper.CheckData(bcd))
           {
               Tuple<ChannelData, SmartCraftDataItem> tdata = FormatByUnitType(bcd);

               if (tdata != null)
               {
                  ChannelData cData = tdata.Item1;
                  if (_UnitConversion == UnitType.STANDARD)
                  {
                      cData = ConvertToUnitType(tdata);
                  }
                  UpdateAllEngineData(new Tuple<ChannelData, SmartCraftDataItem>(cData, tdata.Item2));
               }
           }
        }

        /// <summary>
        /// Formats the engine data by unit conversion type.
        /// </summary>
        /// <returns>The engine data.</returns>
        /// <param name="bcd">Data.</param>
        Tuple<ChannelData, SmartCraftDataItem> FormatByUnitType(BLECharacteristicData bcd)
        {
            string raw = BluetoothHelper.ByteArrayToHexString(bcd.Data);
            UInt32 id = GetChannelID(raw);
            // An unknown channel ID is logged and null is returned, so the caller drops the
            // payload.
            if (_ChannelLookupTable.ContainsKey(id))
            {
                SmartCraftDataItem scdata = _ChannelLookupTable[id].SCDataItem;
                return new Tuple<ChannelData, SmartCraftDataItem>(ParseAndFormateEngineData(bcd.Data, scdata), scdata);
            }
            else
            {
                SystemLog.Instance.Wtf(string.Format("ChannelNotFound with ID: {0}", id));
            }

            return null;
        }

        ChannelData ParseAndFormateEngineData(byte[] data, SmartCraftDataItem item)
        {
           
            ChannelData cdata = new ChannelData();
           
            int size = BluetoothHelper.GetDataItemTypeSize(item.Type);
            // Bytes 0–1 hold the channel ID, so values start at byte 2.
            int offset = 2;
            byte[] raw = data.Slice(offset, offset + size);

			if (size > 0)
			{
				// The active-engines item (ID 10000) updates _activeEngines instead of producing
				// values, so its ConvertedData stays empty. A size of 0 also leaves it empty.
				if (item.UniversalId == 10000)
				{
					GetActiveEngines(data, item);
				}
				else
				{
                    // Four consecutive values are read, one per engine, each size bytes long. With
                    // size 2 they come from bytes 2–3, 4–5, 6–7 and 8–9. Slice clamps the end to
                    // the payload length, so a short payload yields shorter or empty slices.
                    double value = BluetoothHelper.ConvertBytesToDataItemType(raw, item);
                    value = value * item.Gain;
					cdata.ConvertedData.Add(value);

                    offset += size;
					raw = data.Slice(offset, offset + size);
					value = BluetoothHelper.ConvertBytesToDataItemType(raw, item);
                    value = value * item.Gain;
					cdata.ConvertedData.Add(value);

					offset += size;
					raw = data.Slice(offset, offset + size);
					value = BluetoothHelper.ConvertBytesToDataItemType(raw, item);
                    value = value * item.Gain;
					cdata.ConvertedData.Add(value);

					offset += size;
					raw = data.Slice(offset, offset + size);
					value = BluetoothHelper.ConvertBytesToDataItemType(raw, item);
                    value = value * item.Gain;
					cdata.ConvertedData.Add(value);
				}
            }

			return cdata;
        }

        UInt32 GetChannelID(string raw)
        {
            // Parses the first four hex characters as one 16-bit number, first character most
            // significant. For example, a string starting "2710" gives 10000.
            return Convert.ToUInt16(raw.Substring(0, 4), 16); ;
        }

        /// <summary>
        /// Converts to the expected Unit Type.
        /// </summary>
        /// <returns>The to unit type.</returns>
        ChannelData ConvertToUnitType(Tuple<ChannelData, SmartCraftDataItem> tdata)
        {
            SmartCraftUnitTypes type = GetUnitType(tdata.Item2.Units);
            ChannelData cdata = tdata.Item1;
            // The clone shares the same ConvertedData list, so conversions below also overwrite
            // the values in the original ChannelData. Each index is read before it is written, so
            // every value is converted exactly once.
            ChannelData myData = CloneChannelData(cdata);
                
            switch (type)
            {
                // Only pressure, temperature and length are converted, and only when metric
                // display is off. Every other unit passes through unchanged.
                case SmartCraftUnitTypes.kPa:
                if (!_isMetric)
                {
                    for (int i = 0; i < cdata.ConvertedData.Count; i++)
                    {
                        var k = cdata.ConvertedData[i] * KPA_TO_PSI;
                        myData.ConvertedData[i] = k;
                    }
                }
                break;

            case SmartCraftUnitTypes.degreesC:
                if (!_isMetric)
                {
                    for (int i = 0; i < cdata.ConvertedData.Count; i++)
                    {
                        var k = ConvertCelsiusToFahrenheit(cdata.ConvertedData[i]);
                        myData.ConvertedData[i] = k;
                    }
                }
                break;

            case SmartCraftUnitTypes.meters:
                if (!_isMetric)
                {
                    for (int i = 0; i < cdata.ConvertedData.Count; i++)
                    {
                        var k = cdata.ConvertedData[i] * METER_TO_FEET;
                        myData.ConvertedData[i] = k;
                    }
                }
                break;
                
            case SmartCraftUnitTypes.NA:
            case SmartCraftUnitTypes.revsminute:
            case SmartCraftUnitTypes.enumerated:
            case SmartCraftUnitTypes.kmhour:
            case SmartCraftUnitTypes.liters:
                break;
            }
            return myData;
        }

        ChannelData CloneChannelData(ChannelData orig)
        {
            // ConvertedData is assigned by reference, not copied.
            ChannelData newData = new ChannelData() { ChannelID = orig.ChannelID, RawDataString = orig.RawDataString, RawDataDouble = orig.RawDataDouble, ConvertedData =  orig.ConvertedData };
            return newData;
        }

        SmartCraftUnitTypes GetUnitType(string name)
        {
            // Unit names lose their slashes and spaces before parsing, so "revs/minute" matches
            // revsminute. Enum.Parse is case-sensitive, and any name it cannot parse maps to NA.
            string value = name.Replace("/", "");
            value = value.Replace(" ", "");

            try
            {
                SmartCraftUnitTypes tvalue = (SmartCraftUnitTypes)Enum.Parse(typeof(SmartCraftUnitTypes), value);
                return tvalue;
            }
            catch(Exception ex)
            {
            }

            return SmartCraftUnitTypes.NA;
        }

        void UpdateAllEngineData(Tuple<ChannelData, SmartCraftDataItem> tdata)
        {
            string prop = tdata.Item2.Name;
            prop = prop.Replace(" ", "");
            EngineChannelType chan = GetCurrentChannel(prop);
            // Values are assigned in order to engines 1, 2, 3, …. Values beyond _EngineCount are
            // ignored.
            int count= 1;

            foreach(double val in tdata.Item1.ConvertedData)
            {
                if(_EngineCount >= count)
                {
                    UpdateEngineData(count, prop, val);
                    count++;
                }
            }
            // The event step runs once per payload, after all engine properties are written,
            // including for the empty active-engines payload.
            RaiseEngineDataEvent(chan, prop);
        }

        EngineChannelType GetCurrentChannel(string prop)
        {
            switch (prop)
            {
                case "RPM":
                    return EngineChannelType.RPM;
                case "Voltage":
                    return EngineChannelType.Voltage;
                case "StarboardCoolantTemp":
                    return EngineChannelType.StarboardCoolantTemp;
                case "EngineRunTime":
                    return EngineChannelType.EngineRunTime;
                case "FuelBurnedTripA": case "FuelBurnedCurrent": case "FuelRemaining": case "FuelFlowTotal":
                    return EngineChannelType.Fuel;
                case "ActiveEngines" :
                    return EngineChannelType.ActiveEngines;
                case "OilPressure":
                    return EngineChannelType.OilPressure;
                case "OilTemperature":
                    return EngineChannelType.OilTemperature;
                case "BlockPressure":
                    return EngineChannelType.BlockPressure;
                case "SeawaterTemperature":
                    return EngineChannelType.SeawaterTemperature;
            }
            return EngineChannelType.Misc;
        }

        void RaiseEngineDataEvent(EngineChannelType type, string prop)
        {
            // RPM, voltage, coolant, oil and block pressure, oil temperature and seawater
            // temperature raise immediately. Fuel, runtime and active engines go through the
            // gating helpers below, and Misc raises nothing.
            switch (type)
            {
                case EngineChannelType.RPM:
                    NewEngineData(this, new EngineDataEventArgs() { Data = _EngineData,  ActiveEngines = _activeEngines, Channel = EngineChannelType.RPM });
                    break;

                case EngineChannelType.Voltage:
                    NewEngineData(this, new EngineDataEventArgs() { Data = _EngineData, ActiveEngines = _activeEngines, Channel = EngineChannelType.Voltage });
                    break;

                case EngineChannelType.StarboardCoolantTemp:
                    NewEngineData(this, new EngineDataEventArgs() { Data = _EngineData, ActiveEngines = _activeEngines, Channel = EngineChannelType.StarboardCoolantTemp });
                    break;

                case EngineChannelType.Fuel:
                    CalculateFuelUpdate(prop);
                    break;

                case EngineChannelType.EngineRunTime:
                    //Only update the Profile runtime if the engine runtime changed by 0.1 hours  i.e. 06 minutes
                    UpdateCurrentEngineHours();
                    break;
                
                case EngineChannelType.ActiveEngines:
                CheckActiveEngines();
                break;

                case EngineChannelType.OilPressure:
                    NewEngineData(this, new EngineDataEventArgs() { Data = _EngineData, ActiveEngines = _activeEngines, Channel = EngineChannelType.OilPressure });
                    break;

                case EngineChannelType.OilTemperature:
                    NewEngineData(this, new EngineDataEventArgs() { Data = _EngineData, ActiveEngines = _activeEngines, Channel = EngineChannelType.OilTemperature });
                    break;

                case EngineChannelType.BlockPressure:
                    NewEngineData(this, new EngineDataEventArgs() { Data = _EngineData, ActiveEngines = _activeEngines, Channel = EngineChannelType.BlockPressure });
                    break;

                case EngineChannelType.SeawaterTemperature:
                    NewEngineData(this, new EngineDataEventArgs() { Data = _EngineData, ActiveEngines = _activeEngines, Channel = EngineChannelType.SeawaterTemperature });
                    break;
                default: break;
            }
        }

        /// <summary>
        /// FuelBurnedCurrent maps to the fuel channel but sets no flag, so it never completes a
        /// fuel update by itself.
        /// </summary>
        void CalculateFuelUpdate(string prop)
        {
            if(string.Equals(prop, "FuelBurnedTripA"))
            {
                _receivedFuelBurnedTripA = true;
            }

            if(string.Equals(prop, "FuelFlowTotal"))
            {
                _recievedFuelFlowTotal = true;
            }

            if(string.Equals(prop, "FuelRemaining"))
            {
                _recievedFuelRemaining = true;
            }

            if (_receivedFuelBurnedTripA == true && _recievedFuelFlowTotal == true && _recievedFuelRemaining == true)
            {
                // The fuel event is raised without ActiveEngines on its arguments.
                NewEngineData(this, new EngineDataEventArgs() { Data = _EngineData, Channel = EngineChannelType.Fuel });
                UpdateFuelOnProfile();
                _receivedFuelBurnedTripA = _recievedFuelFlowTotal = _recievedFuelRemaining = false;
            }
        }

        void UpdateFuelOnProfile()
        {
            var service = DependencyService.Get<IProfileService>();
            var profile = service.Current;
            if(profile != null)
            {
                var serviceFuel = Math.Round(profile.FuelOnboard, 1, MidpointRounding.AwayFromZero);
                // Only engine 1's FuelRemaining is compared with the profile, both rounded to one
                // decimal. For example, 12.34 becomes 12.3 and 12.36 becomes 12.4; these differ,
                // so the unrounded 12.36 is written to both profile fields.
                var enginedataFuel = Math.Round(_EngineData[0].FuelRemaining, 1, MidpointRounding.AwayFromZero);

                if(serviceFuel != enginedataFuel)
                {
                    profile.SetFuelOnboard(_EngineData[0].FuelRemaining);
                    profile.SetFuelRemaining(_EngineData[0].FuelRemaining);
                }
            }
        }

        void UpdateEngineData(int id, string prop, double data)
        {
            EngineData ed = GetEngineData(id);
            if (ed != null)
            {
                // Looks up a property declared on EngineData whose name exactly equals the
                // space-free item name. If none exists, the write is skipped. A matching property
                // must accept a double.
                PropertyInfo info = typeof(EngineData).GetTypeInfo().DeclaredProperties.FirstOrDefault(item => item.Name == prop);
                info?.SetValue(ed, data);
            }
        }

        void UpdateCurrentEngineHours()
        {
            bool runtimeUpdated = false;
            if (_oldEngineRuntimeData != null)
            {
                // The comparison is strict. A stored 100.0 needs a new runtime above 100.1 on any
                // of engines 1–4, so 100.15 triggers an update and 100.05 does not.
                for (int i = 0; i < 4;i++)
                {
                    double oldData = _oldEngineRuntimeData[i];
                    double newData = _EngineData[i].EngineRunTime;
                    double delta = oldData + .1;
                    if (newData > delta)
                    {
                        runtimeUpdated = true;
                        break;
                    }
                }
            }
            else
            {
                // The first runtime payload always publishes, because there is no earlier snapshot
                // to compare against.
                runtimeUpdated = true;
            }

            if(runtimeUpdated)
            {
                // The snapshot is refreshed for all engines at once, so the next threshold is
                // measured from this update.
                UpdateOldData();
                UpdateBoatProfile();
                NewEngineData(this, new EngineDataEventArgs() { Data = _EngineData, ActiveEngines = _activeEngines, Channel = EngineChannelType.EngineRunTime });
            }
        }

        void UpdateOldData()
        {
            _oldEngineRuntimeData = new List<double>();
            foreach(EngineData data in _EngineData)
            {
                _oldEngineRuntimeData.Add(data.EngineRunTime);
            }
        }

        void CheckActiveEngines()
        {
            bool newValues = false;
            // An event is raised only when the active count changes from the last one seen.
            // Exceptions thrown by handlers are swallowed.
            if(_oldEngineCount != _activeEngines.Count)
            {
                newValues = true;
            }
            _oldEngineCount = _activeEngines.Count;

            if (newValues)
            {
                try
                {
                    SystemLog.Instance.Debug("ActiveEngines Updated ");
                    NewEngineData(this, new EngineDataEventArgs() { Data = _EngineData, ActiveEngines = _activeEngines, Channel = EngineChannelType.ActiveEngines });
                }
                catch(Exception ex)
                {
                    ex.Message.ToString();
                }
            }
          
        }

        void UpdateBoatProfile()
        {
            try
            {
                // Pushes the runtimes of engines 1–4 by list index. Any failure, including a
                // missing profile service, is swallowed.
                DependencyService.Get<IProfileService>().SetRuntimes(_EngineData[0].EngineRunTime, _EngineData[1].EngineRunTime, _EngineData[2].EngineRunTime, _EngineData[3].EngineRunTime);
                SystemLog.Instance.Debug("Boat Profile updated:Runtime");    
            }
            catch (Exception ex)
            {

            }
        }

        EngineData GetEngineData(int id)
        {
            return (from e in _EngineData where e.EngineID == id
                    select e).FirstOrDefault();
        }

        double ConvertCelsiusToFahrenheit(double c)
        {
            return c * 1.8 + 32;
        }

		public void GetActiveEngines(byte[] data, SmartCraftDataItem item)
		{
			if (item != null)
			{
				try
				{
					// A 3-byte payload is cut to its last byte, dropping the two ID bytes.
					// Payloads of any other length are passed to FormatUserVar whole.
					if (data.Length == 3)
					{
						data = data.Slice(2, data.Length);
					}
					GetActiveEnginesCount(BluetoothHelper.FormatUserVar(data, item));
				}
                catch (Exception ex)
                {
                    SystemLog.Instance.Error(ex.Message);
                }
			}
		}

        void GetActiveEnginesCount(string active)
        {
            if (_activeEngines == null)
            {
                _activeEngines = new ActiveEngines();
            }
            // All four flags are set on every call, either true or false, so each payload fully
            // replaces the previous active-engine state. An engine counts as active when the
            // formatted text contains "n=1".
            if (active.Contains("1=1"))
            {
                _activeEngines.Engine1 = true;
            }
            else
            {
                _activeEngines.Engine1 = false;
            }

            if (active.Contains("2=1"))
            {
                _activeEngines.Engine2 = true;
            }
            else
            {
                _activeEngines.Engine2 = false;
            }  
            
            if (active.Contains("3=1"))
            {
                _activeEngines.Engine3 = true;
            }
            else
            {
                _activeEngines.Engine3 = false;
            }

            if (active.Contains("4=1"))
            {
                _activeEngines.Engine4 = true;
            }
            else
            {
                _activeEngines.Engine4 = false;
            }

        }

		/// <summary>
		/// Builds a fresh ActiveEngines from the text and sets only the flags of engines whose
		/// "n=1" appears. The rest keep their default.
		/// </summary>
		public static ActiveEngines GetActiveEngineCount(string active)
		{
			ActiveEngines ae = new ActiveEngines();
            int activeEngineCount = 0;

			if (active.Contains("1=1"))
			{
				activeEngineCount += 1000;
				ae.Engine1 = true;
			}

			if (active.Contains("2=1"))
			{
				activeEngineCount += 100;
				ae.Engine2 = true;
			}

			if (active.Contains("3=1"))
			{
				activeEngineCount += 10;
				ae.Engine3 = true;
			}

			if (active.Contains("4=1"))
			{
				activeEngineCount +=  1;
				ae.Engine4 = true;
			}

			return ae;
		}

		public static ChangedEngines GetChangedEngines(string data)
		{
			// Applies the same "n=1" matching to a ChangedEngines object.
			ChangedEngines ae = new ChangedEngines();

			if (data.Contains("1=1"))
			{
				ae.Engine1 = true;
			}

			if (data.Contains("2=1"))
			{
				ae.Engine2 = true;
			}

			if (data.Contains("3=1"))
			{
				ae.Engine3 = true;
			}

			if (data.Contains("4=1"))
			{
				ae.Engine4 = true;
			}

			return ae;
		}

		public async Task ResetFuelBurned()
		{
           // Only writes a debug log entry. No state in this class changes.
           SystemLog.Instance.Debug("TotalFuelBurned Reset");
       }
        #endregion


        #region static methods
        public static async Task<SmartCraftDataItem> GetSCItemByID(SmartCraftData data, int id)
        {
            if (data == null)
            {
                SystemLog.Instance.Info("EngineDataHelper.GetSCItemByID SmartCraftData data parameter is null. Trying to get universal data items again.");
                // When no SmartCraftData is supplied, the universal data items are fetched again
                // before the search.
                data = await DependencyService.Get<IDeviceDataService>().GetUniversalDataItems();
            }
            // Returns the first item whose UniversalId equals id, or null when none matches.
            return (from di in data.DataItems where di.UniversalId == id
                    select di).FirstOrDefault();
        }
        #endregion
    }
}
