/*
 * Carousel view model whose View is a PreviewView4 built once at the given width and height.
 * Setting View replaces that view and notifies bindings. IsScrollLocked raises no notification,
 * and CleanUp does nothing.
 */
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using VesselViewMobile.UI.Controls.Carousel;

namespace VesselViewMobile.UI.Features.Preview
{
    public class PreviewPage4ViewModel : BaseViewModel, ICarouselViewModel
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

        public PreviewPage4ViewModel(double width, double height)
        {
            // Assigns the field directly, so no change notification is raised during construction.
            _current = new PreviewView4(width, height);
            
        }

    }
}
