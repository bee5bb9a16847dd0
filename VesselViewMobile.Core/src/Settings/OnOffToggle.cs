/*
 * Lists an on/off setting; On is 0, so an unset field defaults to On.
 */
namespace VesselViewMobile.Core.Settings
{
  public enum OnOffToggle
  {
    On=0,
    Off = 1
  }
}
