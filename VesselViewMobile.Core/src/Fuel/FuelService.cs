/*
 * Keeps fuel and distance figures fed by MessagingCenter messages. Engine fuel messages overwrite
 * the total burned with the sum of Trip A fuel across four engines, and location messages
 * overwrite the distance with the position's DistanceInMiles. The constructor subscribes, so each
 * instance listens from creation. StartFuelLog only checks for a connected device.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Location.Models;

namespace VesselViewMobile.Core.Fuel {

    public class FuelService : IFuelService {
        double _totalFuelBurned = 0;
        double _totalFuelDistance = 0;

        public FuelService() {
            MessagingCenter.Subscribe<Engine.IEngineService, System.Collections.Generic.List<EngineData>>(this, BLEConstants.ENGINE_DATA_FUEL_CHANGED, (sender, payload) => {
                OnFuelUpdate(payload);
            });
            MessagingCenter.Subscribe<Location.ILocationService, Location.Models.GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, (service, position) => {
                _totalFuelDistance = position.DistanceInMiles;
            });
        }

        void OnFuelUpdate(List<EngineData> data) {
            double fuelSinceLastTime = 0;
            // Expects at least four entries; a shorter list throws ArgumentOutOfRangeException and
            // a null entry throws NullReferenceException.
            for (int i = 0; i < 4; i++) {
                var payload = data[i];
                fuelSinceLastTime += payload.FuelBurnedTripA;
            }
            _totalFuelBurned = fuelSinceLastTime;
        }

        public void StartFuelLog() {
            if(DependencyService.Get<IBLEService>().GetConnectedDeviceInfo() == null) {
                SystemLog.Instance.Error("Can't start fuel log when not connected!");
                return;
            }
        }

        public void EndFuelLog(bool isSleepResume) {
            SystemLog.Instance.Error("Can't end fuel log that wasn't started!");
        }
    }
}
