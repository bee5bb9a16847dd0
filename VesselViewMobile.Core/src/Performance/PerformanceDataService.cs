/*
 * Builds fuel and speed averages per engine RPM band for the boat's performance table and keeps
 * them in the boat profile. It listens on MessagingCenter for engine RPM changes, module
 * disconnects and BLE state changes. Each RPM sample taken with an engine running updates the
 * matching band's running averages and the peak speed, then writes the list into the current
 * profile as JSON. On connect the stored list for the profile is reloaded, and GetPerformanceData
 * chooses between stored and live data depending on whether a module is connected. The assembly
 * attribute registers the class with Xamarin.Forms DependencyService.
 */
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Bluetooth.Models;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Location;
using VesselViewMobile.Core.Location.Models;
using VesselViewMobile.Core.Performance.Models;
using VesselViewMobile.Core.Reports;

using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VesselViewMobile.Core.Profile;
using Newtonsoft.Json;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Cloud;
using GenericDataAccess;
using GenericDataAccess.Profile;
[assembly: Dependency(typeof(VesselViewMobile.Core.Performance.PerformanceDataService))]

namespace VesselViewMobile.Core.Performance
{
    public class PerformanceDataService : IPerformanceDataService
    {
        /// <summary>
        /// Assigned only in GetCurrentProfileData, so members that read it depend on that method
        /// having run.
        /// </summary>
        private IProfileService _profileService;
        /// <summary>
        /// Working list of bands at 1500, 2000 … 6500 RPM, 11 in all, updated in place by
        /// OnRPMChanged.
        /// </summary>
        private List<PerformanceData> _performanceDataList;
        /// <summary>
        /// Highest speed seen in a matched band, from the location service's SpeedKph, together
        /// with the RPM of that sample; both are saved with the list.
        /// </summary>
        private double _peakSpeed;
        private int _peakSpeedRPM;
        private const int MAX_RPM = 6500;
        private const int RPM_BUCKET_COUNT = 50;

        #region Properties

        /// <summary>
        /// Starts with empty bands and subscribes at once, so RPM samples are collected from
        /// construction on.
        /// </summary>
        public PerformanceDataService()
        {
            InitializePerformanceData();
            SubscribeToMessages();
        }

        public double TopSpeed => _peakSpeed;
        public int TopSpeedRPM => _peakSpeedRPM;
        #endregion Properties

        #region Methods
        public  List<PerformanceData> GetPerformanceData()
        {
            // This call also refreshes _profileService, which the branches below use.
            List<PerformanceData> previousProfileData = GetCurrentProfileData();
            if (previousProfileData == null)
            {
                // With no stored data, a live list with any fuel reading is kept; otherwise the
                // bands are reset to zeros.
                if (_performanceDataList.Any(x => x.GPH > 0))
                {
                    // Peak values come from the current profile even though the list does not, so
                    // they fall back to 0 when no profile is current.
                    _peakSpeed = _profileService.Current?.BoatHouseBulletinTopSpeed ?? 0.00;
                    _peakSpeedRPM = _profileService.Current?.BoatHouseBulletinTopSpeedRPM ?? 0;
                    return _performanceDataList;
                }
                else
                {
                    InitializePerformanceData();
                    return _performanceDataList;
                }
            }
            else if (DependencyService.Get<IBLEService>().IsModuleConnected)
            {
                    // Connected with stored data: the working list becomes a copy of the stored
                    // one, so later samples extend the saved averages.
                    _performanceDataList = new List<PerformanceData>(previousProfileData);
                    _peakSpeed = _profileService.Current?.BoatHouseBulletinTopSpeed ?? 0.00;
                    _peakSpeedRPM = _profileService.Current?.BoatHouseBulletinTopSpeedRPM ?? 0;
                    return _performanceDataList;
            }
            else
            {
                // Offline, the stored list is returned without replacing the working list or the
                // peaks.
                return previousProfileData;
            }
        }
        void InitializePerformanceData()
        {
            _performanceDataList = new List<PerformanceData>();
            for (var i = 1500; i <= MAX_RPM; i += 500)
            {
                _performanceDataList.Add(new PerformanceData(i, 0, 0, 0));
            }
            _peakSpeed = 0;
            _peakSpeedRPM = 0;
        }

  
        /// <summary>
        /// Total fuel flow across all engines in the sample, ignoring zero or negative readings;
        /// e.g. 4.2, -1 and 3.0 give 7.2.
        /// </summary>
        double SumFuelFlowTotal(List<EngineData> newData)
        {
            double gphPerMinute = 0;
            foreach (var data in newData)
            {
                double fuelFlow = data.FuelFlowTotal;
                if(fuelFlow > 0)
                {
                    gphPerMinute += fuelFlow;
                }
            }
            return gphPerMinute;
        }

