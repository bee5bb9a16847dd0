/*
 * Exposes a command that asks the module service to reset fuel used by sending a
 * navigation-request configuration command. It then logs the action and closes the top popup if
 * one is open. The constructor creates the command, and replacing it raises a property change so
 * bindings pick up the new instance.
 */
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Module;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.ViewModels;
using Xamarin.Forms;
using System.Linq;

namespace VesselViewMobile.UI.Features.Fuel
{
    public class FuelHistoryViewModel : BaseViewModel
    {
        private System.Windows.Input.ICommand _resetFuelUsedCommand;
        public System.Windows.Input.ICommand ResetFuelUsedCommand
        {
            get => _resetFuelUsedCommand;
            set
            {
                _resetFuelUsedCommand = value;
                OnPropertyChanged(nameof(ResetFuelUsedCommand));
            }
        }

        private async void OnResetFuelUsed( )
        {
            // If the tap lock is already held, the reset and its analytics event are skipped, but
            // the popup below is still closed.
            if ( this.AcquireTapLock() )
            {
                DependencyService.Get<IModuleService>().ExecuteModuleCommand( ModuleCommands.Configure, 
                    (byte)ConfigurationType.SendNavigationRequest, 
                    (byte)NavigationTypes.FuelUsedReset );

                // The lock is released once the command call returns, before the event is logged.
                this.ReleaseTapLock();

                // Log Analytical Data
                MetricsManager.TrackEvent( eEventCategory.UserActions,
                    "User Action",
                    new Dictionary<string, string> { { "Action", "Fuel Used Reset" } } );
            }

            // This runs whether or not the lock was acquired, and closing the popup is animated.
            if ( PopupNavigation.Instance.PopupStack.Any() )
                await PopupNavigation.Instance.PopAsync( true );
        }

        public FuelHistoryViewModel()
        {
            ResetFuelUsedCommand = new Command( OnResetFuelUsed );
        }
    }
}
