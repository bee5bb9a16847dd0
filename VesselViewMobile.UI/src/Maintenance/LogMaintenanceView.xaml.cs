/*
 * Code-behind for the maintenance review view, which keeps five layout elements in the visual
 * state named by device orientation. The starting state is read from
 * MainNavigationPage.OrientationState during construction. Later changes arrive as
 * DeviceOrientationChanged messages. Dispose removes that subscription, and the owner has to call
 * it.
 */
using System;
using VesselViewMobile.UI.Controls;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Maintenance
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LogMaintenanceView : ContentView
    {
        public LogMaintenanceView ()
        {
            InitializeComponent ();
            VesselViewMobile.Core.AppCenter.MetricsManager.TrackEvent(VesselViewMobile.Core.AppCenter.eEventCategory.Maintenance, "Maintenance Review Page");

            // The subscription is keyed to this instance, so each constructed view adds its own
            // handler until Dispose is called.
            MessagingCenter.Subscribe<MainNavigationPage, string> (this, "DeviceOrientationChanged", delegate (MainNavigationPage sender, string arg)
            {
                OnOrientationChanged(arg);
            });

            // Applies the current orientation right away, because a message only arrives on a
            // later change.
            VisualStateManager.GoToState (MaintenanceGrid, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState (SaveStackLayout, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState (LabelStackLayout, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState (HoursDateStackLayout, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState (NotesStackLayout, MainNavigationPage.OrientationState);
        }

        private void OnOrientationChanged(string state)
        {
            VisualStateManager.GoToState (MaintenanceGrid, state);
            VisualStateManager.GoToState (SaveStackLayout, state);
            VisualStateManager.GoToState (LabelStackLayout, state);
            VisualStateManager.GoToState (HoursDateStackLayout, state);
            VisualStateManager.GoToState (NotesStackLayout, state);
        }

        /// <summary>
        /// This plain public method is the only place the orientation subscription is removed.
        /// </summary>
        public void Dispose()
        {
            MessagingCenter.Unsubscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged");
        }

        /// <summary>
        /// Clears the selection so rows do not stay highlighted. Clearing fires the event again
        /// with null, and the null check stops that second call.
        /// </summary>
        private void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            ((ListView)sender).SelectedItem = null;
        }
    }
}
