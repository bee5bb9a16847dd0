/*
 * Declares the user-data sync entry points, most of them taking a forceSync flag. Boat profile
 * sync is exposed as a delegate whose callbacks have the Func<bool, bool, Task> shape of
 * SyncMaintenance, SyncEngines, SyncFaults and SyncMoments, so those can be passed to it.
 */
using System;
using System.Threading.Tasks;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Moments;

namespace VesselViewMobile.Core.Cloud
{
   /// <summary>
   /// Callers pass only the leading flags, or the follow-up syncs one by one.
   /// </summary>
   public delegate Task SyncBoatProfilesHandler(bool forceSync = false, bool isSilent = false, bool[] silenceCallbacks = null, params Func<bool, bool, Task>[] callback);

   public interface ISyncService
   {
      #region Properties
      SyncBoatProfilesHandler SyncBoatProfiles { get; }
      #endregion

      #region Methods
      /// <summary>
      /// isSilent appears only here and on the boat profile delegate.
      /// </summary>
      Task SyncUserData(bool forceSync = false, bool isSilent = false);

      Task SyncUserProfile(bool forceSync = false);

      Task SyncChecklists(bool forceSync = false);

      Task SyncConfigurations(bool forceSync = false);
      /// <summary>
      /// Takes syncOnResume instead of forceSync.
      /// </summary>
      Task SyncOnAppStateChange(bool syncOnResume = false);

      Task SyncPerformanceRuns(bool forceSync = false);
      Task SyncPreferredDealers(bool forceSync = false);

      Func<bool, bool, Task> SyncMaintenance { get; }

      Func<bool, bool, Task> SyncEngines { get; }

      Func<bool, bool, Task> SyncFaults { get; }

      Func<bool, bool, Task> SyncMoments { get; }
      #endregion
   }
}
