// Stand-in for Plugin.Connectivity's CrossConnectivity: whether this machine has a network up.
using System.Linq;
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation
    {
        /// <summary>
        /// True while any interface is up. Loopback counts, since the app's servers are local
        /// stand-ins on 127.0.0.1; some systems report it as Unknown rather than Up, so only Down rules it out.
        /// </summary>
        public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces().Any(i =>
            i.OperationalStatus == OperationalStatus.Up
            || (i.NetworkInterfaceType == NetworkInterfaceType.Loopback && i.OperationalStatus != OperationalStatus.Down));
    }
}
