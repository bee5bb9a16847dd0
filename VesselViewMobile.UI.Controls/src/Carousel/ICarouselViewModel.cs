using Xamarin.Forms;

namespace VesselViewMobile.UI.Controls.Carousel
{
    /// <summary>
    /// One page of a CarouselLayout: the view model holds the view the page shows.
    /// </summary>
    public interface ICarouselViewModel
    {
        ContentView View { get; }

        /// <summary>
        /// While this page is current, swiping does not leave it (the map pans, lists drag);
        /// setting the carousel's SelectedItem still does.
        /// </summary>
        bool IsScrollLocked { get; set; }

        void CleanUp();
    }
}
