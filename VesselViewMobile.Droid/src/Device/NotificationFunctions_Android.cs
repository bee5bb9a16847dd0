/*
 * Implements phone vibration and fault notifications for Android, plus a file log and the
 * notification permission request. BuzzPhone vibrates for half a second at most once per thirty
 * seconds and not in silent mode. SendNotification builds a high-priority fault notification whose
 * tap relaunches the app carrying the fault id, creating the fault and push channels on Android 8
 * and later; CancelNotification removes it by the same id. The Dependency attribute makes the
 * class available to shared code through the Forms dependency service.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Java.Text;
using Java.Util;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Droid.Device;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Shared.Device;
using Xamarin.Essentials;
using IOBufferedWriter = Java.IO.BufferedWriter;
using IOFile = Java.IO.File;
using IOFileWriter = Java.IO.FileWriter;
using IOIOException = Java.IO.IOException;
using Application = Android.App.Application;
using JavaSystem = Java.Lang.JavaSystem;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.Device.NotificationFunctions_Android))]

namespace VesselViewMobile.Droid.Device
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class NotificationFunctions_Android : IBuzz, INotify
    {
        /// <summary>
        /// Prefixed to the numeric id to form each notification's launch action, e.g. VVM_FAULT_3
        /// for id 3.
        /// </summary>
        public const string FaultActionPrefix = "VVM_FAULT_";
        public const string FAULT_CHANNEL = "com.fenvolix.VesselViewMobile.fault";
        public const string FAULT_GROUP = "com.fenvolix.VesselViewMobile.faultGroup";

        public const string PUSH_CHANNEL = "com.fenvolix.VesselViewMobile.push";

        // Keeping track of when last buzz was, so we don't want to buzz too often (every thirty seconds), after there is already one buzz happened.
        private DateTime _lastBuzz;

        public void BuzzPhone()
        {
            if (((AudioManager)Application.Context.GetSystemService(Application.AudioService)).RingerMode == RingerMode.Silent)
            {
                // Silent mode.  Don't buzz.
                return;
            }
            var now = DateTime.Now;
            // _lastBuzz starts at DateTime.MinValue, so the first call buzzes; later calls buzz
            // only once more than thirty seconds have passed.
            if (_lastBuzz.AddSeconds(30).CompareTo(now) < 0)
            {
                // Buzz the phone.
                var v = (Vibrator)Application.Context.GetSystemService(Application.VibratorService);
                // The time is recorded even when the device has no vibrator, which still restarts
                // the thirty-second wait.
                if (v.HasVibrator)
                {
                    v.Vibrate(500);
                }

                // Update the last buzz time
                _lastBuzz = now;
            }
        }

        public void SendNotification(String title, String message, NotificationId id)
        {
            // Auto-cancel removes the notification when the user taps it.
            Notification.Builder builder = new Notification.Builder(Application.Context, FAULT_CHANNEL)
                                                                            .SetContentTitle(title)
                                                                            .SetContentText(message)
                                                                            .SetSmallIcon(Resource.Drawable.ic_red_notification)
                                                                            .SetWhen(JavaSystem.CurrentTimeMillis())
                                                                            .SetAutoCancel(true);

            NotificationManager notificationManager = Application.Context.GetSystemService(Application.NotificationService) as NotificationManager;

            if ((int)Build.VERSION.SdkInt >= 17)
            {
                builder.SetShowWhen(true);
            }

            // On API 20 and later each fault notification is marked as the summary of FAULT_GROUP.
            if ((int)Build.VERSION.SdkInt >= 20)
            {
                builder.SetGroup(FAULT_GROUP);
                builder.SetGroupSummary(true);
            }

            if ((int)Build.VERSION.SdkInt >= 21)
            {
                builder.SetCategory(Notification.CategoryError);
                builder.SetColor(Color.Argb(255, 237, 35, 38));
            }

            // Notification channels are new in API 26 (and not a part of the
            // support library). There is no need to create a notification
            // channel on older versions of Android.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                string channelName = AppResources.NewFault;

                // Both channels are created on every send; creating a channel id that already
                // exists leaves its behaviour settings as they were, so these values apply from
                // the first creation.
                var channel = new NotificationChannel(FAULT_CHANNEL, channelName, NotificationImportance.High);
                channel.EnableVibration(true);
                channel.EnableLights(true);
                channel.LightColor = Color.Red;
                channel.LockscreenVisibility = NotificationVisibility.Public;
                // The pattern is a delay of 0 ms followed by 500 ms of vibration.
                channel.SetVibrationPattern(new long[] { 0, 500 });

                builder.SetChannelId(FAULT_CHANNEL);

                notificationManager?.CreateNotificationChannel(channel);

                var channel2 = new NotificationChannel(PUSH_CHANNEL, "FCM Notifications", NotificationImportance.Default)
                {
                    Description = "Firebase Cloud Messages appear in this channel"

                };

                notificationManager?.CreateNotificationChannel(channel2);
            }
            else
            {
                // Before Android 8 the builder carries the alert settings itself: a vibration
                // pattern of 0 ms delay and 0 ms on, high priority, and red lights 1000 ms on and
                // 2000 ms off.
                builder.SetVibrate(new long[] { 0, 0 });
                builder.SetPriority((int)NotificationPriority.High);
                builder.SetLights(Color.Red, 1000, 2000);
            }

            var launchIntent = Application.Context.PackageManager.GetLaunchIntentForPackage(Application.Context.PackageName);
            // A distinct action per id keeps each fault's PendingIntent separate, since all use
            // request code 0; UpdateCurrent then refreshes the extra for a repeated id.
            launchIntent.SetAction(FaultActionPrefix + ((int)id).ToString());
            launchIntent.AddFlags(ActivityFlags.SingleTop);
            // The fault id also travels in the engine extra.
            launchIntent.PutExtra("engine", (int)id);
            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, 0, launchIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            builder.SetContentIntent(pendingIntent);

            var notification = builder.Build();

            // Notifying with the same id replaces an earlier notification for that fault, and
            // CancelNotification uses this id to remove it.
            notificationManager?.Notify((int)id, notification);
        }


        public void CancelNotification(NotificationId id)
        {
            var notificationManager = Application.Context.GetSystemService(Application.NotificationService) as NotificationManager;
            notificationManager?.Cancel((int)id);
        }

        public void LogToFile(string logMessageTag, string logMessage)
        {
            try
            {
                // Appends one tag-and-message line per call to TestPerformanceLog.txt in the
                // external storage directory, creating the file first if it is absent.
                IOFile sdkm = new IOFile(Android.OS.Environment.ExternalStorageDirectory, "TestPerformanceLog.txt");

                if (!sdkm.Exists())
                {
                    sdkm.CreateNewFile();
                }
                IOFileWriter file = new IOFileWriter(sdkm, true);  //true will be same as Context.MODE_APPEND
                IOBufferedWriter writer = new IOBufferedWriter(file);
                writer.Write(logMessageTag + " " + logMessage + System.Environment.NewLine);
                writer.Close();

                // Scanning the file makes its new contents visible to media browsers and USB file
                // transfer.
                Android.Media.MediaScannerConnection.ScanFile(Application.Context, new String[] { sdkm.ToString() }, null, null);
            }
            catch (IOIOException)
            {
                Android.Util.Log.Error("com.example.Logger", "Unable to log exception to file.");
            }
        }

        public async Task AskForNotificationPermissions()
        {
            // The prompt is requested only on Android 13 and later, where posting notifications is
            // a runtime permission.
            if (DeviceInfo.Version >= new Version(13, 0))
            {
                var postNotificationStatus = await Permissions.RequestAsync<PostNotificationPermission>();
            }
        }

        private static string GetDateTimeStamp()
        {
            // Formats the current time with US locale medium date and time styles.
            Date currentTime = Calendar.GetInstance(Locale.Us).Time;
            var dateTimeStamp = DateFormat.GetDateTimeInstance(DateFormat.Medium, DateFormat.Medium, Locale.Us)
                                                .Format(currentTime);
            return dateTimeStamp;
        }


    }
}
