/*
 * Holds the title, description and tap command for one menu entry, set either through the
 * properties or through the two-argument constructor.
 */
namespace VesselViewMobile.UI.Features.Menu
{
    using System.Windows.Input;

    public class MenuItem : IMenuItem
    {
        public ICommand TapCommand { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }

        public MenuItem()
        {

        }

        /// <summary>
        /// Description stays null here unless set afterwards.
        /// </summary>
        public MenuItem(string title, ICommand tapCommand)
        {
            this.Title = title;
            this.TapCommand = tapCommand;
        }
    }
}
