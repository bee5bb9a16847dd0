/*
 * Code-behind for the maintenance edit page. It loads the compiled XAML layout and records a
 * Maintenance metrics event each time an instance is constructed; it holds no state of its own.
 */
using VesselViewMobile.UI.Controls;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VesselViewMobile.UI.Controls.Popups;
using Rg.Plugins.Popup.Services;
using GenericDataAccess;
using VesselViewMobile.Core.AppCenter;

namespace VesselViewMobile.UI.Features.Maintenance
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditMaintenanceView : ContentPage
	{
        public EditMaintenanceView ()
        {
            InitializeComponent ();
            MetricsManager.TrackEvent(eEventCategory.Maintenance, "Maintenance Edit Page");
        }
    }
}
