using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace VesselViewMobile.Droid.Controls
{
    /// <summary>
    /// Renderer of RoundedBoxView (border thickness and colour). Drawing the rounded box is the
    /// renderer's work and is not rebuilt on this machine.
    /// </summary>
    public class RoundedBoxViewRenderer : BoxRenderer
    {
        public RoundedBoxViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Called at start-up so the renderer is linked into the app; there is nothing to set up.
        /// </summary>
        public static void Init()
        {
        }
    }
}
