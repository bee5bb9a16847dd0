/*
 * Code-behind for the module list: it keeps the view model handed over by the page and forwards
 * each tapped ConnectedModule to its ConnectionTapExecute.
 */
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.UI.Controls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Module
{
    public partial class ConnectedModulesListView : ContentView
    {
        ConnectedModulesListViewModel _vm;

        public ConnectedModulesListView(ConnectedModulesListViewModel vm)
        {
            _vm = vm;

            InitializeComponent();

        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this handler again with a null selection, which
            // this check ignores.
            if (((ListView)sender).SelectedItem == null)
                return;
            // Items that are not ConnectedModule become null here and are still passed on.
            var module = e.SelectedItem as ConnectedModule;
            _vm.ConnectionTapExecute(module);
            ((ListView)sender).SelectedItem = null; //disables tap highlight animation

        }

    }
}
