/*
 * Exposes the orientation text that MetricsManager adds to each tracked event.
 */
namespace VesselViewMobile.Core.AppCenter
{
   public interface IOrientationProvider
   {
      string OrientationState { get; }
   }
}
