/*
 * Configures the module's data channels over BLE and subscribes to them. SetupDataChannels first
 * runs version-dependent configuration writes, each followed by a 500 ms pause. It then enables
 * notification one channel at a time, driven by descriptor-write callbacks that the owner forwards
 * to OnDescriptorWrite. A "Success" status advances to the next channel and any other status
 * retries the same channel. DataChannelNotified is raised for each channel, then
 * DataChannelSetupCompleted at the end, or ErrorInChannelSetup after repeated failures. A parallel
 * config chain steps through _configs using the same index into _channels and shares the retry
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.DeviceData.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Module;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Shared.BLE.Models;
using Xamarin.Forms;
using ChannelConfigInfo = VesselViewMobile.Core.Engine.Models.ChannelConfigInfo;

namespace VesselViewMobile.Core.Engine
{
    public class ChannelHelper
    {
        public delegate void ChannelNotified(object sender, DataChannelEventArgs e);
        public delegate void ChannelSetupError(object sender, EventArgs e);
        public delegate void ChannelSetupComplete(object sender, EventArgs e);

        /// <summary>
        /// WriteCurrentConfig reads _configs and _channels by the same index, so entry i of each
        /// must describe the same channel.
        /// </summary>
        private List<ChannelConfigInfo> _configs;
        private ChannelConfigInfo _currentConfig;
        private int _currentConfigIndex;

        /// <summary>
        /// _lastConfigIndex and _lastChannelIndex hold the index of the last send; if the index has
        /// not moved when a callback arrives, that callback counts as a failed attempt.
        /// </summary>
        private int _lastConfigIndex;

        private List<BLECharacteristicInfo> _channels;
        private BLECharacteristicInfo _currentChannel;
        private int _currentChannelIndex;

        private int _lastChannelIndex;

        private IBLEService _BLE;
        /// <summary>
        /// Shared by the config and notify chains; each success resets it to 0.
        /// </summary>
        private int _tryCount;

        public event ChannelNotified DataChannelNotified;
        public event ChannelSetupError ErrorInChannelSetup;
        public event ChannelSetupComplete DataChannelSetupCompleted;

        /// <summary>
        /// The lists are held by reference, and OverwriteActiveEngines and OverwriteFuelRemaining
        /// replace Data on entries of _channels.
        /// </summary>
        public ChannelHelper(List<BLECharacteristicInfo> channels, List<ChannelConfigInfo> configs)
        {
            _channels = channels;
            _configs = configs;

            SetupBLE();
        }

        private void SetupBLE()
        {
            _BLE = DependencyService.Get<IBLEService>();
        }

        /// <summary>
        /// The notify chain always starts at index 0, so an empty channel list makes _channels[0]
        /// throw. The 500 ms pause separates the last configuration write from the first
        /// notification request.
        /// </summary>
        public async Task SetupDataChannels()
        {
            await FixForOldModules();

            await Task.Delay(500);

            _currentChannelIndex = 0;
            SetCurrentChannelNotify();
        }

        /// <summary>
        /// Returns true when the module service has default items and at least one channel ID is
        /// missing from them. It returns false when there is no service, no default items, or every
        /// ID is present. Example: channel IDs 10 and 181 with defaults {10} return true at 181.
        /// </summary>
        private bool DefaultSensorDataChanged()
        {
            var modService = DependencyService.Get<IModuleService>();
            if (modService == null)
                return false;

            if (modService != null && modService.DefaultItems.Any())
            {
                SystemLog.Instance.Debug("****Inside DefaultSensorDataChanged***");
                var chanCANIDs = _channels.Select(x => x.ID).ToList();
                foreach (var can in chanCANIDs)
                {
                    if (!modService.DefaultItems.Contains(can))
                    {
                        return true;
                    }
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// When MainAppVersion starts with "1.0.3-", channels are rewritten and page config 0 is
        /// saved only if the defaults differ, and the method returns early, skipping the four steps
        /// at the end. Any other version except "1.0.2-" rewrites all channels first. "1.0.2-" and
        /// null module data go straight to those four steps.
        /// </summary>
        private async Task FixForOldModules()
        {
            var profService = DependencyService.Get<IProfileService>();
            var moduleData = profService.Current.ModuleData;

            if (moduleData != null && moduleData.MainAppVersion.StartsWith("1.0.3-"))
            {
                var defaultSensorChange = DefaultSensorDataChanged();
                if (defaultSensorChange == true)
                {
                    SystemLog.Instance.Debug("DefaultSensorDataChanged****");
                    var moduleService = DependencyService.Get<IModuleService>();
                    await OverwriteChannelConfigs();
                    await Task.Delay(500);
                    await moduleService.SavePageConfig(0);
                    await Task.Delay(500);
                }
                else
                {
                    SystemLog.Instance.Debug("******DefaultSensorDataNOTChanged****");
                }
                return;
            }
            else if (moduleData != null && !moduleData.MainAppVersion.StartsWith("1.0.2-"))
            {
                await OverwriteChannelConfigs();
            }
            await OverwriteActiveEngines();
            await OverwriteFuelRemaining();
            await ConfigNewFuelChannel();
            await AddOptionalSensorChannels();
        }

        /// <summary>
        /// Writes each channel with its current Data, 500 ms apart, so n channels take at least n ×
        /// 0.5 s; 12 channels take at least 6 s.
        /// </summary>
        private async Task OverwriteChannelConfigs()
        {
            SystemLog.Instance.Info("********* Overwriting Channels *********");

            foreach (var channel in _channels)
            {
                _BLE.WriteCharacteristic(channel);

                await Task.Delay(500);
            }
        }

        /// <summary>
        /// Sends the config at _currentConfigIndex through the channel at the same index and
        /// records that index so CheckCurrentConfig can tell a retry from progress. A write
        /// exception is only logged, so the chain advances only if a callback for that channel
        /// arrives.
        /// </summary>
        private void WriteCurrentConfig()
        {
            _lastConfigIndex = _currentConfigIndex;
            _currentConfig = _configs[_currentConfigIndex];
            _currentChannel = _channels[_currentConfigIndex];

            if (_currentConfig != null)
            {
                SystemLog.Instance.Debug("SetChannelConfig : " + _currentConfig.Name);
                try
                {
                    _BLE.WriteCharacteristic(_currentChannel);
                }
                catch (Exception exc)
                {
                    SystemLog.Instance.Info("Exception in EngineService.SetChannelConfig. Channel: " + _currentChannel.Name + " Message: " + exc.Message);
                }
            }
        }

        private async Task OverwriteActiveEngines()
        {
            SystemLog.Instance.Info("********* Overwriting Active Engines *********");

            var channel = _channels.Where(c => c.ID == 10000).FirstOrDefault();
            var config = _configs.Where(cc => cc.UniversalId == 10000).FirstOrDefault();
            // The channel data is replaced with zero-config bytes built from the config with
            // UniversalId 10000; without that channel nothing is written.
            if (channel != null)
            {
                var data = ChannelConfigBuilder.BuildZeroConfigBytes(config, 4);
                channel.Data = data;
                _BLE.WriteCharacteristic(channel);
            }

            // The pause runs whether or not a channel with ID 10000 was found and written.
            await Task.Delay(500);
        }

        /// <summary>
        /// Applies the same zero-config rewrite as OverwriteActiveEngines to the channel and config
        /// whose ID is 8000.
        /// </summary>
        private async Task OverwriteFuelRemaining()
        {
            SystemLog.Instance.Info("********* Overwriting Fuel Remaining *********");
            var channel = _channels.Where(c => c.ID == 8000).FirstOrDefault();
            var config = _configs.Where(cc => cc.UniversalId == 8000).FirstOrDefault();
            var data = ChannelConfigBuilder.BuildZeroConfigBytes(config, 4);
            channel.Data = data;
            _BLE.WriteCharacteristic(channel);

            await Task.Delay(500);
        }

        /// <summary>
        /// Writes the channel with ID 10 using the Data it already holds, unlike the two
        /// zero-config steps before it.
        /// </summary>
        private async Task ConfigNewFuelChannel()
        {
            SystemLog.Instance.Info("********* Config FuelFlowTotal *********");
            var channel = _channels.Where(c => c.ID == 10).FirstOrDefault();
            _BLE.WriteCharacteristic(channel);

            await Task.Delay(500);
        }

        /// <summary>
        /// Writes the channels with IDs 181, 212, 182 and 251 in that order, each with its existing
        /// Data and a 500 ms pause after it, about 2 s in all.
        /// </summary>
        private async Task AddOptionalSensorChannels()
        {
            SystemLog.Instance.Info("********* Adding Oil Pressure *********");
            var oilPressChannel = _channels.Where(c => c.ID == 181).FirstOrDefault();
            _BLE.WriteCharacteristic(oilPressChannel);

            await Task.Delay(500);

            SystemLog.Instance.Info("********* Adding Block Pressure *********");
            var blockPressChannel = _channels.Where(c => c.ID == 212).FirstOrDefault();
            _BLE.WriteCharacteristic(blockPressChannel);

            await Task.Delay(500);

            SystemLog.Instance.Info("********* Adding Oil Temperature *********");
            var oilTempChannel = _channels.Where(c => c.ID == 182).FirstOrDefault();
            _BLE.WriteCharacteristic(oilTempChannel);

            await Task.Delay(500);

            SystemLog.Instance.Info("********* Adding Sea Temperature *********");
            var SeaTempChannel = _channels.Where(c => c.ID == 251).FirstOrDefault();
            _BLE.WriteCharacteristic(SeaTempChannel);

            await Task.Delay(500);
        }

        /// <summary>
        /// Enables notification for the channel at _currentChannelIndex and records that index as
        /// the last attempt. A null entry sends nothing, so no callback arrives to advance the
        /// chain. A send exception raises ErrorInChannelSetup at once instead of using the retry
        /// count.
        /// </summary>
        private void SetCurrentChannelNotify()
        {
            _lastChannelIndex = _currentChannelIndex;
            _currentChannel = _channels[_currentChannelIndex];

            if (_currentChannel != null)
            {
                SystemLog.Instance.Debug("SetChannelNotify : " + _currentChannel.Name);
                try
                {
                    _currentChannel.Notify = true;
                    _BLE.SetCharacteristicNotification(_currentChannel, false);
                }
                catch (Exception exc)
                {
                    SystemLog.Instance.Info("Exception in EngineService.SetChannelConfig. Channel: " + _currentChannel.Name + " Message: " + exc.Message);
                    ErrorInChannelSetup?.Invoke(this, new EventArgs());
                }
            }
        }

        public void OnDescriptorWrite(BLECharacteristicData bcd)
        {
            CheckCurrentChannelNotify(bcd);
        }

        /// <summary>
        /// A callback for any other characteristic is ignored. The status must equal "Success"
        /// exactly, because string.Equals is ordinal and case-sensitive. On success the index
        /// advances; otherwise the unchanged index increments _tryCount. While _tryCount is below 6
        /// the channel is sent again, so each channel gets six attempts, and the sixth failure
        /// raises ErrorInChannelSetup. Past the last channel, DataChannelSetupCompleted is raised.
        /// </summary>
        private void CheckCurrentChannelNotify(BLECharacteristicData bcd)
        {
            if (_currentChannel != null  && string.Equals(_currentChannel.CharacteristicUUID, bcd.UUID))
            {
                SystemLog.Instance.Debug("Channel Write action = " + bcd.Status);

                if (string.Equals(bcd.Status, "Success"))
                {
                    DataChannelNotified.Invoke(this, new DataChannelEventArgs { ChannelName = _currentChannel.Name });
                    _currentChannelIndex++;
                    _tryCount = 0;
                }

                if (_currentChannelIndex < _channels.Count)
                {
                    if (_currentChannelIndex == _lastChannelIndex)
                    {
                        _tryCount++;
                        SystemLog.Instance.Debug("*Retry SetChannelNotify : " + _tryCount.ToString() + " : " + _currentChannel.Name);
                    }

                    if (_tryCount < 6)
                    {
                        SetCurrentChannelNotify();
                        return;
                    }
                    ErrorInChannelSetup.Invoke(this, new EventArgs());
                }
                else
                { 
                    DataChannelSetupCompleted.Invoke(this, new EventArgs());
                }
            }
        }

        public void OnCharacteristicWrite(BLECharacteristicData bcd)
        {

        }

        /// <summary>
        /// Config-chain counterpart of CheckCurrentChannelNotify. It advances _currentConfigIndex
        /// on "Success", resends through WriteCurrentConfig for up to six attempts per config, and
        /// raises the same notified, error and completion events. It matches callbacks against
        /// _currentChannel, which WriteCurrentConfig sets to the channel at the config's index.
        /// </summary>
        private void CheckCurrentConfig(BLECharacteristicData bcd)
        {
            if (_currentChannel != null && string.Equals(_currentChannel.CharacteristicUUID, bcd.UUID))
            {
                SystemLog.Instance.Debug("Channel Write action = " + bcd.Status);

                if (string.Equals(bcd.Status, "Success"))
                {
                    DataChannelNotified.Invoke(this, new DataChannelEventArgs { ChannelName = _currentChannel.Name });
                    _currentConfigIndex++;
                    _tryCount = 0;
                }

                if (_currentConfigIndex < _configs.Count)
                {
                    if (_currentConfigIndex == _lastConfigIndex)
                    {
                        _tryCount++;
                        SystemLog.Instance.Debug("*Retry SetChannelConfig : " + _tryCount.ToString() + " : " + _currentChannel.Name);
                    }

                    if (_tryCount < 6)
                    {
                        WriteCurrentConfig();
                        return;
                    }
                    ErrorInChannelSetup.Invoke(this, new EventArgs());
                }
                else
                { 
                    DataChannelSetupCompleted.Invoke(this, new EventArgs());
                }
            }
        }
    }    
}
