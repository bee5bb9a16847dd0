// Stand-in for Microsoft.AppCenter.Crashes: handled errors and crash reports are kept in memory; a crash is saved in the app's files and reported at the next start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    public delegate bool ShouldProcessErrorReportCallback(ErrorReport report);

    public delegate bool ShouldAwaitUserConfirmationCallback();

    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    /// <summary>
    /// Only AlwaysSend is defined here, so NotifyUserConfirmation always sends the waiting report;
    /// the SDK also has Send and DontSend, and DontSend discards the report.
    /// </summary>
    public enum UserConfirmation
    {
        AlwaysSend
    }

    public class AndroidErrorDetails
    {
        internal AndroidErrorDetails(string threadName)
        {
            ThreadName = threadName;
        }

        public string ThreadName { get; }
    }

    /// <summary>
    /// Carries only the exception and the thread name, while the SDK's report also has an id, the
    /// app start and error times and device details.
    /// </summary>
    public class ErrorReport
    {
        internal ErrorReport(Exception exception, AndroidErrorDetails androidDetails)
        {
            Exception = exception;
            AndroidDetails = androidDetails;
        }

        public Exception Exception { get; }

        public AndroidErrorDetails AndroidDetails { get; }
    }

    public class ErrorAttachmentLog
    {
        ErrorAttachmentLog(string text, string fileName)
        {
            Text = text;
            FileName = fileName;
        }

        public string Text { get; }

        public string FileName { get; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) => new ErrorAttachmentLog(text, fileName);
    }

    public class SendingErrorReportEventArgs : EventArgs
    {
        internal SendingErrorReportEventArgs(ErrorReport report) => Report = report;

        public ErrorReport Report { get; }
    }

    public class SentErrorReportEventArgs : EventArgs
    {
        internal SentErrorReportEventArgs(ErrorReport report) => Report = report;

        public ErrorReport Report { get; }
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
        internal FailedToSendErrorReportEventArgs(ErrorReport report, Exception exception)
        {
            Report = report;
            Exception = exception;
        }

        public ErrorReport Report { get; }

        public Exception Exception { get; }
    }

    public static class Crashes
    {
        const string CrashFile = "AppCenterCrash.json";

        static readonly object _gate = new object();
        static readonly List<(Exception Exception, IDictionary<string, string> Properties)> _errors = new List<(Exception, IDictionary<string, string>)>();
        static readonly List<(ErrorReport Report, IReadOnlyList<ErrorAttachmentLog> Attachments)> _sent = new List<(ErrorReport, IReadOnlyList<ErrorAttachmentLog>)>();
        static ErrorReport _lastSessionReport;
        static ErrorReport _awaitingConfirmation;
        static bool _alwaysSend;

        public static event EventHandler<SendingErrorReportEventArgs> SendingErrorReport;

        public static event EventHandler<SentErrorReportEventArgs> SentErrorReport;

        public static event EventHandler<FailedToSendErrorReportEventArgs> FailedToSendErrorReport;

        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        public static ShouldProcessErrorReportCallback ShouldProcessErrorReport { get; set; }

        public static ShouldAwaitUserConfirmationCallback ShouldAwaitUserConfirmation { get; set; }

        /// <summary>
        /// Errors given to TrackError, in order.
        /// </summary>
        public static IReadOnlyList<(Exception Exception, IDictionary<string, string> Properties)> Errors
        {
            get { lock (_gate) return _errors.ToArray(); }
        }

        /// <summary>
        /// Crash reports sent, with the attachments the app gave for each.
        /// </summary>
        public static IReadOnlyList<(ErrorReport Report, IReadOnlyList<ErrorAttachmentLog> Attachments)> SentReports
        {
            get { lock (_gate) return _sent.ToArray(); }
        }

        static string CrashPath => Path.Combine(AppCenter.DataFolder, CrashFile);

        /// <summary>
        /// Unlike the SDK's TrackError, this takes no attachments and nothing is sent: the error
        /// only lands in Errors.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (_gate)
                _errors.Add((exception, properties == null ? null : new Dictionary<string, string>(properties)));
        }

        public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(_lastSessionReport != null);

        public static Task<ErrorReport> GetLastSessionCrashReportAsync() => Task.FromResult(_lastSessionReport);

        /// <summary>
        /// Sends the report that waits for the user's answer, and with AlwaysSend every later one
        /// without asking.
        /// </summary>
        public static void NotifyUserConfirmation(UserConfirmation confirmation)
        {
            lock (_gate)
                _alwaysSend |= confirmation == UserConfirmation.AlwaysSend;
            SendAwaitingReport();
        }

        /// <summary>
        /// From now on an unhandled exception is saved; a crash saved by the last session is
        /// reported now, if the app wants it processed.
        /// </summary>
        internal static void Start()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => SaveCrash(e.ExceptionObject as Exception);

            if (!File.Exists(CrashPath))
                return;
            var saved = JsonSerializer.Deserialize<SavedCrash>(File.ReadAllText(CrashPath));
            var report = new ErrorReport(new LastSessionException(saved.Exception), new AndroidErrorDetails(saved.ThreadName));
            _lastSessionReport = report;

            if (ShouldProcessErrorReport != null && !ShouldProcessErrorReport(report))
            {
                File.Delete(CrashPath);
                return;
            }
            lock (_gate)
                _awaitingConfirmation = report;
            if (!_alwaysSend && ShouldAwaitUserConfirmation != null && ShouldAwaitUserConfirmation())
                return;
            SendAwaitingReport();
        }

        static void SaveCrash(Exception exception)
        {
            if (exception == null)
                return;
            var crash = new SavedCrash { Exception = exception.ToString(), ThreadName = Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString() };
            File.WriteAllText(CrashPath, JsonSerializer.Serialize(crash));
        }

        /// <summary>
        /// Nothing goes over a network here: sending means recording the report in SentReports and
        /// raising the events synchronously on the calling thread, where the SDK uploads the report
        /// to App Center. So FailedToSendErrorReport fires only when the attachments callback or
        /// deleting the crash file throws.
        /// </summary>
        static void SendAwaitingReport()
        {
            ErrorReport report;
            lock (_gate)
            {
                report = _awaitingConfirmation;
                _awaitingConfirmation = null;
            }
            if (report == null)
                return;

            SendingErrorReport?.Invoke(null, new SendingErrorReportEventArgs(report));
            try
            {
                var attachments = GetErrorAttachments?.Invoke(report)?.ToList() ?? new List<ErrorAttachmentLog>();
                lock (_gate)
                    _sent.Add((report, attachments));
                File.Delete(CrashPath);
            }
            catch (Exception e)
            {
                FailedToSendErrorReport?.Invoke(null, new FailedToSendErrorReportEventArgs(report, e));
                return;
            }
            SentErrorReport?.Invoke(null, new SentErrorReportEventArgs(report));
        }

        class SavedCrash
        {
            public string Exception { get; set; }

            public string ThreadName { get; set; }
        }

        /// <summary>
        /// The exception of a crash in an earlier process, known only by its text.
        /// </summary>
        class LastSessionException : Exception
        {
            readonly string _text;

            public LastSessionException(string text) : base(text.Split('\n')[0].Trim())
            {
                _text = text;
            }

            public override string ToString() => _text;
        }
    }
}
