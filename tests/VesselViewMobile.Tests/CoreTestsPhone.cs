using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Globalization;
using VesselViewMobile.Shared.BLE;
using VesselViewMobile.Shared.BLE.Models;
using VesselViewMobile.Shared.Data;
using VesselViewMobile.Shared.Data.Models;
using VesselViewMobile.Shared.Device;
using Xamarin.Forms;
using PhoneInfo = VesselViewMobile.Shared.Device.IDeviceInfo;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// The phone's side of the services the core looks up, which the Android head supplies in the
    /// app: Bluetooth on with no module in reach, an English phone, a documents folder and the
    /// module's GATT profile. Registered once, before the core's services are first looked up.
    /// </summary>
    static class CorePhone
    {
        public static readonly string Documents = Path.Combine(FormsFixture.DataFolder, "documents");
        public static readonly List<string> OpenedPdfs = new List<string>();
        static bool _started;

        public static void Start()
        {
            lock (OpenedPdfs)
            {
                if (_started)
                    return;
                _started = true;
                Directory.CreateDirectory(Documents);
                DependencyService.Register<IBLEDeviceService, NoModuleInReach>();
                DependencyService.Register<PhoneInfo, Phone>();
                DependencyService.Register<IOrientationProvider, Phone>();
                DependencyService.Register<ILocalize, Phone>();
                DependencyService.Register<ISystemSetting, Phone>();
                DependencyService.Register<IMethods, Phone>();
                DependencyService.Register<INotify, Phone>();
                DependencyService.Register<IFileManager, ModuleFiles>();
            }
        }

        class NoModuleInReach : IBLEDeviceService
        {
            public bool IsBluetoothEnabled => true;
            public bool IsModuleConnected => false;
            public bool HadPreviousConnection => false;
            public bool ShowDisconnectAlert => false;
            public Task BeginScanningForDevices() => Task.CompletedTask;
            public void StopScanningForDevices(bool sendmessage) { }
            public void SetScanTimeout(int timeout) { }
            public List<string> GetDiscoveredDevices() => new List<string>();
            public bool IsDeviceInRange(string deviceAddress) => false;
            public void ConnectToDevice() { }
            public void ConnectToDevice(string deviceAddress) { }
            public Task Disconnect(bool showAlert = true) => Task.CompletedTask;
            public BLEDeviceInfo GetConnectedBLEDevice() => null;
            public void DiscoverServices() { }
            public void SetCharacteristicNotification(string serviceuuid, string charuuid, string descriptoruuid, bool notify) { }
            public void SetCharacteristicIndicate(string serviceuuid, string charuuid, string descriptoruuid, bool indicate) { }
            public void WriteCharacteristic(string serviceuuid, string charuuid, byte[] data) { }
            public void ReadCharacteristic(string serviceuuid, string charuuid) { }
        }

        class Phone : PhoneInfo, IOrientationProvider, ILocalize, ISystemSetting, IMethods, INotify
        {
            public double ScreenWidth => 1080;
            public double ScreenHeight => 1920;
            public double AppWidth => 360;
            public double AppHeight => 640;
            public double Scale => 3;
            public string Brand => "Test";
            public string Model => "Phone";
            public string Os => "Android";
            public string OsVersion => "14";
            public string Provider => "None";
            public string Id => "test-phone";
            public bool TestIfGooglePlayServicesIsInstalled() => false;

            public string OrientationState => "PortraitState";

            public CultureInfo GetCurrentCultureInfo() => new CultureInfo("en-US");
            public void SetLocale(CultureInfo ci) { }
            public Tuple<string, string> GetLanguageAndCulture() => Tuple.Create("en", "US");

            public bool CheckIs24TimeFormat() => true;
            public string GetDeviceTime_Format(string format) => format == "g" ? "yyyy-MM-dd HH:mm" : string.Empty;
            public void NavToBlueToothSettings() { }
            public void NavToLocationSettings() { }

            public Task CloseApplication() => Task.CompletedTask;
            public string GetDocumentsPath() => Documents;
            public void OpenPdf(string path)
            {
                lock (OpenedPdfs)
                    OpenedPdfs.Add(path);
            }
            public bool DeletePdf(string path)
            {
                File.Delete(path);
                return true;
            }
            public event EventHandler PdfEndPreview { add { } remove { } }

            public void SendNotification(string title, string message, NotificationId id) { }
            public void CancelNotification(NotificationId id) { }
            public void LogToFile(string logMessageTag, string logMessage) { }
            public Task AskForNotificationPermissions() => Task.CompletedTask;
        }

        /// <summary>
        /// The module's GATT profile with its fault service; the other bundled files are not read.
        /// </summary>
        class ModuleFiles : IFileManager
        {
            public Task<GATT> GetGattProfile() => Task.FromResult(new GATT
            {
                Service = new[]
                {
                    new GATTService
                    {
                        Name = "Fault Service",
                        Uuid = "0000fa00-0000-1000-8000-00805f9b34fb",
                        Characteristics = new[] { new GATTServiceCharacteristic { Uuid = "0000fa01-0000-1000-8000-00805f9b34fb" } }
                    }
                }
            });

            public Task<string> GetEngineServiceConfig() => Task.FromResult<string>(null);
            public Task<string> GetBLEServiceInfoJsonAsync(string serviceName) => Task.FromResult<string>(null);
            public Task<string> GetSmartcraftProfileJsonAsync() => Task.FromResult<string>(null);
            public Task<UniversalDataItems> GetUniversalDataItems() => Task.FromResult<UniversalDataItems>(null);
        }
    }
}
