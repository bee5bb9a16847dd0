#region

using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Cloud.Models;
using VesselViewMobile.Globalization.Resx;

#endregion

namespace VesselViewMobile.UI.Features.Sync.Models
{
    /// <summary>
    /// Sync row for the user's cloud profile; "sync needed" depends only on whether a sync date
    /// is stored.
    /// </summary>
    public class UserProfileSyncDataItem : SyncDataItem
    {
        public UserProfileSyncDataItem() : base(AppResources.UserProfile, "User Profile", SyncConstants.USER_PROFILE_LAST_SYNC_DATE,
            SyncConstants.USER_PROFILE_SYNC_START, SyncConstants.USER_PROFILE_SYNC_COMPLETE, SyncConstants.USER_PROFILE_SYNC_ERROR,
            sync => sync.SyncUserProfile(true))
        {
        }
    }
}
