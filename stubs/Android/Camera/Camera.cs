// Stand-in for the phone's camera and photo gallery (devices, not code): the camera writes a blank
// JPEG of the size asked for, and the gallery holds the pictures of the folder VVM_GALLERY names.
using System;
using System.IO;
using System.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace PhoneCamera
{
    public static class Camera
    {
        /// <summary>The size of a full-size photo.</summary>
        public const int FullWidth = 4000, FullHeight = 3000;

        /// <summary>Takes a photo into the folder as IMG_yyyyMMdd_HHmmss.jpg and gives back its path.</summary>
        public static string TakePhoto(string folder, int width, int height)
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg");
            using (var image = new Image<Rgb24>(width, height, new Rgb24(255, 255, 255)))
                image.SaveAsJpeg(path);
            return path;
        }
    }

    public static class Gallery
    {
        /// <summary>The picture the user picks: the newest .jpg, .jpeg or .png in VVM_GALLERY's
        /// folder, or null (the user backs out) when there is none.</summary>
        public static string PickPhoto()
        {
            var folder = Environment.GetEnvironmentVariable("VVM_GALLERY");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return null;
            return new DirectoryInfo(folder).EnumerateFiles()
                .Where(f => new[] { ".jpg", ".jpeg", ".png" }.Contains(f.Extension.ToLowerInvariant()))
                .OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()?.FullName;
        }
    }
}
