/*
 * Supplies device data definitions: the engine service config, the SmartCraft profile, universal
 * data items, BLE service info looked up by name and the GATT profile. It also offers a request to
 * unsubscribe from messages, and only the GATT lookup is synchronous.
 */
using System.Threading.Tasks;
using VesselViewMobile.Core.DeviceData.Models;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Shared.Data.Models;

namespace VesselViewMobile.Core.DeviceData
{
   public interface IDeviceDataService
   {
      #region Methods
      /// <see cref="EngineServiceConfig" />
      Task<EngineServiceConfig> GetEngineServiceConfig();

      Task<SmartcraftProfile> GetSmartcraftProfile();

      Task<DeviceData.Models.BLEServiceInfo> GetBLEServiceInfo(string serviceName);

      GATT GetGattProfile();

      Task<SmartCraftData> GetUniversalDataItems();
      void RequestUnsubscribeFromMessages();
      #endregion
   }
}
