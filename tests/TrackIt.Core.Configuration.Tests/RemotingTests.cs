/*
 * Runs the configuration service in server mode on a background thread for the whole test class,
 * and talks to it through ConfigurationRemote clients that connect to localhost on the port set in
 * the test .config. The tests check that reads and saves made through the service reach the files,
 * and that a port with no listener raises ConfigurationException. Others check that a server
 * started without server mode lets its starting thread go on and can be stopped from another
 * thread, and that Reinitialize rereads the source table after the .config changes.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using TrackIt.Core.Configuration.MultisourceConfigurationImpl;
using TrackIt.Framework.Component;
using Xunit;

namespace TrackIt.Core.Configuration.Tests
{
	/// <summary>
	/// Runs the configuration service on its own thread, on the port of the test .config.
	/// </summary>
	public sealed class ServerFixture : IDisposable
	{
		private ConfigurationServer _server = new ConfigurationServer();
		private Thread _thread;

		public ServerFixture()
		{
			// Server mode is set before Start runs; Dispose later stops the server and joins the
			// thread that runs Start.
			_server.EnableServerMode = true;
			_thread = new Thread(_server.Start);
			// A background thread cannot keep the test process alive if Dispose is never reached.
			_thread.IsBackground = true;
			_thread.Start();
			// Waits at most 100 times 100 ms, ten seconds, for IsRunning, and carries on even if
			// the server never reports running.
			for (int i = 0; i < 100 && !_server.IsRunning; i++)
			{
				Thread.Sleep(100);
			}
		}

		public ConfigurationServer Server
		{
			get { return _server; }
		}

		public void Dispose()
		{
			_server.Stop();
			// Waits for the thread running Start to finish after Stop.
			_thread.Join();
		}
	}

	/// <summary>
	/// Starts a server without server mode on a thread that goes on afterwards, and stops it from
	/// another thread.
	/// </summary>
	public class NonBlockingServerRun : MarshalByRefObject
	{
		private ConfigurationServer _server = new ConfigurationServer();
		private ManualResetEvent _stopped = new ManualResetEvent(false);
		/// <summary>
		/// Set only once Start has returned and the stop signal has arrived, so it stays false if
		/// Start never returns.
		/// </summary>
		private bool _startingThreadWentOn;

		/// <returns>whether the thread that called Start went on to its end</returns>
		public bool StartAndStop()
		{
			Thread thread = new Thread(Start);
			thread.Start();
			// Polls IsRunning every 10 ms, with no time limit.
			while (!_server.IsRunning)
			{
				Thread.Sleep(10);
			}

			_server.Stop();
			// The event is released only after Stop, so the starting thread stays parked in
			// WaitOne until the server has been stopped from this thread.
			_stopped.Set();
			thread.Join();
			return _startingThreadWentOn;
		}

		private void Start()
		{
			_server.Start();
			_stopped.WaitOne();
			_startingThreadWentOn = true;
		}
	}

	public class RemotingTests : IClassFixture<ServerFixture>
	{
		private ServerFixture _fixture;

		public RemotingTests(ServerFixture fixture)
		{
			_fixture = fixture;
		}

		private static int ServicePort
		{
			// Read from the ConfigurationRemotingPort setting in appSettings of the current
			// domain's .config.
			get { return int.Parse(ConfigurationManager.AppSettings["ConfigurationRemotingPort"]); }
		}

		private static Configuration CreateRemote(int port)
		{
			Configuration configuration = new ConfigurationRemote();
			configuration.Host = "localhost";
			configuration.Port = port;
			// Host and Port are set before OnInit, which receives null here.
			configuration.OnInit(null);
			return configuration;
		}

		[Fact]
		public void ARemoteClientReadsAndSavesThroughTheService()
		{
			RampConfigurationLocator locator = new RampConfigurationLocator("Tests.Remote", null, null);
			string path = TestFiles.Write("Tests.Remote.xml", TestFiles.Component(
				"<Title>Remote</Title><section name=\"Mail\"><Server>smtp</Server></section>"));

			using (Configuration configuration = CreateRemote(ServicePort))
			{
				ConfigurationSection root = configuration.GetRootSection(locator);
				Assert.Equal("Remote", ((StringConfigurationParameter)root.GetParameters()["Title"]).Value);
				Assert.True(configuration.GetSection(locator, "Mail").HasParameters);

				root.SetParameter(new StringConfigurationParameter("Title", "Saved remotely", root));
				// SetSection returns the new CRC, which must be nonzero after a save through the
				// service.
				Assert.NotEqual(0, configuration.SetSection(locator, root));
				Assert.Contains("<Title>Saved remotely</Title>", File.ReadAllText(path));

				InstanceInformation instanceInformation = configuration.GetInstanceInformation();
				Assert.Equal(ComponentInstanceType.Service.ToString(), instanceInformation.InstanceType);
				// The URI ends with the port and the service name
				// TrackIt.Core.ConfigurationService.
				Assert.EndsWith(":" + ServicePort + "/TrackIt.Core.ConfigurationService", instanceInformation.Uri);
				// Behind the service the implementation is still the multisource one, while
				// InstanceType reports Service.
				Assert.StartsWith(typeof(MultisourceConfigurationImpl.MultisourceConfigurationImpl).FullName, instanceInformation.ImplementationClassName);
				Assert.True(configuration.IsRunning);
				Assert.NotNull(configuration.GetProductVersion());
				Assert.Equal(TimeZoneInfo.Local.Id, configuration.GetTrackItServerTimeZoneName());
			}
		}

		[Fact]
		public void ACallWhereNoServiceListensFailsWithAConfigurationException()
		{
			// Nothing listens one port above the service's, so the first call fails.
			using (Configuration configuration = CreateRemote(ServicePort + 1))
			{
				ConfigurationException exception = Assert.Throws<ConfigurationException>(delegate { configuration.GetRootSection(new ConfigurationLocator("Tests.NoService")); });
				Assert.Contains("Could not contact Configuration Service at tcp://localhost:" + (ServicePort + 1), exception.Message);
			}
		}

		[Fact]
		public void StoppingAServerThatDoesNotBlockLeavesTheThreadThatStartedIt()
		{
			// An application domain of its own, with a port of its own: the fixture's service holds the
			// test .config's port and the service type of this one.
			string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NonBlockingServer.config");
			// The copy moves ConfigurationRemotingPort two above the fixture's port, e.g. 9000
			// becomes 9002, by replacing the text of its value attribute.
			File.WriteAllText(configFile, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
				.Replace("value=\"" + ServicePort + "\"", "value=\"" + (ServicePort + 2) + "\""));
			AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
			setup.ConfigurationFile = configFile;
			// The new domain reads the rewritten .config, so its server binds a port that the
			// fixture's service does not hold.
			AppDomain domain = AppDomain.CreateDomain("NonBlockingServer", null, setup);

			try
			{
				// The object is created inside the new domain and reached through a proxy, which
				// is why NonBlockingServerRun derives from MarshalByRefObject.
				NonBlockingServerRun run = (NonBlockingServerRun)domain.CreateInstanceAndUnwrap(typeof(NonBlockingServerRun).Assembly.FullName, typeof(NonBlockingServerRun).FullName);
				Assert.True(run.StartAndStop());
			}
			finally
			{
				// Unloading in finally also removes the server's domain when the assert fails.
				AppDomain.Unload(domain);
			}
		}

		[Fact]
		public void ReinitializingTheServerReadsTheSourceTableAgain()
		{
			string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			string original = File.ReadAllText(configFile);
			// The add-in file is written only to MovedAddIns, so it can be found only once the
			// source table points there.
			TestFiles.Write("MovedAddIns/Tests.Moved.xml", "<configuration><addIns name=\"addIns\"><Title>Moved</Title></addIns></configuration>");

			try
			{
				// Points the add-ins source path at MovedAddIns in the live .config before asking
				// the running server to reread it.
				File.WriteAllText(configFile, original.Replace("path=\"Configuration/AddIns\"", "path=\"Configuration/MovedAddIns\""));
				_fixture.Server.Reinitialize(null);

				using (Configuration configuration = ConfigurationFactory.GetInstance())
				{
					Assert.True(configuration.GetRootSection(new ConfigurationLocator("Tests.Moved")).HasParameters);
				}
			}
			finally
			{
				// Restores the file and reinitializes again, so that later tests see the original
				// source table.
				File.WriteAllText(configFile, original);
				_fixture.Server.Reinitialize(null);
			}
		}
	}
}
