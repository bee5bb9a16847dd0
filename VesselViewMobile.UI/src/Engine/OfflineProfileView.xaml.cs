/*
 * Shows either a scanning button or a connect button while a connection scan runs, and keeps two
 * grids' visual states in step with device orientation. All three reactions come from
 * MessagingCenter messages sent by MainNavigationPage. Dispose removes the orientation
 * subscription.
 */
using System;
using VesselViewMobile.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Engine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineProfileView : ContentView, IDisposable
    {
        #region PRIVATE MEMBERS
        private double _width;
        private double _height;
        #endregion

        public OfflineProfileView()
        {
            InitializeComponent();

            // Handlers run only for messages whose sender is a MainNavigationPage; the same
            // message name from another sender type is not delivered here.
            MessagingCenter.Subscribe<MainNavigationPage>(this, "EasyConnectRunning", (sender) =>
            {
                ScanningButton.IsVisible = true;
                ConnectButton.IsVisible = false;
            });

            MessagingCenter.Subscribe<MainNavigationPage>(this, "EasyConnectComplete", (sender) =>
            {
                ScanningButton.IsVisible = false;
                ConnectButton.IsVisible = true;
            });

            // The string argument is used directly as a visual state name for both grids.
            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged", (sender,arg) =>
            {
                OnOrientationChanged(arg);
            });

            // Applies the current orientation now, so the grids match before any change message
            // arrives.
            VisualStateManager.GoToState(SpeedConnectGrid, MainNavigationPage.OrientationState);
            VisualStateManager.GoToState(OfflineProfileGrid, MainNavigationPage.OrientationState);
        }

        #region PRIVATE METHODS

        private void OnOrientationChanged(string state)
        {
            VisualStateManager.GoToState(SpeedConnectGrid, state);
            VisualStateManager.GoToState(OfflineProfileGrid, state);
        }
        #endregion

        #region INTERFACE METHODS
        public void Dispose()
        {
            // The generic arguments must match those used in Subscribe, or this subscription is
            // not removed.
            MessagingCenter.Unsubscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged");
        }

        #endregion
    }
}
