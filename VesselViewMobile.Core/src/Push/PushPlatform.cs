/*
 * Lists push platforms; Android is an alias sharing fcm's value, 0.
 */
namespace VesselViewMobile.Core.Push
{
  public enum PushPlatform
  {
    fcm,
    apns,
    Android = fcm
  }
}
