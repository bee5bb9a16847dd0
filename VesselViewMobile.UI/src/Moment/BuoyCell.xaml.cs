/*
 * Code-behind for a list cell whose layout comes from its XAML.
 */
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Moment
{
    public partial class BuoyCell : ViewCell
    {
        public BuoyCell()
        {
            InitializeComponent();
        }
    }
}
