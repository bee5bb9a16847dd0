/*
 * Code-behind for the current speed view; it only loads its XAML layout.
 */
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Speed
{
    public partial class CurrentSpeedView : ContentView
    {
        public CurrentSpeedView ()
        {
            InitializeComponent ();
        }
    }
}
