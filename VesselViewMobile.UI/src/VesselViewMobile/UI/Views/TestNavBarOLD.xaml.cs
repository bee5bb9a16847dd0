/*
 * Code-behind partial of TestNavBar; constructing it loads its XAML-defined layout.
 */
namespace VesselViewMobile.UI.Views
{
    public partial class TestNavBar
	{
		public TestNavBar ()
		{
			InitializeComponent ();
		}
	}
}
