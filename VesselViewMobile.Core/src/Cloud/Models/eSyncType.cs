/*
 * Data kinds passed to ICloudService.CheckSyncNeeded to ask whether that kind needs syncing.
 */
namespace VesselViewMobile.Core.Cloud.Models
{
   public enum eSyncType
   {
      BLOCKED_FAULT,
      BOAT_PROFILE,
      CHECKLIST,
      DAY_CHECKLIST,
      CONFIGURATION,
      IGNORED_FAULT,
      MOMENTS,
      PERFORMANCE_RUN,
      PREFERRED_DEALER,
      USER_PROFILE
   }
}
