// Stand-in for MSAL's Android-only helpers (Microsoft.Identity.Client, net-android build): the
// browser activity and the hand-back of its result to a waiting interactive sign-in.
using System;
using Android.App;
using Android.Content;

namespace Microsoft.Identity.Client
{
    /// <summary>The activity that receives the sign-in browser's redirect.</summary>
    public class BrowserTabActivity : Activity
    {
    }

    public static class AuthenticationContinuationHelper
    {
        /// <summary>
        /// Hands an activity result to the interactive sign-in waiting for it. Sign-in here is
        /// the local sign-in service, which never opens a browser, so no sign-in waits for a
        /// result and the call has nothing to complete.
        /// </summary>
        public static void SetAuthenticationContinuationEventArgs(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}
