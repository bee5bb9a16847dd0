/*
 * Code-behind that only builds the page's XAML-defined layout when constructed.
 */
using Xamarin.Forms;

namespace VesselViewMobile.UI.Views
{
    public partial class EngineMainPageOLD : ContentPage
    {
        public EngineMainPageOLD()
        {
            InitializeComponent();
        }
    }
}
