/*
 * Code-behind for a content view that only loads its compiled XAML layout and has no behaviour of
 * its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Engine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineStatusIconView : ContentView
    {
        public EngineStatusIconView()
        {
            InitializeComponent();
        }
    }
}
