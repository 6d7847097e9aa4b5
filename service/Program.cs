using System;
using TrackIt.Core.Configuration.MultisourceConfigurationImpl;

namespace TrackIt.Core.ConfigurationService
{
	/// <summary>
	/// Starts the configuration service, and stops it on Ctrl+C.
	/// </summary>
	internal static class Program
	{
		private static ConfigurationServer _server = new ConfigurationServer();

		private static void Main()
		{
			Console.CancelKeyPress += OnCancelKeyPress;
			_server.EnableServerMode = true;
			_server.Start();
		}

		private static void OnCancelKeyPress(object sender, ConsoleCancelEventArgs e)
		{
			// Stop ends the blocked Start, and so the program.
			e.Cancel = true;
			_server.Stop();
		}
	}
}
