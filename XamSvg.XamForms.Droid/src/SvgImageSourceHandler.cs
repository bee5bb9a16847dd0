/*
 * Loads Android bitmaps for Forms image sources, rendering SVGs itself and passing any other file
 * to the stock FileImageSourceHandler. A FileImageSource whose path starts with "xamsvg:" is
 * converted to an SvgImageSource, and an SvgImageSource is used directly. An empty path on any
 * other source type yields null.
 */
using System;
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XamSvg.Shared;
using XamSvg.Shared.Cross;

namespace XamSvg.XamForms.Droid;

public sealed class SvgImageSourceHandler : IImageSourceHandler, IRegisterable
{
    public async System.Threading.Tasks.Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, System.Threading.CancellationToken cancelationToken = default)
    {
        SvgImageSource svgImageSource;
        var source = imagesource as FileImageSource;
        if (string.IsNullOrWhiteSpace(source?.File))
        {
            svgImageSource = imagesource as SvgImageSource;
            if (svgImageSource == null)
            {
                return null;
            }
        }
        else if (source.File.StartsWith("xamsvg:"))
        {
            svgImageSource = new SvgImageSource((FileImageSource)source.File);
        }
        else
        {
            return await new FileImageSourceHandler().LoadImageAsync(imagesource, context, cancelationToken);
        }

        // An empty or whitespace ColorMapping means no color mapper is passed to the renderer.
        var colorMapper = string.IsNullOrWhiteSpace(svgImageSource.ColorMapping) ? null : SvgColorMapperFactory.FromString(svgImageSource.ColorMapping);

        // Width and Height are truncated to whole pixels before the bitmap is drawn.
        return SvgFactory.GetBitmap(context, svgImageSource.Svg, (int)svgImageSource.Width, (int)svgImageSource.Height, cancelationToken, colorMapper, svgImageSource.FillMode);
    }
}
