using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// The stand-in of the app's servers (stubs/CloudServer) for the cloud tests. CI starts it and
    /// sets VVM_CLOUD_URL and the other server settings; when they are not set, they are pointed
    /// at a free local port before any test runs (the app reads them once) and the server is
    /// started there on first use, and stopped when the tests end.
    /// </summary>
    static class CloudStandIn
    {
        static readonly string[] Settings = { "VVM_CLOUD_URL", "VVM_PUSH_REG_URL", "VVM_PUSH_RESULTS_URL", "VVM_GOOGLE_API_URL", "VVM_WEATHER_URL" };
        static bool _startHere;
        static Process _server;

        public static string Url { get; private set; }

        public static readonly HttpClient Http = new HttpClient();

        [ModuleInitializer]
        internal static void PointTheAppAtIt()
        {
            Url = Environment.GetEnvironmentVariable("VVM_CLOUD_URL");
            if (!string.IsNullOrEmpty(Url))
                return;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            foreach (var name in Settings)
                Environment.SetEnvironmentVariable(name, Url);
            _startHere = true;
        }

        public static void Start()
        {
            lock (Settings)
            {
                if (!_startHere || _server != null)
                    return;
                var root = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "stubs", "CloudServer", "CloudServer.csproj")))
                    root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
                var configuration = typeof(CloudStandIn).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration;
                var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
                start.ArgumentList.Add(Path.Combine(root, "stubs", "CloudServer", "bin", configuration, "net10.0", "CloudServer.dll"));
                start.ArgumentList.Add("--urls");
                start.ArgumentList.Add(Url);
                start.Environment.Remove("VVM_SERVER_STATE");
                _server = Process.Start(start);
                AppDomain.CurrentDomain.ProcessExit += (s, e) => _server.Kill(true);
                for (var tries = 0; ; tries++)
                {
                    try
                    {
                        Http.GetStringAsync(Url + "/_stub/logs").Wait();
                        return;
                    }
                    catch (AggregateException) when (tries < 100 && !_server.HasExited)
                    {
                        Thread.Sleep(200);
                    }
                }
            }
        }
    }
}
