/*
 * Code-behind for a Xamarin.Forms content view whose constructor builds its layout from the paired
 * XAML.
 */
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Maintenance
{
    public partial class MaintHistoryColumnTemplate : ContentView
    {
        public MaintHistoryColumnTemplate ()
        {
            InitializeComponent ();
        }
    }
}
