// Stand-in for Android.App.Service and IntentService (Mono.Android): components started by
// StartService. An IntentService handles each intent on its own worker thread.
using System;
using System.Diagnostics;
using System.Threading;
using Android.Content;

namespace Android.App
{
    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3,
    }

    [System.Flags]
    public enum StartCommandFlags
    {
        None = 0,
        Redelivery = 1,
        Retry = 2,
    }

    public abstract class Service : Context
    {
        static int _startId;

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy()
        {
        }

        public void StopSelf() => OnDestroy();

        /// <summary>What Android does on StartService: create the service and hand it the intent.</summary>
        internal void Start(Intent intent)
        {
            OnCreate();
            OnStartCommand(intent, StartCommandFlags.None, Interlocked.Increment(ref _startId));
        }
    }

    public abstract class IntentService : Service
    {
        static int _running;
        readonly string _name;

        protected IntentService(string name)
        {
            _name = name;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Interlocked.Increment(ref _running);
            var worker = new Thread(() =>
            {
                // An async void OnHandleIntent reports its start and end to this context.
                SynchronizationContext.SetSynchronizationContext(new WorkContext());
                try { OnHandleIntent(intent); }
                finally { Interlocked.Decrement(ref _running); }
                StopSelf();
            }) { IsBackground = true, Name = "IntentService[" + _name + "]" };
            worker.Start();
            return StartCommandResult.NotSticky;
        }

        protected abstract void OnHandleIntent(Intent intent);

        /// <summary>
        /// Waits until the work the started services run has ended (what an async OnHandleIntent
        /// awaits included), at most that long; false if some is still running.
        /// </summary>
        public static bool WaitForWork(TimeSpan limit)
        {
            var clock = Stopwatch.StartNew();
            while (Volatile.Read(ref _running) > 0 && clock.Elapsed < limit)
                Thread.Sleep(50);
            return Volatile.Read(ref _running) == 0;
        }

        sealed class WorkContext : SynchronizationContext
        {
            public override void OperationStarted() => Interlocked.Increment(ref _running);

            public override void OperationCompleted() => Interlocked.Decrement(ref _running);
        }
    }
}
