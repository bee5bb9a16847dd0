using System;
using System.IO;
using Android.Content;
using Xamarin.Forms;
using Xunit;

namespace VesselViewMobile.Tests
{
    /// <summary>
    /// Starts Xamarin.Forms once, as MainActivity does, with the app's files in a fresh folder.
    /// </summary>
    public class FormsFixture
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "vvm-tests-" + Guid.NewGuid().ToString("N"));

        static FormsFixture()
        {
            Environment.SetEnvironmentVariable("VVM_DATA_DIR", DataFolder);
            Forms.Init(new Context(), null);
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
