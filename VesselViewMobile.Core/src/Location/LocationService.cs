/*
 * Tracks the device position from platform location messages and keeps one GeoLocationPosition
 * with speed in mph, peak speed, running average speed and optional accumulated distance. Each
 * "LocationUpdate" message goes through OnLocationUpdate. It adds distance from the speeds of this
 * fix and the prior one, updates the peak and the average, copies the fix into _currentGLP and
 * broadcasts GEOLOCATION_UPDATED. Thresholds set by SetDistanceMonitors trigger short- and
 * long-distance messages. The long-distance message saves the position as the session end, which
 * GetPreviousSessionDeviceLocation reads back. The average speed is stored through the repository
 * helper so it carries across runs.
 */
using GenericDataAccess.Profile;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TK.CustomMap;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Location.Models;
using Xamarin.Forms;
using SystemLog = VesselViewMobile.Core.DeviceInfo.SystemLog;
[assembly: Dependency(typeof(VesselViewMobile.Core.Location.LocationService))]

namespace VesselViewMobile.Core.Location
{
    public class LocationService : ILocationService
    {
        /// <summary>
        /// The single record that is read, broadcast and updated in place; during an update it
        /// still holds the previous fix until OnLocationUpdate copies the new one in.
        /// </summary>
        private GeoLocationPosition _currentGLP;
        private Shared.Location.ILocation _location;


        /// <summary>
        /// Running totals; CompareDistances grows them, and they are never cleared here.
        /// </summary>
        private double _totalDistanceInKM;
        private double _totalDistanceInMI;
        /// <summary>
        /// Thresholds in feet, since CompareDistances divides them by FEET_IN_MILE to compare in
        /// miles.
        /// </summary>
        private double _shortDist;
        private double _mediumtDist;
        private double _longtDist;

        /// <summary>
        /// When false, OnLocationUpdate skips distance accumulation entirely.
        /// </summary>
        private bool _trackDistance;
        /// <summary>
        /// Ensures the first fix is saved and the cloud check runs once per service instance.
        /// </summary>
        private bool _firstLocationCached = false;
        /// <summary>
        /// Defaults that StartLocationServiceWithLastSettings uses if StartLocationService was
        /// never called: 1000 ms, distance 1, heading on.
        /// </summary>
        private TimeSpan _lastInterval = TimeSpan.FromMilliseconds(1000);
        private double _lastDistance = 1;
        private bool _lastIncludeHeading = true;
        /// <summary>
        /// Shared by both distance methods and only ever cleared, so only the very first distance
        /// calculation is skipped.
        /// </summary>
        private bool _firstTimeThrough = true;
        double _latestRPM = 0.0;
        /// <summary>
        /// Starts at construction time with RPM 0, so SetPeakSpeed reads 0 as fresh for the first 3
        /// seconds.
        /// </summary>
        DateTimeOffset _latestRPMTimeStamp = DateTimeOffset.UtcNow;
        private GenericDataAccess.IRepositoryHelper _helper;
        /// <summary>
        /// Number of speed samples behind AvgSpeed; 0 makes SetAverageSpeed reload the stored
        /// average on the next update.
        /// </summary>
        int _averagePointCount = 0;

        public LocationService()
        {
            _currentGLP = new GeoLocationPosition();
            _location = DependencyService.Get<Shared.Location.ILocation>();
            _helper = DependencyService.Get<GenericDataAccess.IRepositoryHelper>();
            // Subscribing in the constructor means messages are handled as soon as this instance
            // is first resolved.
            SubsrcibeToMessages();
        }
        public bool IsLocationEnabled
        {
            get
            {
                return _location.IsLocationEnabled;
            }
        }
        public bool IsLocationStarted
        {
            get
            {
                return _location.IsLocationListening;
            }
        }

        public Task RequestLocationUpdate()
        {
            return _location.RequestCurrentPosition();
        }

        /// <summary>
        /// Each coordinate falls back to its own fixed default when its key is missing; stored text
        /// is parsed with the invariant culture used when saving.
        /// </summary>
        public Position GetPreviousSessionDeviceLocation()
        {
            var lng = _helper.GetProperty(SESSION_END_LNG_KEY);
            var lat = _helper.GetProperty(SESSION_END_LAT_KEY);

            var longit = lng == null ? -88.4716856 : Double.Parse(lng, System.Globalization.CultureInfo.InvariantCulture);
            var lati = lat == null ? 43.7572992 : Double.Parse(lat, System.Globalization.CultureInfo.InvariantCulture);
            return new Position(lati, longit);
        }
        public Task<bool> StartLocationService(TimeSpan minimumTime, double distance, bool includeHeading = true)
        {
            // Settings are kept so StartLocationServiceWithLastSettings can restart with the same
            // values.
            this._lastInterval = minimumTime;
            this._lastDistance = distance;
            this._lastIncludeHeading = includeHeading;
            return _location.InitLocationService(minimumTime, distance, includeHeading);
        }

