/*
 * Reads the current engine data from the engine service and publishes fuel values as strings for a
 * page to bind to. The constructor makes itself the page's binding context and then loads the data
 * once. Each property raises a change notification only when its text actually differs.
 */
using System;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Module;
using VesselViewMobile.UI.ViewModels;
using VesselViewMobile.UI.Controls.Common;
using VesselViewMobile.Core.AppCenter;

using Xamarin.Forms;

namespace VesselViewMobile.UI.Features.Fuel
{
    public class FuelInfoViewModelOLD : BaseViewModel
    {
        private string _fuelUsed;
        public string FuelUsed
        {
            get { return _fuelUsed; }
            set
            {
                // A refresh that produces the same text sends no notification.
                if ( value != _fuelUsed )
                {
                    _fuelUsed = value;
                    OnPropertyChanged( nameof( FuelUsed ) );
                }
            }
        }

        private string _averageMPG;
        public string AverageMPG
        {
            get { return _averageMPG; }
            set
            {
                if ( value != _averageMPG )
                {
                    _averageMPG = value;
                    OnPropertyChanged( nameof( AverageMPG ) );
                }
            }
        }

        private string _averageFuelBurn;
        public string AverageFuelBurn
        {
            get { return _averageFuelBurn; }
            set
            {
                if ( value != _averageFuelBurn )
                {
                    _averageFuelBurn = value;
                    OnPropertyChanged( nameof( AverageFuelBurn ) );
                }
            }
        }
        

        /// <summary>
        /// The binding context is set before the data loads so that the first values reach the
        /// page. The page must not be null.
        /// </summary>
        public FuelInfoViewModelOLD( Page page )
        {
            page.BindingContext = this;
            WireUpEvents();
            GetFuelData();
        }


        private void WireUpEvents( )
        {

        }

        private void Page_Appearing( object sender, EventArgs e )
        {
            GetFuelData();
        }


        private void GetFuelData( )
        {
            var engineData = DependencyService.Get<IEngineService>().GetCurrentEngineData();
            // With no data, the properties keep their previous values, which are null on the first
            // load.
            if ( engineData == null || engineData.Count == 0 )
                return;

            // Only the first engine in the list is shown.
            var data = engineData[0];

            // The "0.#" format keeps at most one decimal and drops a trailing zero: 12.34 gives
            // "12.3" and 5.0 gives "5", using the current culture's separator.
            FuelUsed = data.FuelUsed.ToString( "0.#" );
            AverageFuelBurn = data.FuelFlowTotal.ToString( "0.#" );
            AverageMPG = data.FuelRemaining.ToString( "0.#" );
        }
    }
}
