/*
 * Wraps a discovered device for display and copies its address and distance at construction. When
 * its tap command runs, it sends "ConnectionTap" through MessagingCenter with the module as
 * sender.
 */
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Profile;
using VesselViewMobile.Globalization.Resx;
using Xamarin.Forms;
using System.Windows.Input;
using System.Linq;
using VesselViewMobile.Core.Profile;

namespace VesselViewMobile.Core.Bluetooth.Models
{
    public class ConnectedModule
    {
        public IDeviceInfo Device { get; set; }
        /// <summary>
        /// Recomputed on every read: it gets the profile service, scans all profiles for one whose
        /// ModuleId equals Address, and falls back to the device name.
        /// </summary>
        public string ModuleName => GetProfileBoatName();
        public string Address { get; set; }
        public double Distance { get; set; }
        public bool IsConnected { get; set; }
        /// <summary>
        /// Derived from IsConnected each time it is read.
        /// </summary>
        public string ConnectionStatusText => IsConnected ? AppResources.Connected : AppResources.Disconnected;
        public ConnectedModule(IDeviceInfo device, bool isConnected = false)
        {
            Device = device;
            Address = device.Address;
            Distance = device.Distance;
            IsConnected = isConnected;

            ConnectionTapCommand = new Command(ConnectionTapExecute);
        }

        private void ConnectionTapExecute()
        {
            MessagingCenter.Send(this, "ConnectionTap");
        }

        public ICommand ConnectionTapCommand { get; set; }

        private string GetProfileBoatName()
        {
            var service = DependencyService.Get<IProfileService>();
            var profiles = service.GetProfiles();
            var profile = profiles.FirstOrDefault(p => p.ModuleId == Address);

            if (profile != null)
                return profile.BoatName;

            return Device.Name;
        }
    }


}
