/*
 * Switches this view's portrait and landscape grids to whichever orientation state
 * MainNavigationPage reports, both at construction and on every later orientation message.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VesselViewMobile.UI.Navigation;

namespace VesselViewMobile.UI.Features.Engine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineMainTripleView : ContentView
    {
        private double _width;
        private double _height;
        public EngineMainTripleView()
        {
            InitializeComponent();
            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged", (sender, arg) => {
                OnOrientationChanged(arg);
            });

            // Applies the orientation already stored on MainNavigationPage, since the message
            // subscription above fires only when the orientation changes afterwards.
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
