/*
 * Shows the details of one leaderboard run picked by place, and lets the user edit its notes or
 * share it through the leaderboard model's share command. The constructor subscribes to
 * orientation messages and moves both the portrait and landscape grids to the matching visual
 * state. Dispose removes that subscription, so it must be called when the view goes away.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.UI.Controls.Popups;
using VesselViewMobile.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GenericDataAccess.Performance;
using VesselViewMobile.Globalization.Resx;
using System.Windows.Input;

namespace VesselViewMobile.UI.Features.Performance
{
    public partial class PerfDetailView : ContentView, IDisposable
    {
        /// <summary>
        /// Guards NotesEdit_Tapped against a second tap while the notes popup is being pushed.
        /// </summary>
        bool _tapLock = false;
        LeaderboardViewModel _vm;
        public ICommand ShareCommand { get; set; }

        public PerfDetailView(string place, LeaderboardViewModel vm)
        {
            _vm = vm;
            InitializeComponent();
            MessagingCenter.Subscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged", (sender, arg) =>
            {
                SetLayout(arg);
            });

            SetLayout(MainNavigationPage.OrientationState);
            BindContext(place);
        }

        /// <summary>
        /// Places 1 to 3 bind the podium runs, 4 binds LastRun and 5 binds PreviousRun; any other
        /// place leaves BindingContext as it was. Each call adds the tap handlers again, so a
        /// second call would run NotesEdit_Tapped twice per tap.
        /// </summary>
        public void BindContext(string place)
        { 
            base.OnBindingContextChanged();
            if (place == "1")
            {
                BindingContext = _vm.Run1;
            }
            else if (place == "2")
            {
                BindingContext = _vm.Run2;
            }
            else if (place == "3")
            {
                BindingContext = _vm.Run3;
            }
            else if (place == "4")
            {
                BindingContext = _vm.LastRun;
            }
            else if (place == "5")
            {
                BindingContext = _vm.PreviousRun;
            }

            NotesEdit_Landscape.Tapped += NotesEdit_Tapped;
            NotesEdit_Portrait.Tapped += NotesEdit_Tapped;

            ShareButton_Portrait.Command = _vm.ShareCommand;
            ShareButton_Landscape.Command = _vm.ShareCommand;
            // The share buttons pass the bound run as the ShareCommand parameter.
            ShareButton_Portrait.CommandParameter = BindingContext;
            ShareButton_Landscape.CommandParameter = BindingContext;
        }

        async void NotesEdit_Tapped(object sender, EventArgs e)
        {
            if (_tapLock)
            {
                return;
            }
            _tapLock = true;
            MetricsManager.TrackEvent(eEventCategory.UserAction, "User Action", new Dictionary<string, string> { { "Action", "Performance Notes Edited" } });
            var run = BindingContext as IPerformanceRun;

            // The popup starts with the current notes. Its callback saves the new text on the main
            // thread and writes it straight into the label for the current orientation.
            await PopupNavigation.Instance.PushAsync(new ModalEntryPage(AppResources.EditNotes,
                "", (newVal) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        run.SetNotes(newVal);
                    });

                    if (MainNavigationPage.OrientationState == "LandscapeState")
                    {
                        NotesText_Landscape.Text = newVal;
                    }
                    else
                    {
                        NotesText_Portrait.Text = newVal;
                    }
                }, run.Notes));

            // The lock is cleared as soon as PushAsync returns.
            _tapLock = false;
        }

        /// <summary>
        /// Both grids are moved to the same named state, and each grid's visual states decide how
        /// to apply it.
        /// </summary>
        void SetLayout(string state)
        {
            VisualStateManager.GoToState(PortraitGrid, state);
            VisualStateManager.GoToState(LandscapeGrid, state);
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<MainNavigationPage, string>(this, "DeviceOrientationChanged");
        }
    }
}
