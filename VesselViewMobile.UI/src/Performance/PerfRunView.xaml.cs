/*
 * Drives a performance-run panel that has separate portrait and landscape layouts, each with an
 * animated propeller image and a row of target-speed tab buttons. The constructor loads the image
 * page into both web views, then listens for orientation messages and applies the current
 * orientation at once. Each orientation change reapplies the view model's speed threshold to the
 * visible layout. A tab tap writes the new threshold back to the view model before updating the
 * same controls.
 */
using VesselViewMobile.Cloud.Models;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.UI.Controls.Web;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VesselViewMobile.UI.Navigation;

namespace VesselViewMobile.UI.Features.Performance
{
    public partial class PerfRunView : ContentView
    {
        PerfRunViewModel _vm;
        private string SPEED_THRESHOLD020 = " | 20 MPH";
        private string SPEED_THRESHOLD030 = " | 30 MPH";
        public PerfRunView(PerfRunViewModel vm)
        {
            InitializeComponent();
            _vm = vm;
         
            BuildWebView();

            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged",
                (sender, arg) =>
                {
                    OnOrientationChanged(arg);
                });

            // Called once here so the layouts match the orientation present at construction, not
            // only after a later message arrives.
            OnOrientationChanged(MainNavigationPage.OrientationState);
        }

        private void OnOrientationChanged(string state)
        {
            // A threshold of 0 selects the "0-20" option; otherwise 30 becomes "30", which
            // SetTargetSpeed matches by substring.
            SetTargetSpeed(_vm.SpeedThreshold == 0 ? "0-20" : _vm.SpeedThreshold.ToString());

            VisualStateManager.GoToState(PortraitGrid, state);
            VisualStateManager.GoToState(LandscapeGrid, state);
            
        }

        private void BuildWebView()
        {
            PropGifView.BackgroundColor = Color.Transparent;
            PropGifViewL.BackgroundColor = Color.Transparent;

            HtmlWebViewSource htmlWebViewSource = new HtmlWebViewSource();
            htmlWebViewSource.Html = @"<html>
            <head>
                <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
            </head>
            <body>
            <div style = ""position:fixed; top: 0%; left: 0%; width: 100%; height: 100%"" >
            <img src = ""rotatingProp.gif"" />
            </body >
            </html>";
            // The base URL lets the relative rotatingProp.gif reference resolve against the
            // platform-supplied location; both views share this one source.
            htmlWebViewSource.BaseUrl = DependencyService.Get<IBaseUrl>().Get();

            PropGifView.Source = htmlWebViewSource;
            PropGifViewL.Source = htmlWebViewSource;
        }

        void OnHoleshotOptionSelected(object sender, EventArgs e)
        {
            if (! (sender is ContentView))
            {
                return;
            }

            var selectedHoleshot = (TabButton)sender;
            // Any tab text other than exactly "0-20" stores 30.
            _vm.SpeedThreshold = selectedHoleshot.Text == "0-20" ? 20 : 30 ;
            SetTargetSpeed(selectedHoleshot.Text);
        }

        private void SetTargetSpeed(string selectedSpeed)
        {
            // Only the visible orientation's label changes; the other one is refreshed through
            // OnOrientationChanged when the orientation switches.
            if (MainNavigationPage.OrientationState == "LandscapeState")
            {
                lblTargetSpeed_Landscape.Text = selectedSpeed.Contains("30") ? SPEED_THRESHOLD030 : SPEED_THRESHOLD020;
            }
            else
            {
                lblTargetSpeed.Text = selectedSpeed.Contains("30") ? SPEED_THRESHOLD030 : SPEED_THRESHOLD020;
            }

            // A button becomes current when its text contains the selected string, so "0-20"
            // highlights the 0-20 tab and clears the rest.
            foreach (View button in MainNavigationPage.OrientationState== "LandscapeState"? stkTargetSpeed_Landscape.Children : stkTargetSpeed.Children)
            {
                var tabButtonControl = (TabButton)button;
                if (!tabButtonControl.Text.Contains(selectedSpeed))
                {
                    tabButtonControl.IsCurrentTab = false;
                }
                else
                {
                    tabButtonControl.IsCurrentTab = true;
                    
                }
            }
        }
    }
}
