/*
 * Shows the AIS layout and keeps its visual state in step with device orientation: it subscribes
 * to orientation messages from the main navigation page on construction and unsubscribes in
 * Dispose, which the owning page must call.
 */
using System;
using VesselViewMobile.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.AIS
{
    public partial class AISView : Xamarin.Forms.ContentView, IDisposable
    {
        public AISView()
        {
            InitializeComponent();
            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged", (sender, arg) =>
            {
                OnOrientationChanged(arg);
            });

            // Applies the current orientation at once, since a message only arrives on the next
            // change.
            VisualStateManager.GoToState(AISStackLayout, MainNavigationPage.OrientationState);
        }

        void OnOrientationChanged(string state)
        {
            VisualStateManager.GoToState(AISStackLayout, state);
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged");
        }
    }
}