        List<PerformanceData> GetCurrentProfileData()
        {
            IBoatProfile currentProfile = null;
            _profileService = DependencyService.Get<IProfileService>();
          
            // Offline, the profile is found by the module id saved under "LastConnection"; when
            // connected, the current profile is used.
            if (!DependencyService.Get<IBLEService>().IsModuleConnected)
            {
                var moduleId = DependencyService.Get<IRepositoryHelper>().GetProperty("LastConnection");
                if (!string.IsNullOrEmpty(moduleId))
                {
                    currentProfile = _profileService?.GetProfiles().FirstOrDefault(p => p.ModuleId == moduleId);
                }
            }
            else
            {
                currentProfile = _profileService?.Current;
            }

            // Null or empty bulletin data and JSON that fails to parse (which is logged) both give
            // null, and callers treat null as no stored data.
            if (!string.IsNullOrEmpty(currentProfile?.BoatHouseBulletinData))
            {
                try
                {
                    List<PerformanceData> previousBulletinData = new List<PerformanceData>();
                    previousBulletinData = (List<PerformanceData>)JsonConvert.DeserializeObject(currentProfile?.BoatHouseBulletinData, typeof(List<PerformanceData>));
                    return previousBulletinData;
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error("RunHistoryViewModel constructor failure to parse BoatHouse Bulletin data [" + currentProfile.BoatHouseBulletinData + "] error: " + ex.Message);
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        void SubscribeToMessages()
        {
            // Each handler is bound to this instance, so UnSubscribeToMessages removes exactly
            // these three.
            MessagingCenter.Subscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_RPM_CHANGED, (sender, payload) =>
            {
                OnRPMChanged(payload);
            });
            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED, (sender, arg) =>
            {
                SavePerformanceDataForOffline();
            });
            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, (sender, arg) =>
            {
                OnBleStateChanged(arg);
            });
        }

        void OnBleStateChanged(string state)
        {
            switch (state) {
                // Only "CONNECTED" is handled and other states are ignored. Subscriptions are
                // dropped while the list is replaced and restored afterwards, which also
                // re-registers the handler that is running.
                case "CONNECTED":
                    UnSubscribeToMessages();
                    List<PerformanceData> previousProfileData = GetCurrentProfileData();

                    if (previousProfileData != null)
                    {
                        _performanceDataList = new List<PerformanceData>(previousProfileData);
                        _peakSpeed = _profileService.Current?.BoatHouseBulletinTopSpeed ?? 0.00;
                        _peakSpeedRPM = _profileService.Current?.BoatHouseBulletinTopSpeedRPM ?? 0;
                    }
                    else
                        InitializePerformanceData();  // a boat with no stored averages starts from empty bands
                    SubscribeToMessages();
                    break;
            }
        }

