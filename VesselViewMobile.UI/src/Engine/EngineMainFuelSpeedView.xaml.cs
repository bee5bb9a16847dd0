/*
 * Grid-based view whose layout and children come from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Engine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineMainFuelSpeedView : Grid
    {
        public EngineMainFuelSpeedView()
        {
            // Builds the XAML-declared children into this Grid when the view is constructed.
            InitializeComponent();
        }
    }
}
