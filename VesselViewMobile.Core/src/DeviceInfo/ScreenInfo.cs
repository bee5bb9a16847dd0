/*
 * Exposes screen size, app area size and scale from the IDeviceInfo resolved from
 * DependencyService in the constructor. Each property reads the platform value live on every
 * access, so values can change between reads.
 */
using VesselViewMobile.Shared.Device;
using Xamarin.Forms;

namespace VesselViewMobile.Core.DeviceInfo
{
    public class ScreenInfo
    {
        private readonly IDeviceInfo _device;

        public ScreenInfo()
        {
            _device = DependencyService.Get<IDeviceInfo>();
        }

        public double ScreenWidth
        {
            get { return _device.ScreenWidth; }
        }
        public double ScreenHeight
        {
            get { return _device.ScreenHeight; }
        }

        public double AppWidth
        {
            get { return _device.AppWidth; }
        }

        public double AppHeight
        {
            get { return _device.AppHeight; }
        }

        public double Scale
        {
            get { return _device.Scale; }
        }
    }
}
