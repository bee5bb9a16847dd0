/*
 * A XAML-compiled view with portrait and landscape grids that follows device orientation. It
 * applies the current orientation state at construction and again on each orientation message
 * until Dispose unsubscribes.
 */
using System;
using VesselViewMobile.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Fuel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class FuelCalculationsView : ContentView, IDisposable
    {
        public FuelCalculationsView()
        {

            InitializeComponent();
            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged", (sender, arg) =>
            {
                SetLayout(arg);
            });
            SetLayout(MainNavigationPage.OrientationState);

        }

        private void SetLayout(string state)
        {
            // The state name from the message goes to both grids, so each grid's XAML visual
            // states decide how it appears.
            VisualStateManager.GoToState(PortraitGrid, state);
            VisualStateManager.GoToState(LandscapeGrid, state);
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged");
        }
    }
}
