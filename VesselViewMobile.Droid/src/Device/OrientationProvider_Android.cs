using VesselViewMobile.Core.AppCenter;
using VesselViewMobile.UI.Navigation;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.Device.OrientationProvider_Android))]

namespace VesselViewMobile.Droid.Device
{
    /// <summary>
    /// The orientation the main page last laid itself out in ("PortraitState" or
    /// "LandscapeState"); null until it has.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class OrientationProvider_Android : IOrientationProvider
    {
        public string OrientationState => MainNavigationPage.OrientationState;
    }
}
