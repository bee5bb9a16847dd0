/*
 * Sets this view's portrait and landscape grids to the current orientation state when built, then
 * repeats that for each orientation message MainNavigationPage sends.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VesselViewMobile.UI.Navigation;

namespace VesselViewMobile.UI.Features.Engine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineMainTwinView : ContentView
    {
        public EngineMainTwinView()
        {
            InitializeComponent();
            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged", (sender, arg) => {
                OnOrientationChanged(arg);
            });

            // The subscription fires only on later changes, so the state already held by
            // MainNavigationPage is applied now.
            VisualStateManager.GoToState(PortraitGrid, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(LandscapeGrid, MainNavigationPage.OrientationState);
        }
        private void OnOrientationChanged(string state)
        {
            VisualStateManager.GoToState(PortraitGrid, state);
            VisualStateManager.GoToState(LandscapeGrid, state);
        }
    }
}
