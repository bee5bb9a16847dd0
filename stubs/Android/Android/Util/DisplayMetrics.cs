// Stand-in for Android.Util.DisplayMetrics (Mono.Android): the screen of a 1080x1920, 480 dpi
// phone, the same one Forms.Init reports to Xamarin.Forms.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 3f;
        public float ScaledDensity { get; set; } = 3f;
        public int DensityDpi { get; set; } = 480;
        public float Xdpi { get; set; } = 480f;
        public float Ydpi { get; set; } = 480f;
    }
}
