using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using VesselViewMobile.Shared.Media;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.Media.Camera_Android))]

namespace VesselViewMobile.Droid.Media
{
    /// <summary>
    /// The phone's camera and photo gallery. Photos, taken or picked, are kept in the app's
    /// pictures folder under the options' directory; videos are not offered.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class Camera_Android : ICamera
    {
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;
        public bool IsTakeVideoSupported => false;
        public bool IsPickVideoSupported => false;

        private static string Folder(string directory) => Path.Combine(Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).AbsolutePath, directory ?? "");

        private static MediaFile Open(string path) => new MediaFile(path, () => File.OpenRead(path));

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.Run(() => Open(PhoneCamera.Camera.TakePhoto(Folder(options.Directory), PhoneCamera.Camera.FullWidth, PhoneCamera.Camera.FullHeight)));
        }

        /// <summary>
        /// The picked picture is copied into the app's folder, so the moment keeps it after the
        /// gallery changes.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync()
        {
            return Task.Run(() =>
            {
                var picked = PhoneCamera.Gallery.PickPhoto();
                if (picked == null)
                    return null;
                var path = Path.Combine(Directory.CreateDirectory(Folder("temp")).FullName, Path.GetFileName(picked));
                File.Copy(picked, path, true);
                return Open(path);
            });
        }

        public Task<MediaFile> PickVideoAsync() => throw new NotSupportedException();

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options) => throw new NotSupportedException();
    }
}
