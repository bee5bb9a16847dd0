/*
 * Public Android class that implements IUserProfile and declares no members of its own.
 */
using Android.Runtime;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;
using VesselViewMobile.Shared.Login;

namespace VesselViewMobile.Droid.Facebook
{
   public class UserProfile_Android : IUserProfile
    {
       
    }
}
