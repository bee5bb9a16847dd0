/*
 * Hazard detail view that exposes its XAML-declared HazardList so other code can fill or configure
 * it.
 */
using GenericDataAccess.Moments;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.History.EventDetails
{
    public partial class MomentDetail_Hazard : ContentView
    {
        public MomentDetail_Hazard()
        {
            InitializeComponent();
        }

        public ListView Hazard
        {
            get { return HazardList; }
        }
    }
}
