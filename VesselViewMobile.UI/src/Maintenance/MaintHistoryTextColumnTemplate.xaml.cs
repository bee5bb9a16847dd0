/*
 * Code-behind for a Xamarin.Forms content view; InitializeComponent loads its visual tree from the
 * paired XAML.
 */
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Maintenance
{
    public partial class MaintHistoryTextColumnTemplate : ContentView
    {
        public MaintHistoryTextColumnTemplate ()
        {
            InitializeComponent ();
        }
    }
}
