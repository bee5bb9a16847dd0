/*
 * Maps each OptionalSensors value to a localized display name from the AppResources resource
 * class. Several values use resources under a different name: Speed uses SpeedLabel, FuelFlow uses
 * CurrentFuelFlow and FuelRemaining uses Fuel. Any value without a case, including one added later
 * to the enum, throws ArgumentOutOfRangeException.
 */
using System;
using VesselViewMobile.Globalization.Resx;

namespace VesselViewMobile.Core.Engine.Enums
{
    public static class OptionalSensor
    {
        public static string GetOptionalSensorName(OptionalSensors sensor)
        {
			string name;

            switch (sensor)
            {
                case OptionalSensors.RPM:
                    name = AppResources.RPM;
                    break;
                case OptionalSensors.CoolantTemperature:
					name = AppResources.CoolantTemperature;
                    break;
                case OptionalSensors.Battery:
					name = AppResources.Battery;
                    break;
                case OptionalSensors.CoolantPressure:
					name = AppResources.CoolantPressure;
                    break;
                case OptionalSensors.OilPressure:
					name = AppResources.OilPressure;
                    break;
                case OptionalSensors.TrimPosition:
					name = AppResources.TrimPosition;
                    break;
                case OptionalSensors.FuelLevel1:
					name = AppResources.FuelLevel1;
                    break;
                case OptionalSensors.FuelLevel2:
					name = AppResources.FuelLevel2;
                    break;
                case OptionalSensors.SeaTemp:
					name = AppResources.SeaTemp;
                    break;
                case OptionalSensors.Depth:
					name = AppResources.Depth;
                    break;
                case OptionalSensors.OilTemp:
					name = AppResources.OilTemp;
                    break;
                case OptionalSensors.Speed:
					name = AppResources.SpeedLabel;
                    break;
                case OptionalSensors.FuelFlow:
					name = AppResources.CurrentFuelFlow;
                    break;
                case OptionalSensors.FuelRemaining:
					name = AppResources.Fuel;
                    break;
                case OptionalSensors.EngineHours:
					name = AppResources.EngineHours;
                    break;
                case OptionalSensors.TotalFuelFlow:
					name = AppResources.TotalFuelFlow;
                    break;
                default:
                    // Any sensor not listed above ends here; a new enum member needs its own case
                    // to avoid this exception.
                    throw new ArgumentOutOfRangeException(nameof(sensor), sensor, null);
            }

            return name;
        }
    }
}
