// Stand-in for Android's notifications (Mono.Android: NotificationManager, NotificationChannel,
// Notification.Builder, PendingIntent): channels and posted notifications are recorded and printed;
// a tapped notification starts its intent.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.App
{
    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public enum NotificationPriority
    {
        Min = -2,
        Low = -1,
        Default = 0,
        High = 1,
        Max = 2,
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; set; }
        public NotificationImportance Importance { get; set; }
        public string Description { get; set; }
        public int LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public bool ShouldVibrate { get; private set; }
        public bool ShouldShowLights { get; private set; }
        public long[] VibrationPattern { get; private set; }

        public void EnableVibration(bool vibration) => ShouldVibrate = vibration;

        public void EnableLights(bool lights) => ShouldShowLights = lights;

        public void SetVibrationPattern(long[] pattern)
        {
            VibrationPattern = pattern;
            ShouldVibrate = pattern != null && pattern.Length > 0;
        }
    }

    public class Notification : Java.Lang.Object
    {
        public const string CategoryError = "err";

        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int SmallIcon { get; internal set; }
        public long When { get; internal set; }
        public bool ShowWhen { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public string Group { get; internal set; }
        public bool GroupSummary { get; internal set; }
        public string Category { get; internal set; }
        public int Color { get; internal set; }
        public int Priority { get; internal set; }
        public long[] Vibrate { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }

        public override string ToString() => $"Notification(channel={ChannelId} title=\"{Title}\" text=\"{Text}\" category={Category} contentIntent={ContentIntent?.Intent})";

        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
                _notification.ShowWhen = true;
            }

            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetWhen(long when) { _notification.When = when; return this; }
            public Builder SetShowWhen(bool show) { _notification.ShowWhen = show; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            public Builder SetGroup(string groupKey) { _notification.Group = groupKey; return this; }
            public Builder SetGroupSummary(bool isGroupSummary) { _notification.GroupSummary = isGroupSummary; return this; }
            public Builder SetCategory(string category) { _notification.Category = category; return this; }
            public Builder SetColor(int argb) { _notification.Color = argb; return this; }
            public Builder SetChannelId(string channelId) { _notification.ChannelId = channelId; return this; }
            public Builder SetVibrate(long[] pattern) { _notification.Vibrate = pattern; return this; }
            public Builder SetPriority(int priority) { _notification.Priority = priority; return this; }
            /// <summary>
            /// Here the ARGB goes into Color, the same property SetColor fills, and onMs and offMs
            /// are dropped, while Android keeps the light color and its on and off times apart from
            /// the accent color.
            /// </summary>
            public Builder SetLights(int argb, int onMs, int offMs) { _notification.Color = argb; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }

            public Notification Build() => _notification;
        }
    }

    /// <summary>An intent handed to the system to start later (when a notification is tapped).</summary>
    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(int requestCode, Intent intent, PendingIntentFlags flags)
        {
            RequestCode = requestCode;
            Intent = intent;
            Flags = flags;
        }

        public int RequestCode { get; }
        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }

        /// <summary>
        /// Every call makes a new PendingIntent and the flags are only stored, while Android
        /// returns null under NoCreate when no matching one exists, and under UpdateCurrent hands
        /// back the existing one with its extras replaced.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(requestCode, intent, flags);
    }

    /// <summary>The notification service: the channels made and the notifications showing.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        readonly Dictionary<int, Notification> _active = new Dictionary<int, Notification>();

        /// <summary>A channel that exists keeps its importance and effects; only name and description change.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
            {
                if (_channels.TryGetValue(channel.Id, out var existing))
                {
                    existing.Name = channel.Name;
                    existing.Description = channel.Description;
                }
                else
                    _channels[channel.Id] = channel;
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_channels)
                return _channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        /// <summary>Shows the notification under that id, replacing one with the same id.</summary>
        public void Notify(int id, Notification notification)
        {
            // The notification is stored and printed even when its ChannelId names no created
            // channel, whereas Android does not show a notification whose channel is missing for
            // an app that targets a level with channels.
            lock (_active)
                _active[id] = notification;
            Console.WriteLine($"[notify {id}] {notification}");
        }

        public void Cancel(int id)
        {
            bool removed;
            lock (_active)
                removed = _active.Remove(id);
            if (removed)
                Console.WriteLine($"[cancel notification {id}]");
        }

        /// <summary>
        /// The user taps the notification: its content intent is started, and an auto-cancel
        /// notification goes away. False when no notification of that id shows.
        /// </summary>
        public bool Open(int id)
        {
            Notification notification;
            lock (_active)
                if (!_active.TryGetValue(id, out notification))
                    return false;
            if (notification.AutoCancel)
                Cancel(id);
            if (notification.ContentIntent != null)
                Application.Context.StartActivity(notification.ContentIntent.Intent);
            return true;
        }

        public void CancelAll()
        {
            lock (_active)
                _active.Clear();
        }

        /// <summary>The notifications showing, by id.</summary>
        public IReadOnlyDictionary<int, Notification> ActiveNotifications
        {
            get { lock (_active) return new Dictionary<int, Notification>(_active); }
        }
    }
}
