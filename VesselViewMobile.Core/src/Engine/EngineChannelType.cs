/*
 * Names eleven engine channel kinds, from RPM and voltage through temperatures, pressures and run
 * time, ending with Misc.
 */
using VesselViewMobile.Core.Auth;
using VesselViewMobile.Core.DeviceData;
using VesselViewMobile.Core.DeviceData.Models;

using Xamarin.Forms;

namespace VesselViewMobile.Core.Engine
{
   public enum EngineChannelType
   {
      RPM,
      Voltage,
      StarboardCoolantTemp,
      Fuel,
      EngineRunTime,
      ActiveEngines,
      OilPressure,
      OilTemperature,
      BlockPressure,
      SeawaterTemperature,
      Misc
   }
}
