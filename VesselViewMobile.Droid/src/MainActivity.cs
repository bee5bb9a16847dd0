/*
 * Hosts the Xamarin.Forms app as the launcher activity and connects Android lifecycle events to
 * it. OnCreate sets up the notification channel and the Firebase messaging service and initialises
 * the UI libraries before loading App. It then forwards any push data from the launching intent
 * and checks the push token with the cloud service. Later intents and activity and permission
 * results go to App, the sign-in library and the permission plugins. OnResume subscribes the BLE
 * and engine services to messages, OnDestroy unsubscribes them, and OnPause starts a sync service;
 * the Resources getter resets the configuration to defaults.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using Firebase.Iid;
using Microsoft.AppCenter.Crashes;
using Microsoft.Identity.Client;
using Plugin.Permissions;
using Plugin.Toasts;
using Rg.Plugins.Popup;
using TK.CustomMap.Droid;
using VesselViewMobile.Core.Bluetooth;
using VesselViewMobile.Core.Cloud;
using VesselViewMobile.Core.Engine;
using VesselViewMobile.Core.Push;
using VesselViewMobile.Core.Settings;
using VesselViewMobile.Droid.Controls;
using VesselViewMobile.Droid.Intents;
using VesselViewMobile.Droid.Renderers;
using VesselViewMobile.Shared.BLE;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XamSvg.XamForms.Droid;

namespace VesselViewMobile.Droid
{
    [Activity(Label = "VesselView", Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher_round", MainLauncher = true, ScreenOrientation = ScreenOrientation.Unspecified, ConfigurationChanges = ConfigChanges.SmallestScreenSize | ConfigChanges.ScreenSize | ConfigChanges.ScreenLayout | ConfigChanges.Orientation, Theme = "@style/MyTheme", ResizeableActivity = true)]
    public class MainActivity : FormsApplicationActivity
    {
        private IBLEDeviceService _BLE;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Forms.SetFlags("CollectionView_Experimental");

            // Push setup runs before Forms is initialised; it clears any notifications already
            // shown and starts the messaging service.
            InitializePushNotifications();

            SvgImageRenderer.InitializeForms();

            Xamarin.Essentials.Platform.Init(this, bundle);
            Popup.Init(this);
            TKGoogleMaps.Init(this, bundle);            
         
            Forms.SetFlags("FastRenderers_Experimental");
            // Forms.Init has to run before LoadApplication creates App.
            Forms.Init(this, bundle);

            // The toast plugin is registered by hand and given this activity and a custom layout
            // renderer before App is loaded.
            DependencyService.Register<ToastNotificatorImplementation>();
            ToastNotificatorImplementation.Init(this, new ToastLayoutCustomRenderer());
            RoundedBoxViewRenderer.Init();

            // Keeps the display from sleeping while this activity's window is visible.
            this.Window.SetFlags(Android.Views.WindowManagerFlags.KeepScreenOn, Android.Views.WindowManagerFlags.KeepScreenOn);

            LoadApplication(new App());
            Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Black));

            // Gives the cloud service this activity as its Android Context.
            DependencyService.Get<ICloudService>().SetParent(this as Context);

            // PdfSharpCore needs a font resolver to locate fonts on Android; it is set globally
            // here.
            PdfSharpCore.Fonts.GlobalFontSettings.FontResolver = new AndroidFontResolver();

            // Extras are present when the launch intent carries data, as from a tapped
            // notification; only bundles with a "pushNotificationId" key are treated as a push.
            if (Intent.Extras != null)
            {
                ProcessAppOpenedFromPush(Intent.Extras);
            }

            // The task is not awaited, so OnCreate returns while the token lookup and check run on
            // a thread-pool thread.
            CheckPushToken();
        }

        /// <summary>
        /// Rebuilds a push payload from the launch extras: every string-valued key whose name does
        /// not contain "sent_time" goes into CustomData, and Title and Message are fixed
        /// placeholder text. The payload reaches App.OnPushNotificationReceived with false as the
        /// second argument. Any exception is reported to App Center Crashes instead of failing
        /// startup.
        /// </summary>
        private void ProcessAppOpenedFromPush(Bundle extras)
        {
            try
            {
                if (extras.KeySet().Contains("pushNotificationId"))
                {
                    var customData = new Dictionary<string, string>();
                    var pushReceived = new PushNotificationReceived();                   

                    foreach (var key in extras.KeySet())
                    {
                        if (!key.Contains("sent_time"))
                        {
                            // Bundle.GetString returns null for values that are not strings, so
                            // those keys are skipped by the null check.
                            var value = Intent.Extras.GetString(key);
                            if (value != null)
                            {
                                customData.Add(key, value.ToString());
                            }
                        }
                    }

                    pushReceived.Title = "push notification tapped";
                    pushReceived.Message = "push notification tapped";
                    pushReceived.CustomData = customData;
                    App.OnPushNotificationReceived(pushReceived, false);                   
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void InitializePushNotifications()
        {
            var notificationManager = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);

            notificationManager.CancelAll();

            // Notification channels exist only from API level 26 (Android 8.0); older versions
            // post notifications without one.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                var channelId = "com.fenvolix.VesselViewMobile.push";
                var channelName = "VesselViewMobile Notifications";
                var channelDescription = "Firebase Cloud Messages appear in this channel";                

                // Creating a channel whose ID already exists only updates its name and
                // description, so this can run on every launch.
                var channel = new NotificationChannel(channelId, channelName, NotificationImportance.Default)
                {
                    Description = channelDescription
                };

                if (notificationManager != null)
                {
                    notificationManager.CreateNotificationChannel(channel);
                }
            }
            else
            {
                var builder = new NotificationCompat.Builder(Android.App.Application.Context, "default");                
            }

            // Starts the Firebase messaging service explicitly as a started service.
            var pushMessaging = new Intent(this, typeof(VVMFirebaseMessagingService));
            this.StartService(pushMessaging);
        }

        /// <summary>
        /// Reads the Firebase instance ID token on a background thread and passes it to the cloud
        /// service tagged as Android. The token can be null before Firebase has issued one.
        /// </summary>
        private async Task CheckPushToken()
        {
            await Task.Run(async () =>
            {
                var token = FirebaseInstanceId.Instance.Token;
                await DependencyService.Get<ICloudService>().CheckPushToken(token, PushPlatform.Android);
            });
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Hands the result of the browser-based sign-in back to MSAL so a pending interactive
            // token request can complete.
            AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Permission results are passed to Xamarin.Essentials, the base activity and the
            // Permissions plugin, since each tracks its own pending requests.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Receives intents sent to the already-running activity. An action starting with
        /// "VVM_FAULT" opens the fault page for the engine number in the "engine" extra, defaulting
        /// to 0; any other intent does nothing here.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            if (intent.Action.StartsWith("VVM_FAULT"))
            {
                int engine = intent.GetIntExtra("engine", 0);
                (Xamarin.Forms.Application.Current as App).GoToFaultPage(engine);
            }
        }

        /// <summary>
        /// On every return to the foreground, subscribes the BLE and engine services to messages.
        /// The IsSubscribed checks stop repeated resumes from subscribing twice.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
			//start pickup from BLE service after moving to foreground
            var bleService = DependencyService.Get<IBLEService>() as BLEService;
            var engineService = DependencyService.Get<IEngineService>() as EngineService;

            if (!bleService.IsSubscribed)
            {
                bleService.SubscribeToMessages();
            }

            if (!engineService.IsSubscribed)
            {
                engineService.SubscribeToMessages();
            }
		}

        /// <summary>
        /// Starts SyncIntentService each time the activity leaves the foreground, before calling
        /// base.OnPause.
        /// </summary>
        protected override void OnPause()
        {
            var syncServiceIntent = new Intent(this, typeof(SyncIntentService));            
            this.StartService(syncServiceIntent);

            base.OnPause();
        }

		/// <summary>
		/// Mirrors OnResume: unsubscribes each service only if it is subscribed, detaches the
		/// engine service from the BLE message broker, and then unsubscribes App itself before
		/// base.OnDestroy.
		/// </summary>
		protected override void OnDestroy()
		{            
            var bleService = DependencyService.Get<IBLEService>() as BLEService;            
            var engineService = DependencyService.Get<IEngineService>() as EngineService;

            if (bleService.IsSubscribed)
            {
                bleService.UnsubscribeFromMessages();
            }

            if (engineService.IsSubscribed)
            {
                engineService.UnsubscribeFromMessages(DependencyService.Get<IBLEMessageBroker>());
            }

            (Xamarin.Forms.Application.Current as App).UnsubscribeFromMessages();

            base.OnDestroy();
		}

        /// <summary>
        /// The popup library gets the back press first, and the callback runs base.OnBackPressed
        /// only when no popup handles it.
        /// </summary>
        public override void OnBackPressed()
        {
            Popup.SendBackPressed(() =>
            {
                base.OnBackPressed();
            });            
        }

        /// <summary>
        /// Resets the resources' configuration to defaults on every access before returning them.
        /// For example, the font scale becomes 1, so text size ignores the device's font size
        /// setting.
        /// </summary>
        public override Resources Resources
        {
            get
            {
                Resources res = base.Resources;
                Android.Content.Res.Configuration config = new Android.Content.Res.Configuration();
                config.SetToDefaults();
                res.UpdateConfiguration(config, res.DisplayMetrics);
                return res;
            }
        }
    }
}
