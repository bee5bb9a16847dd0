// Stand-in for Android.Bluetooth.LE.ScanResult (Mono.Android): one advertisement seen in a scan.
namespace Android.Bluetooth.LE
{
    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device, int rssi)
        {
            Device = device;
            Rssi = rssi;
        }

        public BluetoothDevice Device { get; }

        public int Rssi { get; }
    }
}
