/*
 * A XAML-compiled fuel detail page that switches its portrait and landscape grids by orientation,
 * applying the current state at construction and on each orientation message until Dispose
 * unsubscribes. It implements ITapLock by exposing TapLockVars.
 */
using System;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Fuel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FuelDetailPage : ContentPage, ITapLock, IDisposable
    {
        public FuelDetailPage()
        {

            InitializeComponent();
            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged", (sender, arg) =>
            {
                SetLayout(arg);
            });
            SetLayout(MainNavigationPage.OrientationState);

        }

        public TapLockVars TapLockVars { get; set; }

        private void SetLayout(string state)
        {
            // The same state name goes to both grids; their XAML states decide which layout
            // appears.
            VisualStateManager.GoToState(FuelPortraitGrid, state);
            VisualStateManager.GoToState(FuelLandscapeGrid, state);
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged");
        }
    }
}
