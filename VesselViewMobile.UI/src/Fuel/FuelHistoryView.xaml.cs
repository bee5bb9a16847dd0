/*
 * Content view for fuel history, with its layout loaded from XAML by InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Fuel
{

    public partial class FuelHistoryView : ContentView
    {
        public FuelHistoryView( )
        {
            InitializeComponent();
        }
    }
}
