/*
 * Sizes the offline profile and speed-connect panels of a profile view to its current width, and
 * supplies a converter that turns enum values into booleans for bindings. The view binds to
 * CurrentDisplayProfileVM when that is set at construction, and pushes picker choices into that
 * view model's SelectedIndex. It recomputes sizes every time its own size changes.
 */
using System;
using System.Dynamic;
using System.Globalization;
using GenericDataAccess.Engine;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using VesselViewMobile.Bluetooth;
using VesselViewMobile.Bluetooth.ConnectionCascade;
using VesselViewMobile.Bluetooth.ConnectionCascade.CascadeServices;
using VesselViewMobile.Bluetooth.SpeedConnect;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DataObjectFactory;
using VesselViewMobile.UI.ViewModels;
using VesselViewMobile.UI.Controls.Common;
using GenericDataAccess;
using VesselViewMobile.Shared;
using VesselViewMobile.Core.Services;
using VesselViewMobile.UI.Features.Management;
using VesselViewMobile.UI.Features.Management.ModelManagement.GraphicalProfiles;
using VesselViewMobile.Core.DeviceServices;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Core.DataServices;
using VesselViewMobile.UI.Controls.Popups;
using GenericDataAccess.MessageBoards;
using Newtonsoft.Json;
using System.Net.Http;
using VesselViewMobile.Core.Helpers;
using TK.CustomMap.Overlays;
using VesselViewMobile.UI.Overrides;
using VesselViewMobile.Cloud.Models.RequestBody;
using VesselViewMobile.Cloud.Models;
using static VesselViewMobile.Core.AppCenter.MetricsManager;
using VesselViewMobile.Core.Helpers.BluetoothStateHelper;

namespace VesselViewMobile.UI.Features.Engine
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OfflineProfileView : ContentView, IDisposable
	{

		public OfflineProfileView ()
		{
			InitializeComponent();

            // When CurrentDisplayProfileVM is null, the BindingContext stays whatever the parent
            // passes down.
            if (CurrentDisplayProfileVM != null)
                BindingContext = CurrentDisplayProfileVM;

            SizeChanged += DisplayProfilePage_SizeChanged;
		}

        #region picker handler

        private void ProfilePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var index = picker.SelectedIndex;

            // SelectedIndex is -1 when nothing is chosen, so a cleared picker leaves the view
            // model's index unchanged.
            if (index > -1)
                CurrentDisplayProfileVM.SelectedIndex = index;
        }


        #endregion

        #region display profil popup

        private void DisplayProfilePage_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {

                // Widths use 87% of the view's width: at 400 units wide, the grids request 348.
                double buffer = 0.87;
                switch (OrientationHelper.GetOrientation())
                {
                    // Only Android in landscape ties ViewBoxView's height to the width. Portrait,
                    // and any other orientation through default, restores ViewBoxView.DefaultSize.
                    case (DisplayOrientation.Landscape):
                        ViewBoxView.HeightRequest = Width * buffer;
                        SpeedConnectGrid.WidthRequest = Width * buffer;
                        OfflineProfileGrid.WidthRequest = Width * buffer;
                        break;

                    case (DisplayOrientation.Portrait):
                    default:
                        ViewBoxView.HeightRequest = ViewBoxView.DefaultSize;
                        SpeedConnectGrid.WidthRequest = Width * buffer;
                        OfflineProfileGrid.WidthRequest = Width * buffer;
                        break;
                }
            }
           else {

                double buffer = 0.87;
                SpeedConnectGrid.WidthRequest = Width * buffer;
                OfflineProfileGrid.WidthRequest = Width * buffer;
                // Other platforms size the buttons too: at width 400, the scanning button requests
                // 348 - 70 = 278 and the connect button requests 400 - 120 = 280.
                ScanningButton.WidthRequest = SpeedConnectGrid.WidthRequest - 70;
                ConnectButton.WidthRequest = Width - 120;

            }
        }

        #endregion

    }

    #region helper classes
    public class StatusEnumToBoolConverter : IValueConverter
    {
        public StatusEnumToBoolConverter() { }

        /// <summary>
        /// Returns true only when the value's text equals the parameter string. For example, an
        /// enum bound with parameter "Connected" gives true just for that member, and a null
        /// parameter gives false.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value.ToString() == (string)parameter) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The conversion works one way only; any binding that writes back receives null.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
    #endregion
}
