using System;
using System.Diagnostics;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	/// <summary>
	/// Writes the component's log lines to System.Diagnostics.Trace, whose listeners the program's
	/// .config file sets.
	/// </summary>
	internal static class ConfigurationLog
	{
		public static void Info(string message)
		{
			Trace.TraceInformation(message);
		}

		public static void Warn(string message)
		{
			Trace.TraceWarning(message);
		}

		public static void Error(Exception exception, string message)
		{
			Trace.TraceError("{0}: {1}", message, exception);
		}
	}
}
