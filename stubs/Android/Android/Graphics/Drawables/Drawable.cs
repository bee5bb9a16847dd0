// Stand-in for Android.Graphics.Drawables (Mono.Android): drawables the app's code creates. Drawing
// is the renderer's business and is not rebuilt.
namespace Android.Graphics.Drawables
{
    public partial class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}
