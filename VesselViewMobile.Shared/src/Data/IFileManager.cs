using System.Threading.Tasks;
using VesselViewMobile.Shared.Data.Models;

namespace VesselViewMobile.Shared.Data
{
    /// <summary>
    /// Reads the module definition files that ship with the app.
    /// </summary>
    public interface IFileManager
    {
        /// <summary>
        /// The engine service configuration, as JSON text.
        /// </summary>
        Task<string> GetEngineServiceConfig();

        /// <summary>
        /// One Bluetooth service description, found by its name, as JSON text.
        /// </summary>
        Task<string> GetBLEServiceInfoJsonAsync(string serviceName);

        /// <summary>
        /// The SmartCraft profile, as JSON text.
        /// </summary>
        Task<string> GetSmartcraftProfileJsonAsync();

        Task<GATT> GetGattProfile();

        Task<UniversalDataItems> GetUniversalDataItems();
    }
}
