namespace VesselViewMobile.UI.Controls.Web
{
    /// <summary>
    /// The platform's base URL for local web content (bundled images and pages), found through
    /// DependencyService.
    /// </summary>
    public interface IBaseUrl
    {
        string Get();
    }
}
