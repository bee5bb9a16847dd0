/*
 * Code-behind for the engine header view; it only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace VesselViewMobile.UI.Features.Engine
{
    public partial class EngineHeader : ContentView
    {
        public EngineHeader()
        {
            InitializeComponent();

        }
    }
}
