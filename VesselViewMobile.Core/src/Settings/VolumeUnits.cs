/*
 * Lists volume units; the extra names alias US gallons, imperial gallons and liters.
 */
namespace VesselViewMobile.Core.Settings
{
  public enum VolumeUnits
  {
    GAL,
    ImpGal,
    L,
    Gal = GAL, UsGallon = GAL, GAL_IMP = ImpGal, Imperial = ImpGal, UKGallon = ImpGal, Liters = L
  }
}
