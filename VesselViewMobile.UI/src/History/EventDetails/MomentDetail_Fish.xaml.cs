/*
 * Code-behind for the fish moment detail view; it only loads its XAML.
 */
namespace VesselViewMobile.UI.Features.History.EventDetails
{
    public partial class MomentDetail_Fish
    {
        public MomentDetail_Fish()
        {
            InitializeComponent();
        }
    }
}
