using System.IO;
using System.Threading.Tasks;

namespace VesselViewMobile.Shared.Media
{
    /// <summary>
    /// Platform sharing of results, text and photos, and the picture helpers that go with it.
    /// </summary>
    public interface IShareable
    {
        void SharePerformanceImage(string speed, string time, string date, string notes, string speedUnitText);
        void ShareSpeedImage(string shareText, string speed, string rpm, string date, string notes, string speedUnitText);
        void ShareText(string text);
        void SharePhoto(string text, string imagePath);
        void PickMedia();

        byte[] ResizeImage(byte[] imageData, float width, float height);
        byte[] ResizeImage(Stream imageData, float width, float height);
        byte[] ResizeImage(byte[] imageData, double percent);
        byte[] ResizeImage(Stream imageData, double percent);
        byte[] ResizeImage(string path, double percent);

        void OpenInGallery(string imageURL);

        /// <summary>
        /// Moves a photo saved by an older build into the app's own picture folder.
        /// </summary>
        Task CopyImgToVvmDirectory(string path);
    }
}
