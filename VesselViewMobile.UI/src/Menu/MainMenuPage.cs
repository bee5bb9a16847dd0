/*
 * Wraps a MainMenuView built from the given view model, which also becomes the binding context.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Features.Profile;
using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Menu
{
    public class MainMenuPage : ContentView
    {
        private MainMenuViewModel _vm;

        public MainMenuPage(MainMenuViewModel vm)
        {
            _vm = vm;
            BindingContext = _vm;
            BuildUI();
        }

        void BuildUI()
        {
            // The view model reaches the child twice: through its constructor and as the binding
            // context set just before BuildUI.
            var mainMenu = new MainMenuView(_vm) { BindingContext = this.BindingContext };
            this.Content = mainMenu;
        }
    }
}
