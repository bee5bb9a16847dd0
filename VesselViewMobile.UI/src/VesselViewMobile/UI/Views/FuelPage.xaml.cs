/*
 * Code-behind for FuelPage; the constructor only loads its XAML-defined layout.
 */
using Xamarin.Forms;

namespace VesselViewMobile.UI.Views
{
    public partial class FuelPage : ContentPage
    {
        public FuelPage()
        {
            InitializeComponent();
        }

    }
}
