using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Newtonsoft.Json.Linq;
using Plugin.Toasts;
using Rg.Plugins.Popup;
using VesselViewMobile.Droid;
using VesselViewMobile.Droid.Renderers;
using Xamarin.Forms;
using Xunit;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// Starts the phone once, as MainActivity does before it loads the app: the platform plugins,
    /// Xamarin.Forms and the toasts, with the app's files in a fresh folder and the boat's module
    /// read from the module file written here. The phone's services are the Android head's.
    /// </summary>
    public class FormsFixture
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "vvm-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The module's address, as the boats connected in the tests keep it.
        /// </summary>
        public static string ModuleAddress { get; private set; }

        static FormsFixture()
        {
            Environment.SetEnvironmentVariable("VVM_DATA_DIR", DataFolder);
            Environment.SetEnvironmentVariable("VVM_MODULE_FILE", WriteModuleFile());
            var activity = new MainActivity();
            Forms.SetFlags("CollectionView_Experimental", "FastRenderers_Experimental");
            Xamarin.Essentials.Platform.Init(activity, null);
            Popup.Init(activity);
            Forms.Init(activity, null);
            DependencyService.Register<ToastNotificatorImplementation>();
            ToastNotificatorImplementation.Init(activity, new ToastLayoutCustomRenderer());
        }

        /// <summary>
        /// The shipped module with steady readings: engines 1 and 2 run (engine 3 is fitted but
        /// stopped) at 2010 and 1990 RPM, burning 10.5 and 10 l/h, after 735 minutes; a fault is
        /// active on each of the three engines.
        /// </summary>
        static string WriteModuleFile()
        {
            var module = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Module", "module.json")));
            ModuleAddress = (string)module["address"];
            module["engines"] = JArray.FromObject(new[] { true, true, false }.Select(running => new { running }));
            foreach (var wave in module["items"].SelectMany(i => (IEnumerable<JToken>)i["engines"] ?? new[] { i["boat"] }))
                wave["amplitude"] = wave["perHour"] = 0;
            foreach (var (id, values) in new[] { (1, new[] { 2010.0, 1990 }), (10, new[] { 10.5, 10 }), (2, new[] { 735.0, 735 }) })
                foreach (var (wave, value) in module["items"].First(i => (int)i["id"] == id)["engines"].Zip(values))
                    wave["value"] = value;
            module["faults"] = JArray.FromObject(new object[]
            {
                new { engine = 3, kind = "universal", id = 77, failureType = 5, shortId = 10, longId = 20, action = 30, severity = 1, from = 0 },
                new { engine = 1, kind = "universal", id = 4321, failureType = 42, shortId = 900, longId = 1500, action = 200, severity = 3, from = 0 },
                new { engine = 2, kind = "legacy", id = 1337, from = 0 }
            });
            Directory.CreateDirectory(DataFolder);
            var path = Path.Combine(DataFolder, "module.json");
            File.WriteAllText(path, module.ToString());
            return path;
        }

        public FormsFixture()
        {
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<FormsFixture>
    {
    }
}
