/*
 * Loads device configuration through the IFileManager resolved from Xamarin.Forms
 * DependencyService and deserializes the JSON with Newtonsoft. The GATT profile and the converted
 * universal data items are cached in fields after their first successful load. The engine config,
 * BLE service info and profile are re-read and re-parsed on each call.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VesselViewMobile.Core.DeviceData.Models;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Shared.Data;
using VesselViewMobile.Shared.Data.Models;
using Xamarin.Forms;

[assembly: Dependency(typeof(VesselViewMobile.Core.DeviceData.DeviceDataService))]

namespace VesselViewMobile.Core.DeviceData
{
    public class DeviceDataService : IDeviceDataService
    {
        private IFileManager _fileManager;
        /// <summary>
        /// This stays null when the file manager returns no items, so the next
        /// GetUniversalDataItems call tries the load again.
        /// </summary>
        private SmartCraftData _smartCraftData;
        private GATT _gatt;
       
        public DeviceDataService()
        {
            _fileManager = DependencyService.Get<IFileManager>();
        }

        public async Task<EngineServiceConfig> GetEngineServiceConfig()
        {
            var serviceJson = await _fileManager.GetEngineServiceConfig();
            return JsonConvert.DeserializeObject<EngineServiceConfig>(serviceJson);
        }

        public async Task<BLEServiceInfo> GetBLEServiceInfo(string serviceName)
        {
            var serviceJson = await _fileManager.GetBLEServiceInfoJsonAsync(serviceName);
            return JsonConvert.DeserializeObject<BLEServiceInfo>(serviceJson);
        }

        public async Task<SmartcraftProfile> GetSmartcraftProfile()
        {
            // With ConfigureAwait(false), deserialization continues without returning to the
            // caller's synchronization context.
            var profileJson = await _fileManager.GetSmartcraftProfileJsonAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<SmartcraftProfile>(profileJson);
        }

        public GATT GetGattProfile()
        {
            if (_gatt != null)
                return _gatt;

            // .Result blocks the calling thread until the file load finishes. A failure surfaces
            // as an AggregateException.
            _gatt = _fileManager.GetGattProfile().Result;

            return _gatt;
        }

        public async Task<SmartCraftData> GetUniversalDataItems()
        {
            if (_smartCraftData == null)
                await GetSmartCraftData();

            return _smartCraftData;
        }

        private async Task GetSmartCraftData()
        {
            var udi = await _fileManager.GetUniversalDataItems();

            if (udi != null)
            {
                var dataItems = new List<SmartCraftDataItem>();

                foreach (var udiSci in udi.SmartCraftDataItem)
                {
                    // The try sits around each item, so a malformed item is logged and dropped
                    // while the rest are still converted.
                    try
                    {
                        var sci = DataHelper.ConvertToSmartCraftDataItem(udiSci);
                        dataItems.Add(sci);
                    }
                    catch (Exception ex)
                    {
                        SystemLog.Instance.Error("DeviceDataService.GetSmartCraftData Error Msg: " + ex.Message);
                    }
                }

                // The cache is replaced only when the load returned data; the list may be empty if
                // every item failed.
                _smartCraftData = new SmartCraftData
                {
                    DataItems = dataItems
                };
            }
            else
            {
                SystemLog.Instance.Info("DeviceDataService.GetSmartCraftData No UniversalDataItems returned.");
            }
        }

        public void RequestUnsubscribeFromMessages()
        {
            // Broadcasts through MessagingCenter with this service as the sender; only subscribers
            // registered for this message name and sender type receive it.
            MessagingCenter.Send(this, "RequestUnsubscribeFromMessages");
        }
    }
}
