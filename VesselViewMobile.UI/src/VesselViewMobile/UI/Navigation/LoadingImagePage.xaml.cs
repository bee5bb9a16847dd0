/*
 * Lays out the loading page's stack horizontally only on a tablet in landscape, and vertically
 * otherwise, checking again on each orientation message.
 */
using Xamarin.Forms;

namespace VesselViewMobile.UI.Navigation
{
    public partial class LoadingImagePage : ContentPage
    {
        public LoadingImagePage()
        {
            InitializeComponent();
            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged",
                                                                  (sender, arg) =>
                                                                  {
                                                                      ProcessOrientation(arg);
                                                                  });

            // Applies the current orientation right away, because the subscription only reacts to
            // later changes.
            ProcessOrientation(MainNavigationPage.OrientationState);
        }
        private void ProcessOrientation(string state)
        {
            // A phone in landscape still gets the vertical layout.
            if (state == "LandscapeState" && Device.Idiom == TargetIdiom.Tablet)
            {
                Stack.Orientation = StackOrientation.Horizontal;
            }
            else
            {
                Stack.Orientation = StackOrientation.Vertical;
            }
        }
    }
}
