/*
 * Code-behind for a content view that only loads its compiled XAML layout, with no logic of its
 * own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Engine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineMainSingleView : ContentView
    {
        public EngineMainSingleView()
        {
            InitializeComponent();
        }
    }
}
