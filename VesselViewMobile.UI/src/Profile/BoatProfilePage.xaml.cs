/*
 * Edit page for a boat profile, built from a device, an existing profile, or an existing
 * BoatProfileViewModel. Each constructor sets the view model as binding context and sets whether
 * the serial number entry is shown, both before InitializeComponent. Only the profile constructor
 * asks for the fuel entry to get focus when the page appears.
 */
using System;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using GenericDataAccess.ConnectedModules;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.UI.Controls.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VesselViewMobile.UI.Features.Profile
{
    public partial class BoatProfilePage : ContentPage
    {
        private BoatProfileViewModel _vm;

        /// <summary>
        /// Set only by the profile constructor; the device and view-model constructors leave it
        /// false.
        /// </summary>
        private bool _setFuelEntryFocus;

        public BoatProfilePage(IDeviceInfo device)
        {
            _vm = new BoatProfileViewModel(device);
            BindingContext = _vm;
            // The serial number entry is hidden for a device-based profile and shown by the other
            // two constructors.
            _vm.SerialNumberEntryVisible = false;
            InitializeComponent();
            MetricsManager.TrackEvent(eEventCategory.UserNavigation, "Boat Profile Detail Page");
        }

        public BoatProfilePage(GenericDataAccess.Profile.IBoatProfile profile)
        {
            _vm = new BoatProfileViewModel(profile);
            BindingContext = _vm;
            _vm.SerialNumberEntryVisible = true;
            _setFuelEntryFocus = true;
            InitializeComponent();
            MetricsManager.TrackEvent(eEventCategory.UserNavigation, "Boat Profile Detail Page");
        }

        public BoatProfilePage(BoatProfileViewModel vm)
        {
            _vm = vm;
            BindingContext = _vm;
            _vm.SerialNumberEntryVisible = true;
            InitializeComponent();
            MetricsManager.TrackEvent(eEventCategory.UserNavigation, "Boat Profile Page");
        }      

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if(_setFuelEntryFocus)
                Task.Run(async () =>
                {
                    // The focus call waits 250 ms on a background task, then is marshalled back,
                    // because Focus is UI work and must run on the main thread.
                    await Task.Delay(250);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FuelEntry.Focus();
                    });
                });
        }
    }
}
