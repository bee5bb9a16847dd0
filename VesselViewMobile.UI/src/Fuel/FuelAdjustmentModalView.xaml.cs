/*
 * Code-behind for a XAML-compiled content view used as the fuel adjustment popup's content; the
 * constructor only builds the tree declared in XAML and sets no binding context.
 */
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VesselViewMobile.Core.Fuel;
using VesselViewMobile.Core.Profile;
using GenericDataAccess.Profile;

namespace VesselViewMobile.UI.Features.Fuel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FuelAdjustmentModalView : ContentView
    {
        public FuelAdjustmentModalView()
        {          
            // Creates the XAML-declared elements; named elements are usable only after this call.
            InitializeComponent();
        }

    }
}
