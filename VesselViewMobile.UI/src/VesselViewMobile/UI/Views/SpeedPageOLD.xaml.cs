/*
 * Code-behind partial of SpeedPage; constructing it loads the XAML-defined layout.
 */
namespace VesselViewMobile.UI.Views
{
    public partial class SpeedPage
    {
        public SpeedPage()
        {
            InitializeComponent();
        }
    }
}
