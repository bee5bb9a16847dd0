/*
 * Declares photo and video capture and picking through Plugin.Media, with read-only capability
 * flags to check first. It also covers sharing text, photos and generated speed or performance
 * images, resizing images, and opening or copying images on the device.
 */
using System.IO;
using Plugin.Media.Abstractions;
using System.Threading.Tasks;

namespace VesselViewMobile.Core.Media
{
  public interface IMediaService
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

    void SharePerformanceImage(string speed, string time, string date, string notes, string speedUnitText);
    void ShareSpeedImage(string shareText, string speed, string rpm, string date, string notes, string speedUnitText);
    void ShareText(string text);
    void SharePhoto(string text, string imagePath);
    void PickMedia();

    /// <summary>
    /// Images are resized either to a width and height or by a percentage. Both kinds accept bytes
    /// or a stream, the percentage kind also accepts a file name, and every overload returns bytes.
    /// </summary>
    byte[] ResizeImage(byte[] imageData, float width, float height);
    byte[] ResizeImage(Stream imageData, float width, float height);
    byte[] ResizeImage(byte[] imageData, double percent);
    byte[] ResizeImage(Stream imageData, double percent);
    byte[] ResizeImage(string filename, double percent);

    void OpenInGallery(string path);
    Task CopyImgToVvmDirectory(string path);
  }
}
