// Stand-in for AndroidX.Core (Xamarin.AndroidX.Core: FileProvider, NotificationCompat).
using System;
using System.IO;

namespace AndroidX.Core.Content
{
    /// <summary>
    /// Shares the app's files with other apps as content:// URIs under the provider's authority
    /// (a root path: the file's absolute path follows "root").
    /// </summary>
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            if (string.IsNullOrEmpty(authority))
                throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            var path = file.AbsolutePath.Replace(Path.DirectorySeparatorChar, '/');
            var escaped = string.Join("/", Array.ConvertAll(path.TrimStart('/').Split('/'), Uri.EscapeDataString));
            return Android.Net.Uri.Parse("content://" + authority + "/root/" + escaped);
        }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        /// <summary>Builds a notification on Android versions without channels.</summary>
        public class Builder : Java.Lang.Object
        {
            readonly Android.App.Notification.Builder _builder;

            public Builder(Android.Content.Context context, string channelId)
            {
                _builder = new Android.App.Notification.Builder(context, channelId);
            }

            public Android.App.Notification Build() => _builder.Build();
        }
    }
}
