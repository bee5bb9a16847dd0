// Stand-in for Android.App.Service and IntentService (Mono.Android): components started by
// StartService. An IntentService handles each intent on its own worker thread.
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
        readonly string _name;

        protected IntentService(string name)
        {
            _name = name;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var worker = new Thread(() =>
            {
                OnHandleIntent(intent);
                StopSelf();
            }) { IsBackground = true, Name = "IntentService[" + _name + "]" };
            worker.Start();
            return StartCommandResult.NotSticky;
        }

        protected abstract void OnHandleIntent(Intent intent);
    }
}
