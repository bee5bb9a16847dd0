namespace VesselViewMobile.UI.Features.Sync.Models
{
    /// <summary>
    /// One row of the sync screen.
    /// </summary>
    public interface ISyncDataItem
    {
        /// <summary>
        /// Drops the row's sync message subscriptions when the screen goes away.
        /// </summary>
        void UnsubscribeFromMessages();
    }
}