        public Task<bool> StartLocationServiceWithLastSettings()
        {
            return _location.InitLocationService(_lastInterval, _lastDistance, _lastIncludeHeading);
        }

        public Task<bool> StopLocationService()
        {
            return _location.StopLocationService();
        }

        public void ResetPeakSpeed()
        {
            _currentGLP.PeakSpeed = 0;
            _currentGLP.PeakSpeedRPM = 0;
            // Broadcast so listeners redraw the cleared peak without waiting for the next fix.
            MessagingCenter.Send<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, _currentGLP);
        }
        //to avoid two things happening we stop logging avg speed while in the app, for any reason.
        //and we start logging avg speed one the app resumes. So that means to only change the avg 
        //speed while the app is in the background we reset it with a button, which is what we do here
        public void ResetAverageSpeed()
        {
            // With the count at 0 the next update reloads the stored "0.0", which counts as no
            // sample, so the average starts fresh.
            _averagePointCount = 0;
            _currentGLP.AvgSpeed = 0;
            _helper.SetProperty(LocationConstants.AVG_SPEED_APP_KEY, "0.0");
            MessagingCenter.Send<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, _currentGLP);
        }
        public async Task SaveCurrentLocationToDevice()
        {
            try
            {
                // A coordinate of exactly 0 is treated as no fix yet, so nothing is saved before
                // the first real position.
                if (_currentGLP.Latitude != 0 && _currentGLP.Longitude != 0)
                {
                    // Both keys are written in one call so the saved latitude and longitude stay a
                    // pair.
                    _helper.SetMultipleProperties(new Dictionary<string, string> { { SESSION_END_LAT_KEY, _currentGLP.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) }, { SESSION_END_LNG_KEY, _currentGLP.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) } });
                }
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error("LocationService.SaveCurrentLocationToDevice Error: " + ex.Message);
            }
        }

        public GeoLocationPosition GetCurrentSpeedData()
        {
            return _currentGLP;
        }


        public Position GetCurrentPosition()
        {
            return new Position(_currentGLP.Latitude, _currentGLP.Longitude);
        }

        /// <summary>
        /// Distances are in feet; track switches accumulation on or off for later updates.
        /// </summary>
        public void SetDistanceMonitors(double shortdist, double meddist, double longdist, bool track)
        {
            _shortDist = shortdist;
            _mediumtDist = meddist;
            _longtDist = longdist;
            _trackDistance = track;
        }

        private void SubsrcibeToMessages()
        {
            // The lambda runs as an async void handler, so the sender does not wait for the update
            // to finish.
            MessagingCenter.Subscribe<Shared.Location.ILocation, Shared.Location.Models.LocationPosition>(this, "LocationUpdate", async (sender, arg) =>
            {
                await OnLocationUpdate(arg);
            });

            // Listens to this service's own long-distance message, so the session end location is
            // saved each time that threshold is crossed.
            MessagingCenter.Subscribe<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_LONG_DISTANCE_UPDATED, async (sender, args) =>
            {
                await SaveCurrentLocationToDevice();
            });

            MessagingCenter.Subscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_RPM_CHANGED, (sender, arg) =>
            {
                // Only the first engine's RPM is kept, stamped with the arrival time for the
                // staleness check in SetPeakSpeed.
                _latestRPM = arg[0].RPM;
                _latestRPMTimeStamp = DateTimeOffset.UtcNow;
            });
        }

        private async Task OnLocationUpdate(Shared.Location.Models.LocationPosition pos)
        {
            // Converts the platform speed, taken as m/s, to mph before anything else uses it.
            var newGLPSpeed = new GeoLocationPosition()
            {
                Speed = ConvertToMPH(pos.Speed),
                Heading = pos.Heading,
                Altitude = pos.Altitude,
                Latitude = pos.Latitude,
                Longitude = pos.Longitude,
                Accuracy = pos.Accuracy,
                TimeStamp = pos.TimeStamp
            };

            //need to track the distance to the millimeter to keep accuracy.
            newGLPSpeed.DistanceInMiles = _totalDistanceInMI;
            // These totals are taken before this update's distance is added, so the published
            // distance reflects the prior step's total.
            newGLPSpeed.DistanceInKilos = _totalDistanceInKM;
            if (_trackDistance)
            {
                // Must run before _currentGLP is overwritten below, because it reads the previous
                // fix's time and speed from it.
                CalculateDistanceFromSpeed(newGLPSpeed);
            }


            //set speed, calculate peak
            _currentGLP.Speed = newGLPSpeed.Speed;

            // Peak uses RoundedSpeed while the average uses raw Speed.
            SetPeakSpeed(newGLPSpeed.RoundedSpeed);

            SetAverageSpeed(newGLPSpeed.Speed);

            //drop everything down
            _currentGLP.Heading = newGLPSpeed.Heading;
            _currentGLP.Altitude = newGLPSpeed.Altitude;
            _currentGLP.Latitude = newGLPSpeed.Latitude;
            _currentGLP.Longitude = newGLPSpeed.Longitude;
            _currentGLP.Accuracy = newGLPSpeed.Accuracy;
            _currentGLP.TimeStamp = newGLPSpeed.TimeStamp;
            _currentGLP.DistanceInMiles = newGLPSpeed.DistanceInMiles;
            _currentGLP.DistanceInKilos = newGLPSpeed.DistanceInKilos;

            //do after initial setting or it exits
            // but only do it once for background processing
            if (!_firstLocationCached)
            {
                // Set before the awaits so an overlapping update arriving meanwhile does not
                // repeat the save and cloud check.
                _firstLocationCached = true;

                await SaveCurrentLocationToDevice();
                await DependencyService.Get<ICloudService>().CheckPushDataForUpdate();
            }

            // Sent only after every field is copied so listeners see a consistent fix.
            MessagingCenter.Send<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_UPDATED, _currentGLP);

        }

        /// <summary>
        /// Estimates distance as the mean of previous and new speed times the elapsed hours. For
        /// example, 10 mph then 20 mph, 36 s apart (0.01 h), gives 15 × 0.01 = 0.15 mi and 0.15 ×
        /// 1.60934 ≈ 0.241 km.
        /// </summary>
        private void CalculateDistanceFromSpeed(GeoLocationPosition pos)
        {
            //don't count the first point we get because we need 2 to count distance
            if (_firstTimeThrough)
            {
                _firstTimeThrough = false;
                return;
            }

            var timeInHours = (pos.TimeStamp - _currentGLP.TimeStamp).TotalHours;

            //to avoid divide by zero if updates are coming in close
            if (timeInHours.Equals(0))
            {
                // 0.00014 h is about half a second, so identical timestamps still add a small
                // distance.
                timeInHours = 0.00014; //avg loc updates sent from location class
            }

            var avgSpeed = (pos.Speed + _currentGLP.Speed) / 2.0;
            var distanceinMiles = avgSpeed * timeInHours; //dur in hours
            var distanceInKm = avgSpeed * timeInHours * KM_IN_MILE;

            CompareDistances(distanceInKm, distanceinMiles);
        }

        private void SetPeakSpeed(double newspeed)
        {
            var existingpeak = _currentGLP.PeakSpeed;
            // Only a strictly higher speed replaces the peak, and the RPM is captured only at that
            // moment.
            if (newspeed > existingpeak)
            {
                this._currentGLP.PeakSpeed = newspeed;
                //only difference between speed and rpm is that rpm is set to 0
                //when speed has no engine rpm, or rpm is stale
                if (DependencyService.Get<IBLEService>().IsModuleConnected)
                {
                    // RPM older than 3 seconds is treated as stale and recorded as 0.
                    var elapsedtime = DateTimeOffset.UtcNow - _latestRPMTimeStamp;
                    if (elapsedtime < TimeSpan.FromSeconds(3))
                    {
                        _currentGLP.PeakSpeedRPM = _latestRPM;
                    }
                    else
                    {
                        _currentGLP.PeakSpeedRPM = 0.0;
                    }

                }
                else
                {
                    _currentGLP.PeakSpeedRPM = 0.0;
                }
            }
        }

        private void SetAverageSpeed(double newspeed)
        {
            // On the first point the stored average is reloaded and counted as one sample, so the
            // average carries over between runs; the zero a reset stores is no sample.
            if (_averagePointCount == 0)
            {
                var avg = _helper.GetProperty(LocationConstants.AVG_SPEED_APP_KEY);
                if (avg != null)
                {
                    _currentGLP.AvgSpeed = Double.Parse(avg, System.Globalization.CultureInfo.InvariantCulture) ;
                    _averagePointCount = _currentGLP.AvgSpeed > 0 ? 1 : 0;
                }
            }
        
                // Zero speeds are not samples. For example, a stored average of 12 with count 1
                // and a new speed of 18 gives (12 + 18) / 2 = 15, and the new value is saved at
                // once.
                if (newspeed > 0)
                {
                    var totalspeed = GetTotalSpeed();
                    _averagePointCount++;
                    var avg = (totalspeed + newspeed) / _averagePointCount;

                    this._currentGLP.AvgSpeed = avg;
                    _helper.SetProperty(LocationConstants.AVG_SPEED_APP_KEY, avg.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            
        }

        private double GetTotalSpeed()
        {
            // Rebuilds the sample sum from the average and count so no separate sum is stored.
            return _currentGLP.AvgSpeed * _averagePointCount;
        }

        #region speed calculations from location in m/s

        /// <summary>
        /// Private constants duplicating DistanceHelper's values, plus KM_IN_MILE for the
        /// speed-based distance.
        /// </summary>
        const double DEGREES_IN_RADIANS = 0.017453292519943295;
        const double EQUATORIAL_EARTH_RADIUS_KM = 6378.1370;
        const double EQUATORIAL_EARTH_RADIUS_MI = 3963.19;
        const double FEET_IN_MILE = 5280;
        const double KM_IN_MILE = 1.60934;
        /// <summary>
        /// Repository keys for the last saved position, read by GetPreviousSessionDeviceLocation.
        /// </summary>
        const string SESSION_END_LAT_KEY = "SessionEndLatKey";
        const string SESSION_END_LNG_KEY = "SessionEndLngKey";

        private double ConvertToMPH(double speed)
        {
            // 1 m/s ≈ 2.2369 mph; for example, 10 m/s becomes 22.369 mph.
            return speed * 2.2369;
        }

        /// <summary>
        /// Haversine great-circle distance from the stored fix to newloc, using the equatorial
        /// radius. It sets hav = sin²(Δlat/2) + cos lat1·cos lat2·sin²(Δlon/2), then arc =
        /// 2·atan2(√hav, √(1−hav)), then distance = arc × radius.
        /// </summary>
        private void CalculateHaverSineDistance(GeoLocationPosition newloc)//perf for speed testing
        {
            //don't count the first point we get because we need 2 to count distance
            if (_firstTimeThrough)
            {
                _firstTimeThrough = false;
                return;
            }

            var lat1 = _currentGLP.Latitude;
            var lat2 = newloc.Latitude;
            var lon1 = _currentGLP.Longitude;
            var lon2 = newloc.Longitude;


            if (lat1 != 0 && lon2 != 0)
            {



                var dif = (lon2 - lon1) * DEGREES_IN_RADIANS;
                var hav = Math.Pow(Math.Sin((lat2 - lat1) * DEGREES_IN_RADIANS / 2.0), 2)
                    + Math.Cos(lat1 * DEGREES_IN_RADIANS) * Math.Cos(lat2 * DEGREES_IN_RADIANS) * Math.Pow(Math.Sin(dif / 2.0), 2);
                var arc = 2.0 * Math.Atan2(Math.Sqrt(hav), Math.Sqrt(1 - hav));

                var distanceInKilomters = arc * EQUATORIAL_EARTH_RADIUS_KM;
                var distanceInMiles = arc * EQUATORIAL_EARTH_RADIUS_MI;

                CompareDistances(distanceInKilomters, distanceInMiles);
            }

            //else first time through or came back from background


        }
        private void CalculateVincentyDistance(GeoLocationPosition newloc)//perf for speed testing
        {
        }
        private void CompareDistances(double newkm, double newmi)
        {
            //calculate total distance
            var newMIdistance = _totalDistanceInMI + newmi;

            // Cutoffs sit above the current total, so a message fires whenever a single step
            // exceeds the threshold. For example, 50 ft is about 0.00947 mi, so a 0.01 mi step
            // sends the short message.
            var firstCutOff = _totalDistanceInMI + _shortDist / FEET_IN_MILE;
            var secondCutOff = _totalDistanceInMI + _mediumtDist / FEET_IN_MILE;
            var fourthCutOff = _totalDistanceInMI + _longtDist / FEET_IN_MILE;

            //send messsages if needed
            if (newMIdistance > firstCutOff)
            {
                // The payload is _currentGLP, which at this point still holds the previous fix.
                MessagingCenter.Send<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_SHORT_DISTANCE_UPDATED, _currentGLP);

            }
            if (newMIdistance > fourthCutOff)
            {
                MessagingCenter.Send<ILocationService, GeoLocationPosition>(this, LocationConstants.GEOLOCATION_LONG_DISTANCE_UPDATED, _currentGLP);
            }

            //increment total distance last because it defines when this logic runs.
            //results get more accurate by incrementing on km instead of miles, but it doesnt make any difference
            _totalDistanceInKM += newkm;
            // Updated after the comparisons so the cutoffs above are measured from the old total.
            _totalDistanceInMI = newMIdistance;

        }
        #endregion
    }
}
