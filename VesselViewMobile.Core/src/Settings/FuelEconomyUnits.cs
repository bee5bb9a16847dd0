/*
 * Lists fuel economy units; MPG aliases Mpg, and Kms_L aliases Kpl.
 */
namespace VesselViewMobile.Core.Settings
{
  public enum FuelEconomyUnits
  {
    Mpg,
    KpImpG,
    Kpl,
    Nmpl,
    Nmpg,
    Lpnm,
    Lp100Km,
    MPG = Mpg, Kms_L = Kpl
  }
}
