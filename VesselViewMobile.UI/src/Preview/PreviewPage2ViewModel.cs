/*
 * Carousel item for the second preview page: it builds a PreviewView2 of the given width and
 * height once, at construction, and exposes it as View. CleanUp does nothing, and IsScrollLocked
 * is a plain property.
 */
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using VesselViewMobile.UI.Controls.Carousel;

namespace VesselViewMobile.UI.Features.Preview
{
    public class PreviewPage2ViewModel : BaseViewModel, ICarouselViewModel
    {
        ContentView _current;

        public ContentView View
        {
            get => _current;
            set
            {
                _current = value;
                OnPropertyChanged(nameof(View));
            }
        }

        public bool IsScrollLocked { get; set; }

        public void CleanUp()
        {

        }

        public PreviewPage2ViewModel(double width, double height)
        {
            _current = new PreviewView2(width, height);
        }

    }
}
