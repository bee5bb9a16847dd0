/*
 * Registers Feedback_Android with the Xamarin.Forms dependency service as the IFeedback
 * implementation. Preserve keeps all of its members from being removed by the linker.
 */
using Android.Runtime;
using VesselViewMobile.Shared.Device;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.Device.Feedback_Android))]

namespace VesselViewMobile.Droid.Device
{
    [Preserve(AllMembers = true)]
    public class Feedback_Android : IFeedback
    {
        const string HOCKEY_APP_ID = "YOUR_HOCKEYAPP_APP_ID";

        public void ShowFeedbackView()
        {
            
        }
    }
}
