namespace VesselViewMobile.UI.Navigation
{
    /// <summary>
    /// The sender type of the main navigation's MAIN_NAVIGATION_CHANGED message, so carousel pages
    /// can subscribe to page changes without knowing the navigation view model.
    /// </summary>
    public interface INavigation
    {
    }
}
