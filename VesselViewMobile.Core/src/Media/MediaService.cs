/*
 * Exposes the app's media operations through DependencyService. The constructor resolves the
 * platform ICamera and IShareable implementations once, and each member then forwards to one of
 * them. Camera methods check the matching capability flags first and throw NotSupportedException
 * when a flag is false. Sharing, gallery and resizing calls pass their arguments through
 * unchanged. The assembly attribute registers this class so callers can get it as IMediaService.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

using Plugin.Media.Abstractions;

using VesselViewMobile.Shared.Media;

[assembly: Dependency(typeof(VesselViewMobile.Core.Media.MediaService))]

namespace VesselViewMobile.Core.Media
{
    /// <summary>
    /// Keeps all members from being removed by the linker since they are reached through
    /// DependencyService.
    /// </summary>
    [Preserve(AllMembers=true)]
    public class MediaService : IMediaService
    {
        /// <summary>
        /// Set once in the constructor and never reassigned, so later changes to the platform
        /// registration are not seen by this instance.
        /// </summary>
        ICamera _camera;
        IShareable _shareable;

        /// <summary>
        /// Capability checks go to the platform ICamera; a null registration throws here and in
        /// every method below.
        /// </summary>
        public bool IsCameraAvailable { get { return _camera.IsCameraAvailable; } }
        public bool IsTakePhotoSupported { get { return _camera.IsTakePhotoSupported; } }
        public bool IsPickPhotoSupported { get { return _camera.IsPickPhotoSupported; } }
        public bool IsTakeVideoSupported { get { return _camera.IsTakeVideoSupported; } }
        public bool IsPickVideoSupported { get { return _camera.IsPickVideoSupported; } }

        /// <summary>
        /// Both dependencies are looked up here once rather than on each call, so the platform
        /// registrations have to exist before this service is first resolved.
        /// </summary>
        public MediaService()
        {
            _camera = DependencyService.Get<ICamera>();
            _shareable = DependencyService.Get<IShareable>();
        }

        /// <summary>
        /// Checks capability before calling the camera and throws NotSupportedException instead of
        /// letting the platform call fail.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            // Availability is checked first, so a device with no usable camera throws here even
            // when the take-photo flag is true.
            if (!IsCameraAvailable || !IsTakePhotoSupported)
                throw new System.NotSupportedException("Camera not available.");

            return _camera.TakePhotoAsync(options);
        }

        public Task<MediaFile> PickPhotoAsync()
        {
            // Picking depends only on its own flag, not on IsCameraAvailable, so it is not blocked
            // when no camera is present.
            if (!IsPickPhotoSupported)
                throw new System.NotSupportedException("Photo selection not supported on this device.");

            return _camera.PickPhotoAsync();
        }

        public Task<MediaFile> PickVideoAsync()
        {
            if (!IsPickVideoSupported)
                throw new System.NotSupportedException("Video selection not supported on this device.");

            return _camera.PickVideoAsync();
        }

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            // Same two-step check as TakePhotoAsync, using the video flag in place of the photo
            // flag.
            if (!IsCameraAvailable || !IsTakeVideoSupported)
                throw new System.NotSupportedException("Camera not available.");

            return _camera.TakeVideoAsync(options);
        }

        /// <summary>
        /// Sharing and resizing are passed straight to the platform IShareable with no checks of
        /// their own.
        /// </summary>
        public void SharePerformanceImage(string speed, string time, string date, string notes, string speedUnitText)
        {
            _shareable.SharePerformanceImage(speed, time, date, notes, speedUnitText);
        }

        public void ShareSpeedImage(string shareText, string speed, string rpm, string date, string notes, string speedUnitText)
        {
            _shareable.ShareSpeedImage(shareText, speed, rpm, date, notes, speedUnitText);
        }

        public void ShareText(string text)
        {
            _shareable.ShareText(text);
        }

        public void SharePhoto(string text, string imagePath)
        {
            _shareable.SharePhoto(text, imagePath);
        }

        public void PickMedia()
        {
            _shareable.PickMedia();
        }

        /// <summary>
        /// The five ResizeImage overloads differ only in the image source (bytes, stream or file
        /// name) and in whether they size by width and height or by percent. Each returns the
        /// resized bytes from the platform.
        /// </summary>
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            return _shareable.ResizeImage(imageData, width, height);
        }

        public byte[] ResizeImage(Stream imageData, float width, float height)
        {
            return _shareable.ResizeImage(imageData, width, height);
        }

        public byte[] ResizeImage(byte[] imageData, double percent)
        {
            return _shareable.ResizeImage(imageData, percent);
        }

        public byte[] ResizeImage(Stream imageData, double percent)
        {
            return _shareable.ResizeImage(imageData, percent);
        }

        public byte[] ResizeImage(String filename, double percent)
        {
            return _shareable.ResizeImage(filename, percent);
        }

        public void OpenInGallery(string path)
        {
            _shareable.OpenInGallery(path);
        }

        public Task CopyImgToVvmDirectory(string path)
        {
            // The platform task is returned as is, so copy failures surface to whoever awaits it.
            return _shareable.CopyImgToVvmDirectory(path);
        }
    }
}
