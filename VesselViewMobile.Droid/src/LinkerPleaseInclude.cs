/*
 * Each method builds or uses a library or plugin type so the linker sees a static reference and
 * keeps that type's constructor or encoder code. The incoming parameter is simply overwritten, so
 * the methods matter only for the references they contain.
 */
using System.Globalization;
using System.IO;
using Microsoft.Identity.Client;
using Plugin.Toasts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using XamSvg.XamForms.Droid;

namespace VesselViewMobile.Droid
{
    // Prevent the linker from destroying methods which are needed
    // by things accessed via reflection
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class LinkerPleaseInclude
    {
        public void Include(ToastNotificatorImplementation toastNotificatorImplementation)
        {
            toastNotificatorImplementation = new ToastNotificatorImplementation();
        }
        public void Include(ThaiBuddhistCalendar cal)
        {
            cal = new ThaiBuddhistCalendar();
        }
        public void Include(SvgImageSourceHandler svgImageSourceHandler)
        {
            svgImageSourceHandler = new SvgImageSourceHandler();
        }
        public void Include(BrowserTabActivity browserTabActivity)
        {
            browserTabActivity = new BrowserTabActivity();
        }
        public void Include(Image<Rgba32> image)
        {
            // Calling SaveAsJpeg with a JpegEncoder also keeps ImageSharp's JPEG encoding path for
            // Rgba32 images, which a bare constructor call would not reach.
            image.SaveAsJpeg(new MemoryStream(), new JpegEncoder());
        }

    }
}
