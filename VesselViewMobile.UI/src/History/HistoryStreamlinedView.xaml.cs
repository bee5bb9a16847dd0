/*
 * Code-behind for a XAML-compiled content view whose layout lives entirely in markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.History
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryStreamlinedView : ContentView
    {
        public HistoryStreamlinedView()
        {
            InitializeComponent();
        }
    }
}
