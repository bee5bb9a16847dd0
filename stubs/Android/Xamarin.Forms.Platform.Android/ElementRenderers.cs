// Stand-in for the Xamarin.Forms.Platform.Android pieces a renderer that is itself the native view
// (a "fast" renderer, as in XamSvg.XamForms.Droid) and an image source handler use: IVisualElementRenderer, the tracker that
// places the view at its element's bounds, PlatformEffect, IImageSourceHandler and view ids.
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Views;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        VisualElementTracker Tracker { get; }

        AView View { get; }

        event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        event EventHandler<AView.LayoutChangeEventArgs> LayoutChange;

        SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);

        void SetElement(VisualElement element);

        void SetLabelFor(int? id);

        void UpdateLayout();
    }

    /// <summary>Keeps a renderer's view at its element's bounds (device-independent units to pixels).</summary>
    public class VisualElementTracker : IDisposable
    {
        IVisualElementRenderer renderer;

        public VisualElementTracker(IVisualElementRenderer renderer)
        {
            this.renderer = renderer ?? throw new ArgumentNullException(nameof(renderer));
        }

        public void UpdateLayout()
        {
            var element = renderer?.Element;
            var view = renderer?.View;
            if (element == null || view == null)
                return;
            float density = view.Context?.Resources.DisplayMetrics.Density ?? 1f;
            var bounds = element.Bounds;
            int left = (int)Math.Round(bounds.X * density), top = (int)Math.Round(bounds.Y * density);
            view.Layout(left, top, left + (int)Math.Round(bounds.Width * density), top + (int)Math.Round(bounds.Height * density));
        }

        public void Dispose() => renderer = null;
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView>
    {
    }

    public interface IImageSourceHandler : IRegisterable
    {
        Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken));
    }

    /// <summary>Loads a FileImageSource's image file; a file that is not there gives null.</summary>
    public sealed class FileImageSourceHandler : IImageSourceHandler
    {
        public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            var file = (imagesource as FileImageSource)?.File;
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return null;
            var data = await Task.Run(() => File.ReadAllBytes(file), cancelationToken);
            return BitmapFactory.DecodeByteArray(data, 0, data.Length, null);
        }
    }

    public static class ViewExtensions
    {
        static int lastId;

        /// <summary>Gives the view a new id when it has none.</summary>
        public static void EnsureId(this AView view)
        {
            if (view.Id == AView.NoId)
                view.Id = Interlocked.Increment(ref lastId);
        }
    }
}
