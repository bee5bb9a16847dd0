// Stand-in for Android.Bluetooth.BluetoothAdapter (Mono.Android): the phone's radio, scanning for Bluetooth LE devices.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Android.Bluetooth
{
    public class BluetoothAdapter : Java.Lang.Object
    {
        readonly Dictionary<ILeScanCallback, CancellationTokenSource> _scans = new Dictionary<ILeScanCallback, CancellationTokenSource>();

        internal BluetoothAdapter()
        {
        }

        public interface ILeScanCallback
        {
            void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        }

        public bool IsEnabled => true;

        /// <summary>
        /// Until StopLeScan, every advertisement of a module in range is reported to the callback
        /// on a worker thread, as often as the module advertises.
        /// </summary>
        public bool StartLeScan(ILeScanCallback callback)
        {
            var scan = new CancellationTokenSource();
            lock (_scans)
            {
                if (_scans.ContainsKey(callback))
                    return false;
                _scans.Add(callback, scan);
            }
            Task.Run(async () =>
            {
                while (!scan.IsCancellationRequested)
                {
                    var module = WirelessModule.Module.Instance;
                    await Task.Delay(module?.AdvertisingInterval ?? 1000);
                    if (module != null && module.InRange && !scan.IsCancellationRequested)
                        Report(() => callback.OnLeScan(BluetoothDevice.Of(module), module.Rssi, module.Advertisement()));
                }
            });
            return true;
        }

        public void StopLeScan(ILeScanCallback callback)
        {
            lock (_scans)
            {
                if (_scans.TryGetValue(callback, out var scan))
                {
                    scan.Cancel();
                    _scans.Remove(callback);
                }
            }
        }

        /// <summary>
        /// What the app's callback throws is logged, as the radio's thread goes on.
        /// </summary>
        internal static void Report(System.Action callback)
        {
            try
            {
                callback();
            }
            catch (System.Exception e)
            {
                Android.Util.Log.Error("Bluetooth", "Callback failed: " + e);
            }
        }
    }
}
