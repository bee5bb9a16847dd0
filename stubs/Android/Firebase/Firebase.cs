// Stand-in for Firebase Cloud Messaging (Xamarin.Firebase.Iid / .Messaging): the install's push
// token and the messaging service that is told of new tokens and handed messages.
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using Xamarin.Forms.Platform.Android;

namespace Firebase.Iid
{
    /// <summary>
    /// The install's token: made once at random and kept in the app's folder. When it is made, the
    /// app's messaging service (the FirebaseMessagingService with the MESSAGING_EVENT filter) gets
    /// OnNewToken on a worker thread, as Firebase does.
    /// </summary>
    public class FirebaseInstanceId : Java.Lang.Object
    {
        static readonly object _gate = new object();

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        static string TokenFile => Path.Combine(AppStorage.Folder, "firebase-token");

        public string Token
        {
            get
            {
                string token;
                lock (_gate)
                {
                    if (File.Exists(TokenFile))
                        return File.ReadAllText(TokenFile).Trim();
                    token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)).Replace('+', '-').Replace('/', '_') + ":APA91b" + Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)).Replace('+', '-').Replace('/', '_').TrimEnd('=');
                    File.WriteAllText(TokenFile, token);
                }
                var service = Firebase.Messaging.FirebaseMessagingService.CreateAppService();
                if (service != null)
                    new Thread(() => service.OnNewToken(token)) { IsBackground = true, Name = "Firebase-Messaging" }.Start();
                return token;
            }
        }
    }
}

namespace Firebase.Messaging
{
    public abstract class FirebaseMessagingService : Android.App.Service
    {
        const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        static int _notificationId;

        /// <summary>
        /// As Firebase does with a push message: while the app is in the background, a message with
        /// a notification part is shown in the tray, its tap opening the app's launcher activity
        /// (ClearTop) with the data and Firebase's own keys as extras; otherwise the app's messaging
        /// service gets it on a worker thread.
        /// </summary>
        public static void Deliver(RemoteMessage message)
        {
            var service = CreateAppService() ?? throw new InvalidOperationException("The app has no messaging service.");
            var shown = message.GetNotification();
            if (shown == null || Android.App.Activity.AnyResumed)
            {
                new Thread(() => service.OnMessageReceived(message)) { IsBackground = true, Name = "Firebase-Messaging" }.Start();
                return;
            }
            var context = Android.App.Application.Context;
            var open = context.PackageManager.GetLaunchIntentForPackage(context.PackageName).AddFlags(Android.Content.ActivityFlags.ClearTop);
            foreach (var item in message.Data)
                open.PutExtra(item.Key, item.Value);
            open.PutExtra("from", message.From);
            open.PutExtra("google.sent_time", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            var notification = new Android.App.Notification.Builder(context, "fcm_fallback_notification_channel")
                .SetContentTitle(shown.Title).SetContentText(shown.Body).SetAutoCancel(true)
                .SetContentIntent(Android.App.PendingIntent.GetActivity(context, 0, open, Android.App.PendingIntentFlags.OneShot)).Build();
            ((Android.App.NotificationManager)context.GetSystemService(Android.Content.Context.NotificationService)).Notify(Interlocked.Increment(ref _notificationId) + 1000, notification);
        }

        /// <summary>A new instance of the app's service declared for MESSAGING_EVENT, or null.</summary>
        internal static FirebaseMessagingService CreateAppService()
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetCustomAttributes(typeof(Android.App.IntentFilterAttribute), false).Cast<Android.App.IntentFilterAttribute>().Any(f => f.Actions.Contains(MessagingEvent)));
            return type == null ? null : (FirebaseMessagingService)Activator.CreateInstance(type);
        }
    }

    /// <summary>A push message: who sent it, its data and its notification part (null for data-only messages).</summary>
    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification _notification;

        public RemoteMessage(string from, IDictionary<string, string> data, string title = null, string body = null)
        {
            From = from;
            Data = data ?? new Dictionary<string, string>();
            if (title != null || body != null)
                _notification = new Notification(title, body);
        }

        public string From { get; }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => _notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }
    }
}
