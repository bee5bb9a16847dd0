// Stand-in for XamSvg.Shared's ILogger: the library's trace output.
using System;

namespace XamSvg.Shared
{
    public interface ILogger
    {
        /// <summary>
        /// Whether every trace is written, not only those a caller asks for.
        /// </summary>
        bool TraceEnabled { get; }

        /// <summary>
        /// Writes the message when isEnabled or TraceEnabled is true; the message is built only then.
        /// </summary>
        void Trace(Func<string> message, bool isEnabled = false);
    }
}