        /// <summary>
        /// Writes the list and peaks into the current profile as JSON, but only once some band has
        /// a positive fuel average and a profile is current; otherwise the stored data is left as
        /// it was.
        /// </summary>
        public void SavePerformanceDataForOffline()
        {
            if (_performanceDataList != null)
            {
                if (_performanceDataList.Any(p => p.GPH > 0))
                {
                    if (DependencyService.Get<IProfileService>()?.Current != null)
                        DependencyService.Get<IProfileService>().Current.SetBoatHouseBulletinData(JsonConvert.SerializeObject(_performanceDataList), _peakSpeed, _peakSpeedRPM);
                }
            }
        }
        void UnSubscribeToMessages()
        {
            MessagingCenter.Unsubscribe<IEngineService, List<EngineData>>(this, BLEConstants.ENGINE_DATA_RPM_CHANGED);
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED);
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED);
        }
        /// <summary>
        /// Because _profileService is assigned only by GetCurrentProfileData, calling this before
        /// that method has run leaves the stored data in place, though the working bands still
        /// reset.
        /// </summary>
        public void ResetAverages()
        {
            // Clear out old data and reset service with default data
            _profileService?.Current?.SetBoatHouseBulletinData("", 0, 0);
            InitializePerformanceData();
            SystemLog.Instance.Debug("PerformanceDataService.Reset executed");
        }

        /// <summary>
        /// Opens a generated report; the report service deletes it when the preview ends.
        /// </summary>
        public void OpenPdf(string fileName)
        {
            DependencyService.Get<IReportService>().OpenPdf(fileName);
        }

        void SendNewPerformanceDataAlert(PerformanceData data)
        {
            try
            {
                MessagingCenter.Send<IPerformanceDataService, PerformanceData>(this, PerformanceDataConstants.NEW_PERFORMANCE_DATA_ALERT, data);
            }
            catch(Exception ex)
            {
                SystemLog.Instance.Error("PerformanceDataService.SendDataAlert msg: "+ex.Message);
            }
        }

        /// <summary>
        /// Running mean that folds one value into an average of avgCount values: a previous average
        /// of 10 over 3 values plus 14 gives (30 + 14) / 4 = 11.
        /// </summary>
        private double GetStreamAverage(double prevAvg, double currentNum, long avgCount)
        {
            return (prevAvg * avgCount + currentNum) / (avgCount + 1);
        }
        /// <summary>
        /// Handles the sample on the main thread, so changes to the list and peaks are made there.
        /// </summary>
        void OnRPMChanged(List<EngineData> newData)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (newData == null)
                {
                    return;
                }
                var engineService = DependencyService.Get<IEngineService>();
                if (engineService == null)
                {
                    return;
                }
                // Samples that arrive while no engine is active change nothing.
                bool engineOn = engineService?.ActiveEngineCount > 0;
                try
                {
                    if (engineOn)
                    {
                        var locationService = DependencyService.Get<ILocationService>();
                        // The first engine's entry supplies the RPM and run time, while fuel flow
                        // is summed over all entries.
                        var rpmData = newData[0];
                        if (_performanceDataList?.Count != 0)
                        {
                            // The RPM alert goes out for every sample while an engine runs, before
                            // and regardless of band matching.
                            MessagingCenter.Send<IPerformanceDataService, EngineData>(this, PerformanceDataConstants.RPM_IDLE_ALERT, rpmData);
                            double totalGPH = SumFuelFlowTotal(newData);
                            for (var i = 0; i < _performanceDataList.Count; i++)
                            {
                                // A band matches when Rpm - 250 < RPM <= Rpm + 250: 2700 falls in
                                // the 2500 band and 1750 in the 1500 band. RPM at or below 1250 or
                                // above 6750 matches no band, so it updates neither the averages
                                // nor the peak speed.
                                if (_performanceDataList[i].Rpm - 250 < rpmData.RPM &&
                                    _performanceDataList[i].Rpm + 250 >= rpmData.RPM)
                                {
                                    GeoLocationPosition speedData = locationService.GetCurrentSpeedData();
                                    // Peak speed changes only inside a matched band.
                                    if (speedData.SpeedKph > _peakSpeed)
                                    {
                                        _peakSpeed = speedData.SpeedKph;
                                        _peakSpeedRPM = (int)rpmData.RPM;
                                    }
                                    var gphCurrent = totalGPH;
                                    var gph = GetStreamAverage(_performanceDataList[i].GPH, gphCurrent, _performanceDataList[i].GphAvgCount);
                                    var mph = GetStreamAverage(_performanceDataList[i].MPH, speedData.SpeedKph, _performanceDataList[i].MphAvgCount);
                                    // The counts grow after the averages have used the old counts,
                                    // which keeps GetStreamAverage's weighting correct.
                                    _performanceDataList[i].GphAvgCount += 1;
                                    _performanceDataList[i].MphAvgCount += 1;

                                    _performanceDataList[i].GPH = gph;
                                    _performanceDataList[i].MPH = mph;
                                    // Speed per unit of fuel flow, rounded to one decimal; e.g. 30
                                    // over 12 gives 2.5, and no fuel flow gives 0 rather than a
                                    // division by zero.
                                    _performanceDataList[i].MPG = gph <= 0.0 ? 0 : Math.Round((mph / gph), 1);
                                    _performanceDataList[i].EngineRunTime = rpmData.EngineRunTime;
                                    // The profile is rewritten on every matched sample, and the
                                    // loop stops at the first matching band.
                                    SavePerformanceDataForOffline();
                                    break;
                                }
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged, then the averages are cleared in memory and in the
                    // profile and the handlers are re-subscribed, so collection starts over.
                    SystemLog.Instance.Error("Exception in performance data:" + ex.Message);
                    UnSubscribeToMessages();
                    ResetAverages();
                    SubscribeToMessages();
                }
            });
        }
        #endregion Methods
    }
}
