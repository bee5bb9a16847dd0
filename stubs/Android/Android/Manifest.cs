// Stand-in for Android.Manifest (Mono.Android): the permission names the app asks for.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadMediaImages = "android.permission.READ_MEDIA_IMAGES";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        }
    }
}
