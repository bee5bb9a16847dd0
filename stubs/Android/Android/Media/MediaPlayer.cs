// Stand-in for Android.Media.MediaPlayer (Mono.Android): plays a raw sound resource. There is no
// speaker: playing prints the sound and completes after a second, on the main thread.
using System;
using System.Threading;
using Xamarin.Forms.Platform.Android;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        /// <summary>How long a sound lasts here.</summary>
        static readonly TimeSpan Duration = TimeSpan.FromSeconds(1);

        readonly int _resid;
        Timer _timer;

        MediaPlayer(int resid)
        {
            _resid = resid;
        }

        public event EventHandler Completion;

        public bool IsPlaying { get; private set; }

        /// <summary>Null when there is no such resource (id 0), as on Android.</summary>
        public static MediaPlayer Create(Android.Content.Context context, int resid) => resid == 0 ? null : new MediaPlayer(resid);

        public void Start()
        {
            if (IsDisposed)
                throw new InvalidOperationException("The player was released.");
            IsPlaying = true;
            Console.WriteLine($"[sound 0x{_resid:x8}]");
            _timer?.Dispose();
            _timer = new Timer(_ => MainLooper.Post(Complete), null, Duration, Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            IsPlaying = false;
            _timer?.Dispose();
            _timer = null;
        }

        void Complete()
        {
            if (!IsPlaying || IsDisposed)
                return;
            IsPlaying = false;
            Completion?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            Stop();
            base.Dispose(disposing);
        }
    }
}
