/*
 * Lists speed units; the upper-case and long names are aliases of Knots, Kph and Mph.
 */
namespace VesselViewMobile.Core.Settings
{
  public enum SpeedUnits
  {
    Knots,
    Kph,
    Mph,
    KNOTS = Knots, KPH = Kph, KilometersPerHour = Kph, MPH = Mph
  }
}
