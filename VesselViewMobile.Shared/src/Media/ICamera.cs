/*
 * Pairs capability flags with the take and pick methods they cover, so callers can check a flag
 * before the call; every method returns a Plugin.Media MediaFile asynchronously, and only the take
 * methods accept store options.
 */
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace VesselViewMobile.Shared.Media
{
    /// <summary>
    /// The phone's camera and picture library.
    /// </summary>
    public interface ICamera
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        bool IsTakeVideoSupported { get; }
        bool IsPickVideoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync();
        Task<MediaFile> PickVideoAsync();
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
    }
}
