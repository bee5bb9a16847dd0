// Stand-in for XamSvg's Android logger (LoggerImpl): traces go to the Android log under the tag "svg".
using System;
using XamSvg.Shared;

namespace XamSvg.Platform
{
	public class LoggerImpl : ILogger
	{
		/// <summary>
		/// Off by default: only traces a caller asks for are written.
		/// </summary>
		public bool TraceEnabled { get; set; }

		public void Trace(Func<string> message, bool isEnabled = false)
		{
			if (isEnabled || TraceEnabled)
				Android.Util.Log.Debug("svg", message());
		}
	}
}
