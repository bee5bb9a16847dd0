/*
 * Exposes device brand, model, OS, OS version and provider from the IDeviceInfo resolved from
 * DependencyService when the object is constructed. Each property reads the service live on every
 * access; nothing is cached.
 */
using VesselViewMobile.Shared.Device;
using Xamarin.Forms;

namespace VesselViewMobile.Core.DeviceInfo
{
    public class PhoneInfo
    {
        private readonly IDeviceInfo _device;

        public string Brand
        {
            get { return _device.Brand; }
        }

        public string Model
        {
            get { return _device.Model; }
        }

        public string Os
        {
            get { return _device.Os; }
        }

        public string OsVersion
        {
            get { return _device.OsVersion; }
        }

        public string Provider
        {
            get { return _device.Provider; }
        }

        public PhoneInfo()
        {
            _device = DependencyService.Get<IDeviceInfo>();
        }
    }
}
