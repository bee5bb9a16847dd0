/*
 * Receives Firebase messaging callbacks for the app. New or refreshed registration tokens go to
 * the cloud service's RegisterForPush with the Android platform tag. Each incoming notification's
 * title, body and data are packed into a PushNotificationReceived and passed to
 * App.OnPushNotificationReceived.
 */
using Android.App;
using Firebase.Messaging;
using Android.Util;
using System;
using VesselViewMobile.Core.Cloud;
using Xamarin.Forms;
using VesselViewMobile.Core.Push;
using Microsoft.AppCenter.Crashes;

namespace VesselViewMobile.Droid.Intents
{
    /// <summary>
    /// Exported, with the MESSAGING_EVENT intent filter, so the Firebase library can deliver tokens
    /// and messages to this service.
    /// </summary>
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class VVMFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "VVMFirebaseMsgService";

        public override void OnNewToken(string token)
        {
            Log.Debug(TAG, "Refreshed token received.");
            SendRegistrationToServer(token);
        }

        public override void OnMessageReceived(Firebase.Messaging.RemoteMessage message)
        {
            try
            {
                Log.Debug(TAG, "From: " + message.From);
                Log.Debug(TAG, "Notification Message Body: " + message.GetNotification().Body);

                App.OnPushNotificationReceived(new PushNotificationReceived()
                {
                    Title = message.GetNotification().Title,
                    Message = message.GetNotification().Body,
                    CustomData = message.Data
                }, true);
            }
            catch (Exception ex)
            {
                // Any exception while reading the message or handing it on is reported to App
                // Center Crashes and swallowed, so one bad message does not crash the service.
                Crashes.TrackError(ex);
            }
        }

        void SendRegistrationToServer(string token)
        {
            DependencyService.Get<ICloudService>().RegisterForPush(token, PushPlatform.Android);
        }
    }
}
