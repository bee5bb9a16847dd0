/*
 * Page that shows the engine list of a MaintenanceEngineListViewModel. The view model builds the
 * list before pushing this page. On every appearance after the first, the page asks the view model
 * to rebuild the list.
 */
using VesselViewMobile.UI.Controls;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VesselViewMobile.UI.Controls.Popups;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Navigation;

namespace VesselViewMobile.UI.Features.Maintenance
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaintenanceEngineList : ContentPage
    {
        private readonly MaintenanceEngineListViewModel _vm;
        /// <summary>
        /// Starts false. The view model has already run SetupEngine before pushing the page, so the
        /// first OnAppearing only arms the flag.
        /// </summary>
        private bool _refreshEngines;

        public MaintenanceEngineList(MaintenanceEngineListViewModel vm)
        {
            _vm = vm;
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Later appearances, for example coming back from an engine's maintenance view,
            // recompute the engines so hours remaining reflect any new entries.
            if (_refreshEngines)
            {
                _vm.SetupEngine();
            }
            else
            {
                _refreshEngines = true;
            }
        }

        /// <summary>
        /// Clears the selection so rows are not left highlighted. The re-raised event carries null
        /// and returns early.
        /// </summary>
        private void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            ((ListView)sender).SelectedItem = null;
        }
    }
}
