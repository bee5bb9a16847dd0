// Stand-in for java.lang (Mono.Android: Throwable, RuntimeException, JavaSystem, Runtime, Process). The only program
// Runtime.Exec runs is "logcat", answered from the Android.Util.Log buffer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Java.Lang
{
    public class Throwable : System.Exception
    {
        public Throwable() { }

        public Throwable(string message) : base(message) { }
    }

    public class RuntimeException : Throwable
    {
        public RuntimeException() { }

        public RuntimeException(string message) : base(message) { }
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public static string LineSeparator() => "\n";
    }

    public class Runtime : Object
    {
        static readonly Runtime _runtime = new Runtime();

        public static Runtime GetRuntime() => _runtime;

        public Process Exec(string command)
        {
            var args = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0 || args[0] != "logcat")
                throw new Java.IO.IOException("Cannot run program \"" + (args.Length > 0 ? args[0] : "") + "\"");
            return new Process(Logcat(args.Skip(1).ToArray()));
        }

        /// <summary>
        /// "logcat -d [tag:level ...]": the buffer's lines whose level passes the filter of their
        /// tag (or of "*", default V), as logcat dumps them.
        /// </summary>
        static string Logcat(string[] args)
        {
            const string Levels = "VDIWEFS";
            var filters = new Dictionary<string, int>();
            // Options such as -d, -s or -v are skipped, so the result is always one dump in a
            // fixed format; real logcat without -d keeps streaming.
            foreach (var arg in args.Where(a => !a.StartsWith("-")))
            {
                int colon = arg.LastIndexOf(':');
                string tag = colon < 0 ? arg : arg.Substring(0, colon);
                int level = colon < 0 ? 0 : Levels.IndexOf(char.ToUpperInvariant(arg[colon + 1]));
                filters[tag] = level < 0 ? 0 : level;
            }
            int other = filters.TryGetValue("*", out var star) ? star : 0;
            var text = new StringBuilder();
            foreach (var entry in Android.Util.Log.Entries)
            {
                int minimum = filters.TryGetValue(entry.Tag, out var level) ? level : other;
                int priority = entry.Priority == Android.Util.LogPriority.Assert ? 5 : (int)entry.Priority - 2;
                if (priority >= minimum && minimum < 6)
                    text.Append(entry).Append('\n');
            }
            return text.ToString();
        }
    }

    public class Process : Object
    {
        internal Process(string output)
        {
            InputStream = new MemoryStream(Encoding.UTF8.GetBytes(output));
        }

        public Stream InputStream { get; }

        /// <summary>
        /// Returns 0 at once, unlike Java, where it blocks until the process ends and gives its
        /// exit code.
        /// </summary>
        public int WaitFor() => 0;

        public int ExitValue() => 0;
    }
}
