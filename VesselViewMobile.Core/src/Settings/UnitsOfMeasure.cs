/*
 * Lists the two measurement systems, Imperial as 0 and Metric as 1.
 */
namespace VesselViewMobile.Core.Settings
{
  public enum UnitsOfMeasure
  {
    Imperial,
    Metric
  }
}
