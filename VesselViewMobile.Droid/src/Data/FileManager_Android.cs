using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VesselViewMobile.Shared.Data;
using VesselViewMobile.Shared.Data.Models;
using Xamarin.Forms;

[assembly: Dependency(typeof(VesselViewMobile.Droid.Data.FileManager_Android))]

namespace VesselViewMobile.Droid.Data
{
    /// <summary>
    /// Reads the module definition files bundled in the app's assets. The files are small, so each
    /// is read at once and handed back as a finished task; DeviceDataService blocks on the GATT
    /// profile, which must not wait on the main thread.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class FileManager_Android : IFileManager
    {
        private const string GATT_PROFILE = "GattProfile.json";
        private const string ENGINE_SERVICE_CONFIG = "EngineServiceConfig.json";
        private const string UNIVERSAL_DATA_ITEMS = "UniversalDataItems.json";
        private const string SMARTCRAFT_PROFILE = "SmartcraftProfile.json";

        public Task<string> GetEngineServiceConfig()
        {
            return Task.FromResult(ReadAsset(ENGINE_SERVICE_CONFIG));
        }

        /// <summary>
        /// The entry of that name in the GATT profile, or null when there is none.
        /// </summary>
        public Task<string> GetBLEServiceInfoJsonAsync(string serviceName)
        {
            var services = JObject.Parse(ReadAsset(GATT_PROFILE))["Service"];
            return Task.FromResult(services.FirstOrDefault(s => (string)s["Name"] == serviceName)?.ToString());
        }

        public Task<string> GetSmartcraftProfileJsonAsync()
        {
            return Task.FromResult(ReadAsset(SMARTCRAFT_PROFILE));
        }

        public Task<GATT> GetGattProfile()
        {
            return Task.FromResult(JsonConvert.DeserializeObject<GATT>(ReadAsset(GATT_PROFILE)));
        }

        public Task<UniversalDataItems> GetUniversalDataItems()
        {
            return Task.FromResult(JsonConvert.DeserializeObject<UniversalDataItems>(ReadAsset(UNIVERSAL_DATA_ITEMS)));
        }

        private string ReadAsset(string name)
        {
            using (var reader = new StreamReader(Android.App.Application.Context.Assets.Open(name)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
