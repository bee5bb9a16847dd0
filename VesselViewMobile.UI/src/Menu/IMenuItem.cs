namespace VesselViewMobile.UI.Features.Menu
{
    using System.Windows.Input;

    /// <summary>
    /// One entry of the main menu: a title, a subtitle and what a tap runs.
    /// </summary>
    public interface IMenuItem
    {
        ICommand TapCommand { get; set; }
        string Title { get; set; }
        string Description { get; set; }
    }
}
