// Stand-in for Microsoft.AppCenter.Analytics: tracked events are kept in memory so tests can read them.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static readonly List<(string Name, IDictionary<string, string> Properties)> _events = new List<(string, IDictionary<string, string>)>();

        public static IReadOnlyList<(string Name, IDictionary<string, string> Properties)> Events
        {
            get { lock (_events) return _events.ToArray(); }
        }

        /// <summary>
        /// The properties are copied, so later changes to the caller's dictionary are not recorded.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (_events)
                _events.Add((name, properties == null ? null : new Dictionary<string, string>(properties)));
        }
    }
}
