/*
 * Provides Android-side device actions, registered with the Xamarin.Forms dependency service:
 * closing the app, finding the documents folder, and opening or deleting PDF files.
 * CloseApplication runs a fixed sequence. It disconnects Bluetooth, broadcasts a messaging-center
 * notice, starts the home screen and waits ten seconds. It then ends the process only if the app
 * is no longer visible. Each PDF method builds a Java file from the given path, and OpenPdf hands
 * it to a viewer through a FileProvider content URI.
 */
using Android.Runtime;
using Android;
using Android.OS;
using Xamarin.Forms;
using System.IO;
using System;
using Android.Content;
using System.Threading.Tasks;
using VesselViewMobile.Shared.BLE;
using VesselViewMobile.Shared.Device;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.Device.Methods_Android))]

namespace VesselViewMobile.Droid.Device
{
    [Preserve(AllMembers = true)]
    public class Methods_Android : IMethods
    {
        public Methods_Android() { }

        public async Task CloseApplication()
        {
            # region Close Bluetooth connection
            // The disconnect is awaited before the message and the home intent, so the Bluetooth
            // link is closed even when the process is killed afterwards.
            await DisconnectBluetooth();
            #endregion
            Xamarin.Forms.MessagingCenter.Send<ContentPage>(new ContentPage(), "ApplicationSentToBackground");
            SendAppToBackground();
            await Task.Delay(10000);

            // Delay to make sure SendAppToBackground called before executing code below
            if (!ApplicationInForeground())
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public string GetDocumentsPath()
        {
            // Points to the app-specific external Documents folder, not a shared public one.
            string filePath = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments).AbsolutePath;

            return filePath;
        }

        public void OpenPdf(string path)
        {
            Java.IO.File file = new Java.IO.File(path);

            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, "com.fenvolix.VesselViewMobile.fileprovider", file), "application/pdf");
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            var chooser = Intent.CreateChooser(intent, "Open File");
            // NewTask is required because the chooser is started from the application context
            // rather than from an activity.
            chooser.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(chooser);
        }

        public bool DeletePdf(string path)
        {
            Java.IO.File file = new Java.IO.File(path);

            // Returns false both when the file is missing and when Delete fails, so callers cannot
            // tell the two apart.
            if (file.Exists())
                return file.Delete();
            else
                return false;
        }

        async Task DisconnectBluetooth()
        {
            IBLEDeviceService bt = Xamarin.Forms.DependencyService.Get<IBLEDeviceService>();

            // If no IBLEDeviceService is registered, Get returns null and the disconnect is
            // skipped.
            if (bt != null)
            {
                await bt.Disconnect(false);
            }
        }

        public void SendAppToBackground()
        {
            // New intent to start main activity immediately interupts intents to send app to background
            Intent intent = new Intent(Intent.ActionMain);
            // Starting the launcher's home activity moves this app behind it without finishing it.
            // NewTask is needed again because the start comes from the application context.
            intent.AddCategory(Intent.CategoryHome);
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        private static bool ApplicationInForeground()
        {
            Android.App.ActivityManager.RunningAppProcessInfo myProcess = new Android.App.ActivityManager.RunningAppProcessInfo();
            Android.App.ActivityManager.GetMyMemoryState(myProcess);
            // Lower importance values mean more important. The test "<= Visible" therefore counts
            // foreground and visible processes. A process that has dropped to a background or
            // cached level returns false, and CloseApplication then kills it.
            return myProcess.Importance <= Android.App.Importance.Visible;
        }

        public event EventHandler PdfEndPreview;
    }
}
