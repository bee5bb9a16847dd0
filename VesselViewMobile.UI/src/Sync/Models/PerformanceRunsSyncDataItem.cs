#region

using System.Linq;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Globalization.Resx;
using GenericDataAccess.Performance;

#endregion

namespace VesselViewMobile.UI.Features.Sync.Models
{
    /// <summary>
    /// Sync row for holeshot performance runs; its status shows "sync needed" while any stored
    /// run is unsynced or no sync date is stored.
    /// </summary>
    public class PerformanceRunsSyncDataItem : SyncDataItem
    {
        public PerformanceRunsSyncDataItem() : base(AppResources.Holeshot, "Performance Runs", SyncConstants.PERFORMANCE_RUNS_LAST_SYNC_DATE,
            SyncConstants.PERFORMANCE_RUNS_SYNC_START, SyncConstants.PERFORMANCE_RUNS_SYNC_COMPLETE, SyncConstants.PERFORMANCE_RUNS_SYNC_ERROR,
            sync => sync.SyncPerformanceRuns(true),
            (repo, userId) => repo.GetAllFromRepository<IPerformanceRun>(userId).Any(y => y.IsSynced == false))
        {
        }
    }
}
