#region

using System.Linq;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Globalization.Resx;
using GenericDataAccess.Dealer;

#endregion

namespace VesselViewMobile.UI.Features.Sync.Models
{
    /// <summary>
    /// Sync row for preferred dealers; its status shows "sync needed" while any stored dealer is
    /// unsynced or no sync date is stored.
    /// </summary>
    public class PreferredDealersSyncDataItem : SyncDataItem
    {
        public PreferredDealersSyncDataItem() : base(AppResources.PreferredDealer, "Preferred Dealers", SyncConstants.PREFERRED_DEALERS_LAST_SYNC_DATE,
            SyncConstants.PREFERRED_DEALERS_SYNC_START, SyncConstants.PREFERRED_DEALERS_SYNC_COMPLETE, SyncConstants.PREFERRED_DEALERS_SYNC_ERROR,
            sync => sync.SyncPreferredDealers(true),
            (repo, userId) => repo.GetAllFromRepository<IPreferredDealer>(userId).Any(y => y.IsSynced == false))
        {
        }
    }
}
