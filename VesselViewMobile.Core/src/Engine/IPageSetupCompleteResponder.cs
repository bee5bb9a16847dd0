namespace VesselViewMobile.Core.Engine
{
    /// <summary>
    /// Sender type of PageSetupCompleteResponder.Message: a page that has finished setting up
    /// after the data channels were configured.
    /// </summary>
    public interface IPageSetupCompleteResponder
    {
    }
}
