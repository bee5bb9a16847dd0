/*
 * Sixteen sensor kinds, valued 0 to 15, plus alias names for several of them.
 */
namespace VesselViewMobile.Core.Engine.Enums
{
    public enum OptionalSensors
    {
        RPM,
        CoolantTemperature,
        Battery,
        CoolantPressure,
        OilPressure,
        TrimPosition,
        FuelLevel1,
        FuelLevel2,
        SeaTemp,
        Depth,
        OilTemp,
        Speed,
        FuelFlow,
        FuelRemaining,
        EngineHours,
        TotalFuelFlow,
        /// <summary>
        /// Aliases reuse existing values. For example, EngineHoursMinutes and EngineTripHours both
        /// equal EngineHours, which is 14, so a switch cannot have separate cases for them.
        /// </summary>
        Rpm = RPM, SeaTemperature = SeaTemp, OilTemperature = OilTemp, CurrentFuelFlow = FuelFlow, Fuel = FuelRemaining,
        EngineHoursMinutes = EngineHours, EngineTripHours = EngineHours, FuelRateGPH = FuelFlow
	}
}
