// Stand-in for Android.Util.Log (Mono.Android): the system log, kept in a buffer (what logcat reads)
// and echoed to standard error.
using System;
using System.Collections.Generic;

namespace Android.Util
{
    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7,
    }

    public static class Log
    {
        const int MaxEntries = 10000;
        static readonly List<Entry> _entries = new List<Entry>();

        /// <summary>One line of the log.</summary>
        public sealed class Entry
        {
            public DateTime Time;
            public LogPriority Priority;
            public string Tag;
            public string Message;

            /// <summary>The line as "logcat -v brief" writes it, e.g. "D/VVMLog( 1234): text".</summary>
            public override string ToString() => $"{"VDIWEA"[(int)Priority - 2]}/{Tag}({Android.OS.Process.MyPid(),5}): {Message}";
        }

        /// <summary>Whether lines are also written to standard error (VVM_LOG_ECHO=0 turns it off).</summary>
        public static bool Echo { get; set; } = Environment.GetEnvironmentVariable("VVM_LOG_ECHO") != "0";

        public static int Verbose(string tag, string msg) => Println(LogPriority.Verbose, tag, msg);

        public static int Debug(string tag, string msg) => Println(LogPriority.Debug, tag, msg);

        public static int Debug(string tag, string format, params object[] args) => Println(LogPriority.Debug, tag, string.Format(format, args));

        public static int Info(string tag, string msg) => Println(LogPriority.Info, tag, msg);

        public static int Info(string tag, string format, params object[] args) => Println(LogPriority.Info, tag, string.Format(format, args));

        public static int Warn(string tag, string msg) => Println(LogPriority.Warn, tag, msg);

        public static int Warn(string tag, string format, params object[] args) => Println(LogPriority.Warn, tag, string.Format(format, args));

        public static int Error(string tag, string msg) => Println(LogPriority.Error, tag, msg);

        public static int Error(string tag, string format, params object[] args) => Println(LogPriority.Error, tag, string.Format(format, args));

        public static int Wtf(string tag, string msg) => Println(LogPriority.Assert, tag, msg);

        public static int Wtf(string tag, string format, params object[] args) => Println(LogPriority.Assert, tag, string.Format(format, args));

        public static int Println(LogPriority priority, string tag, string msg)
        {
            // A null message is kept as empty text here, while Android's Log throws a
            // NullPointerException for a null message.
            var entry = new Entry { Time = DateTime.Now, Priority = priority, Tag = tag, Message = msg ?? "" };
            lock (_entries)
            {
                _entries.Add(entry);
                // Past 10000 lines the oldest line is dropped here, while the device's log buffer
                // is bounded by its size in bytes, not by a count of lines.
                if (_entries.Count > MaxEntries)
                    _entries.RemoveAt(0);
            }
            if (Echo)
                Console.Error.WriteLine(entry);
            return entry.Message.Length;
        }

        /// <summary>A copy of the buffer, oldest first.</summary>
        public static IReadOnlyList<Entry> Entries
        {
            get { lock (_entries) return _entries.ToArray(); }
        }

        public static void ClearBuffer()
        {
            lock (_entries) _entries.Clear();
        }
    }
}
