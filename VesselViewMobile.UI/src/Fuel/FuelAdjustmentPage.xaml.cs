/*
 * Code-behind for a XAML-compiled fuel adjustment page; the constructor only builds the page
 * declared in XAML.
 */
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.UI.Navigation;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Fuel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FuelAdjustmentPage : ContentPage
    {
        public FuelAdjustmentPage()
        {
            InitializeComponent();
        }
    }
}
