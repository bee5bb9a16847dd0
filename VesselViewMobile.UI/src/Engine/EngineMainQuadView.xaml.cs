/*
 * Keeps this view's portrait and landscape grids in step with device orientation by passing each
 * orientation message's state name from MainNavigationPage to both grids.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VesselViewMobile.UI.Navigation;

namespace VesselViewMobile.UI.Features.Engine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineMainQuadView : ContentView
    {
        public EngineMainQuadView()
        {
            InitializeComponent();
            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged", (sender, arg) => {
                OnOrientationChanged(arg);
            });

            // Subscribing only catches later changes, so the state already stored on
            // MainNavigationPage is applied here first.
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
