/*
 * Code-behind for the add-engine carousel page: it loads its XAML and binds to the view model that
 * constructs it.
 */
using Xamarin.Forms;
using VesselViewMobile.UI.Features.Engine;
using VesselViewMobile.UI.Controls.Carousel;
using VesselViewMobile.UI.ViewModels;

namespace VesselViewMobile.UI.Features.Engine
{
    public partial class EngineInfoAddPageView : ContentView
    {
        public EngineInfoAddPageView(EngineInfoAddPageViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
        }
    }
}
