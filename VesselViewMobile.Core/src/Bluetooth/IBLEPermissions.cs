/*
 * Checks Bluetooth permission as a bool and requests it, returning a PermissionStatus.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace VesselViewMobile.Core.Bluetooth
{
    public interface IBLEPermissions
    {
        Task<bool> HasBluetoothPermission();
        Task<PermissionStatus> RequestBluetoothPermission();
    }
}
