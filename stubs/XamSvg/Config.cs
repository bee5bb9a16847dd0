// Stand-in for XamSvg.Shared's Config: where "res:" art is looked up.
using System.Reflection;

namespace XamSvg.Shared
{
    public static class Config
    {
        /// <summary>
        /// The assembly whose embedded resources hold the "res:" art.
        /// </summary>
        public static Assembly ResourceAssembly { get; set; }
    }
}
