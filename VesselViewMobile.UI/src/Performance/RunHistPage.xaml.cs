/*
 * Code-behind for the run-history chart page. It hands its view model to the XAML as binding
 * context and forwards appearing and disappearing to it. It also keeps the chart tab buttons in
 * step with the selected series and the device orientation. Orientation changes arrive as
 * "DeviceOrientationChanged" messages from MainNavigationPage, and each one relabels the tabs,
 * re-marks the selected tab, sets the bar chart height limit and switches both grids' visual
 * states. Tapping a tab marks it and stores its ClassId on the view model, so later relayouts keep
 * the choice.
 */
using System;
using VesselViewMobile.Core.Performance;
using VesselViewMobile.Core.Performance.Models;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Navigation;
using Xamarin.Forms;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.Core.Profile;
using Rg.Plugins.Popup.Pages;
using VesselViewMobile.UI.Controls.Common;

namespace VesselViewMobile.UI.Features.Performance
{
    public partial class RunHistPage : ContentPage
    {
        private RunHistoryViewModel _vm;

        public RunHistPage(RunHistoryViewModel vm)
        {
            InitializeComponent();

            // Subscribe to orientation change messages
            MessagingCenter.Subscribe<MainNavigationPage, string>(
            this, "DeviceOrientationChanged", (sender, arg) =>
            {
                SetLayout(arg);
            });

            _vm = vm;

            // Applies the orientation already in force at construction, because the subscription
            // above only reacts to later changes.
            SetLayout(MainNavigationPage.OrientationState);

            BindingContext = _vm;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Selection priority is the chart renderer's static selection, then the view model's
            // SelectedSeries, then the GPH series name as the default.
            EnableSelectedSeries(BarChartRenderer._selectedChart ?? _vm.SelectedSeries ?? BulletinData.GPH.ToString());
            _vm.Page_Appearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _vm.Page_Disappearing();
        }

        private void OnSelectSeriesCommand(object sender, EventArgs e)
        {
            // Only a ContentView sender carries the ClassId that names a series, so other senders
            // are ignored.
            if (!(sender is ContentView tappedChart))
            {
                return;
            }

            EnableSelectedSeries(tappedChart.ClassId);

            _vm.SelectedSeries = tappedChart.ClassId;
        }

        private void DrawSeries()
        {
            // changing the text depending on the orientation.
            foreach (var child in MainNavigationPage.OrientationState == "LandscapeState" ? TabGrid_Landscape.Children : tabGrid.Children)
            {
                TabButton chartButton = (TabButton)child;

                chartButton.Text = _vm.GetCurrentUOM(chartButton.ClassId);
            }
        }

        private void EnableSelectedSeries(string selectedSeries)
        {
            foreach (var child in MainNavigationPage.OrientationState == "LandscapeState" ? TabGrid_Landscape.Children : tabGrid.Children)
            {
                TabButton chartButton = (TabButton)child;

                // Matching is by substring, so a tab counts as current when its ClassId contains
                // the selected name, and several tabs can be marked if their names overlap.
                if (!chartButton.ClassId.Contains(selectedSeries))
                {
                    chartButton.IsCurrentTab = false;
                    continue;
                }

                chartButton.IsCurrentTab = true;
            }
        }

        private void SetLayout(string state)
        {
            // changing the tab text when switching orientation
            DrawSeries();

            // and maintain the selected tab
            EnableSelectedSeries(BarChartRenderer._selectedChart ?? _vm.SelectedSeries ?? BulletinData.GPH.ToString());

            // The height limit is static and therefore shared by every bar chart renderer: 80 in
            // landscape and 190 in any other state.
            BarChartRenderer.MAX_HEIGHT = state == "LandscapeState" ? 80 : 190;

            VisualStateManager.GoToState(PerformancePortraitGrid, state);
            VisualStateManager.GoToState(PerformanceLandscapeGrid, state);
        }

        /// <summary>
        /// Removes the orientation subscription made in the constructor; until this is called,
        /// orientation messages keep reaching the page.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe 
            MessagingCenter.Unsubscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged");
        }
    }
}
