/*
 * Code-behind partial of EnginePage; constructing it loads the XAML-defined layout.
 */
namespace VesselViewMobile.UI.Views
{
    public partial class EnginePage
    {
        public EnginePage()
        {
            InitializeComponent();
        }
    }
}
