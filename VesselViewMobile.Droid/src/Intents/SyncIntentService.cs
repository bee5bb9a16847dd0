/*
 * Background IntentService that runs one sync pass through the registered ISyncService and logs
 * before and after. The name passed to the base constructor labels the worker thread that
 * OnHandleIntent runs on.
 */
using Android.App;
using Android.Content;
using System;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.DeviceInfo;
using Xamarin.Forms;

namespace VesselViewMobile.Droid.Intents
{
    [Service]
    public class SyncIntentService : IntentService
    {
        public SyncIntentService() : base("SyncIntentService") { }

        protected override async void OnHandleIntent(Intent intent)
        {
            SystemLog.Instance.Info("Starting SyncIntentService.");

            await DependencyService.Get<ISyncService>().SyncOnAppStateChange(false);

            SystemLog.Instance.Info("Completed SyncIntentService.");
        }
    }
}
