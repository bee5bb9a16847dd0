/*
 * Declares checking image access as a bool, and requesting it, which returns a Xamarin.Essentials
 * PermissionStatus.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace VesselViewMobile.Core.Media
{
  public interface IMediaPermissions
  {
    Task<bool> HasMediaImagePermission();

    Task<PermissionStatus> RequestMediaImagePermission();
  }
}
