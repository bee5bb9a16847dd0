/*
 * Page pairing an offline profile selection view with a freshly built view model as its binding
 * context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Profile
{
    public class OfflineBoatProfileListPage : ContentPage
    {
        public OfflineBoatProfileListPage()
        {
            Content = new OfflineProfileSelectionView();
            BindingContext = new OfflineBoatProfileSelectionViewModel();
        }
    }
}
