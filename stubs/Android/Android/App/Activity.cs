// Stand-in for Android.App.Activity (Mono.Android): a screen of the app with its lifecycle. Android
// drives the lifecycle; here the Perform* methods do, each running the callback on the main thread,
// and GoHome, BringToFront and Launch do what the system does to the app's live activities.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    /// <summary>The result code an activity returns to its caller.</summary>
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    public class Activity : Context
    {
        static int _resumedCount;
        static readonly List<Activity> _live = new List<Activity>();
        Intent _intent;

        /// <summary>Where the activity is in its lifecycle.</summary>
        public enum LifecycleState
        {
            Initialized,
            Created,
            Started,
            Resumed,
            Paused,
            Stopped,
            Destroyed,
        }

        public LifecycleState State { get; private set; }

        /// <summary>Whether any activity of the process is resumed (in the foreground).</summary>
        public static bool AnyResumed => _resumedCount > 0;

        /// <summary>The top activity of the app's task (the last created that is not destroyed), or null.</summary>
        public static Activity Top
        {
            get { lock (_live) return _live.LastOrDefault(); }
        }

        /// <summary>The intent that started the activity: a launcher MAIN intent unless one is set.</summary>
        public Intent Intent
        {
            get => _intent ??= new Intent(this, GetType()).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            set => _intent = value;
        }

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed => State == LifecycleState.Destroyed;

        public virtual void Finish()
        {
            IsFinishing = true;
            Console.WriteLine($"[finish] {GetType().FullName}");
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Record($"startActivityForResult {requestCode}", intent);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>With nothing to go back to, the activity finishes.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        // What Android does to the activity, for the launcher and tests. Each runs on the main thread
        // and returns when the callback has.

        public void PerformCreate(Bundle savedInstanceState)
        {
            lock (_live)
                _live.Add(this);
            Run(() => OnCreate(savedInstanceState), LifecycleState.Created);
        }

        public void PerformStart() => Run(OnStart, LifecycleState.Started);

        public void PerformResume()
        {
            Run(OnResume, LifecycleState.Resumed);
            _resumedCount++;
        }

        public void PerformPause()
        {
            if (State == LifecycleState.Resumed)
                _resumedCount--;
            Run(OnPause, LifecycleState.Paused);
        }

        public void PerformStop() => Run(OnStop, LifecycleState.Stopped);

        public void PerformDestroy()
        {
            Run(OnDestroy, LifecycleState.Destroyed);
            lock (_live)
                _live.Remove(this);
        }

        public void PerformBackPressed() => MainLooper.Invoke(OnBackPressed);

        /// <summary>Delivers an intent to the running activity (a tapped notification, say).</summary>
        public void PerformNewIntent(Intent intent) => MainLooper.Invoke(() => OnNewIntent(intent));

        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => MainLooper.Invoke(() => OnActivityResult(requestCode, resultCode, data));

        public void PerformRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) => MainLooper.Invoke(() => OnRequestPermissionsResult(requestCode, permissions, grantResults));

        /// <summary>The home screen comes in front: the top activity is paused, then stopped.</summary>
        public static void GoHome() => MainLooper.Invoke(() =>
        {
            var top = Top;
            if (top?.State == LifecycleState.Resumed)
                top.PerformPause();
            if (top?.State == LifecycleState.Paused)
                top.PerformStop();
        });

        /// <summary>The user comes back to the app: its top activity is restarted and resumed.</summary>
        public static void BringToFront() => MainLooper.Invoke(() =>
        {
            var top = Top;
            if (top?.State == LifecycleState.Stopped)
                top.PerformStart();
            if (top?.State == LifecycleState.Started || top?.State == LifecycleState.Paused)
                top.PerformResume();
        });

        /// <summary>
        /// What Android does on StartActivity for one of the app's activities. A SingleTop intent
        /// goes to that activity on top (OnNewIntent); with ClearTop the activities above it go and,
        /// unless SingleTop, it is finished and created again with the intent; otherwise a new one
        /// is created on top. The activity shown is then resumed.
        /// </summary>
        public static void Launch(Intent intent) => MainLooper.Invoke(() =>
        {
            List<Activity> live;
            lock (_live)
                live = _live.ToList();
            var found = live.LastOrDefault(a => a.GetType() == intent.ComponentType);
            var singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop);
            if (found != null && (intent.Flags.HasFlag(ActivityFlags.ClearTop) || (singleTop && found == live.Last())))
            {
                foreach (var above in live.Skip(live.IndexOf(found) + (singleTop ? 1 : 0)).Reverse())
                    above.Close();
                if (singleTop)
                {
                    found.PerformNewIntent(intent);
                    BringToFront();
                    return;
                }
            }
            var below = Top;
            if (below?.State == LifecycleState.Resumed)
                below.PerformPause();
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            if (below?.State == LifecycleState.Paused)
                below.PerformStop();
        });

        void Close()
        {
            IsFinishing = true;
            if (State == LifecycleState.Resumed)
                PerformPause();
            if (State == LifecycleState.Paused)
                PerformStop();
            PerformDestroy();
        }

        void Run(Action callback, LifecycleState state)
        {
            MainLooper.Invoke(callback);
            State = state;
        }
    }
}
