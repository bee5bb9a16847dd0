/*
 * Lists distance units; Mi is an alias equal to Miles, value 0.
 */
namespace VesselViewMobile.Core.Settings
{
  public enum DistanceUnits
  {
    Miles,
    Km,
    Nm,
    Mi = Miles
  }
}
