/*
 * Code-behind for a Xamarin.Forms view whose layout is defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Fuel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FuelMismatchView : ContentView
    {
        public FuelMismatchView()
        {
            // Builds the XAML-defined layout; must run before using its elements.
            InitializeComponent();
        }
    }
}
