/*
 * Fuel information page, with its layout defined in XAML and built by InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace VesselViewMobile.UI.Features.Fuel
{
    public partial class FuelInfoPage : ContentPage
    {
        public FuelInfoPage( )
        {
            InitializeComponent();
        }
    }
}
