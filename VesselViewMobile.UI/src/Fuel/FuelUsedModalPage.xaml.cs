/*
 * A popup page whose content comes from compiled XAML. It binds to the supplied fuel history view
 * model after InitializeComponent has loaded the markup.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Fuel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FuelUsedModalPage : PopupPage
    {
        public FuelUsedModalPage(FuelHistoryViewModel vm)
        {
            InitializeComponent();

            BindingContext = vm;
        }
    }
}
