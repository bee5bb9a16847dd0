// Stand-in for XamSvg.Shared's Config: where "res:" art is looked up, and the library's logger.
using System.Reflection;

namespace XamSvg.Shared
{
    public static class Config
    {
        /// <summary>
        /// The assembly whose embedded resources hold the "res:" art.
        /// </summary>
        public static Assembly ResourceAssembly { get; set; }

        /// <summary>
        /// The platform's logger, set once by the platform's setup.
        /// </summary>
        public static ILogger NativeLogger { get; set; }

        public static bool HasNativeLogger => NativeLogger != null;
    }
}
