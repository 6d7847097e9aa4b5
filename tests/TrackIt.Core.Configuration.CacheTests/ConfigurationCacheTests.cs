/*
 * Checks how the client cache in front of the sources behaves, using the Configuration that
 * ConfigurationFactory hands out. Reads come from the cache until a checksum is reset, and
 * SetSection writes a root only when it has changed. Deleting the cache removes its files, and a
 * cache file left by one run is read by a later run. Two tests run a SecondRun in an application
 * domain of its own with a chosen .config file, so the component starts from nothing but what is
 * on disk. ReplaceCacheFile writes cache files by hand to test which contents the cache accepts.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TrackIt.Core.Configuration.MultisourceConfigurationImpl;
using Xunit;

namespace TrackIt.Core.Configuration.Tests
{
	/// <summary>
	/// Reads a component in an application domain of its own, as a second run of the program would.
	/// </summary>
	public class SecondRun : MarshalByRefObject
	{
		/// <summary>
		/// Runs inside the second domain. The DateTime travels back by value, and disposing the
		/// configuration ends that run's instance.
		/// </summary>
		public DateTime ReadModifiedDate(string componentNamespace)
		{
			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				return configuration.GetRootSection(new RampConfigurationLocator(componentNamespace, null, null)).ModifiedDate;
			}
		}
	}

	/// <summary>
	/// A kind of parameter from outside the configuration object model.
	/// </summary>
	[Serializable]
	public class ForeignParameter : ConfigurationParameter
	{
		/// <summary>
		/// Marked Serializable so that BinaryFormatter can write it into a cache file. Because it
		/// lies outside the object model, it is what makes the cache reject that file in the last
		/// test.
		/// </summary>
		public ForeignParameter(string name, ConfigurationSection section)
			: base(name, section)
		{ }
	}

	public class ConfigurationCacheTests
	{
		/// <summary>
		/// The folder where the tests expect cache files. A locator key maps to key + ".dat" under
		/// it, and a "/" in the key gives a subfolder.
		/// </summary>
		private static string CacheFolder
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache"); }
		}

		private static string GetTitle(ConfigurationSection section)
		{
			return ((StringConfigurationParameter)section.GetParameters()["Title"]).Value;
		}

		/// <summary>
		/// Runs the check with a SecondRun in an application domain of its own, that reads the given
		/// .config file.
		/// </summary>
		private static void InSecondRun(string configFile, Action<SecondRun> check)
		{
			AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
			// The new domain reads this .config file, so a test can start the component with
			// changed settings.
			setup.ConfigurationFile = configFile;
			AppDomain secondRun = AppDomain.CreateDomain("SecondRun", null, setup);
			try
			{
				// SecondRun derives from MarshalByRefObject, so this is a proxy and
				// ReadModifiedDate runs inside the new domain.
				check((SecondRun)secondRun.CreateInstanceAndUnwrap(typeof(SecondRun).Assembly.FullName, typeof(SecondRun).FullName));
			}
			finally
			{
				// Unloaded in finally, so a failed assertion does not leave the domain alive for
				// later tests.
				AppDomain.Unload(secondRun);
			}
		}

		[Fact]
		public void AReadComesFromTheCacheUntilTheChecksumIsReset()
		{
			RampConfigurationLocator locator = new RampConfigurationLocator("Tests/Cached", null, null);
			string path = TestFiles.Write("Tests/Cached.xml", TestFiles.Component("<Title>One</Title>"));
			string cacheFile = Path.Combine(CacheFolder, "Tests", "Cached.dat");

			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				Assert.Equal("One", GetTitle(configuration.GetRootSection(locator)));
				byte[] cached = File.ReadAllBytes(cacheFile);

				File.WriteAllText(path, TestFiles.Component("<Title>Two</Title>"));
				// The result is still One after the source file changed, because the read is
				// served from the cache and not from the file.
				Assert.Equal("One", GetTitle(configuration.GetRootSection(locator)));

				configuration.ResetClientCacheChecksum(locator);
				Assert.Equal("Two", GetTitle(configuration.GetRootSection(locator)));
				// The reset also rewrote the cache file with the new content.
				Assert.NotEqual(cached, File.ReadAllBytes(cacheFile));

				File.WriteAllText(path, TestFiles.Component("<Title>Three</Title>"));
				configuration.ResetAllClientCacheChecksums();
				Assert.Equal("Three", GetTitle(configuration.GetRootSection(locator)));
			}
		}

		[Fact]
		public void SetSectionSavesOnlyAChangedRoot()
		{
			RampConfigurationLocator locator = new RampConfigurationLocator("Tests.CacheSave", null, null);
			string path = TestFiles.Write("Tests.CacheSave.xml", TestFiles.Component("<Title>One</Title><section name=\"Mail\" />"));

			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				ConfigurationSection root = configuration.GetRootSection(locator);
				int crc = root.CrcValue;
				File.WriteAllText(path, TestFiles.Component("<Title>Edited</Title>"));
				// An unchanged root is not written. The CRC stays the same and the outside edit
				// survives in the file.
				Assert.Equal(crc, configuration.SetSection(locator, root));
				Assert.Contains("<Title>Edited</Title>", File.ReadAllText(path));

				root.SetParameter(new StringConfigurationParameter("Title", "Saved", root));
				int savedCrc = configuration.SetSection(locator, root);
				Assert.NotEqual(crc, savedCrc);
				// The root that was passed in gets the new CRC as well.
				Assert.Equal(savedCrc, root.CrcValue);
				Assert.Contains("<Title>Saved</Title>", File.ReadAllText(path));

				// Saving a section that is not the root is expected to throw.
				Assert.Throws<ConfigurationException>(delegate { configuration.SetSection(locator, configuration.GetSection(locator, "Mail")); });
			}
		}

		[Fact]
		public void DeletingTheClientCacheDeletesItsFiles()
		{
			RampConfigurationLocator locator = new RampConfigurationLocator("Tests.CacheDelete", null, null);
			TestFiles.Write("Tests.CacheDelete.xml", TestFiles.Component("<Title>One</Title>"));
			string cacheFile = Path.Combine(CacheFolder, "Tests.CacheDelete.dat");

			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				configuration.GetRootSection(locator);
				// Deleting one locator's cache removes only its file, and the next read writes the
				// file again. Deleting the whole cache then removes the folder.
				configuration.DeleteClientCache(locator);
				Assert.False(File.Exists(cacheFile));

				configuration.GetRootSection(locator);
				Assert.True(File.Exists(cacheFile));
				configuration.DeleteClientCache();
				Assert.False(Directory.Exists(CacheFolder));
			}
		}

		[Fact]
		public void ASecondRunReadsTheSectionFromTheCacheFile()
		{
			RampConfigurationLocator locator = new RampConfigurationLocator("Tests.SecondRun", null, null);
			TestFiles.Write("Tests.SecondRun.xml", TestFiles.Component("<Title>One</Title>"));
			DateTime modifiedDate;

			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				ConfigurationSection root = configuration.GetRootSection(locator);
				root.SetParameter(new StringConfigurationParameter("Title", "Saved", root));
				configuration.SetSection(locator, root);
				// Only a saved section has a modified date; one read from the file has none.
				modifiedDate = root.ModifiedDate;
			}

			// The second domain has its own component instance, so it can match the date only by
			// reading the cache file that the first run left.
			InSecondRun(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, delegate (SecondRun reader)
			{
				Assert.Equal(modifiedDate, reader.ReadModifiedDate("Tests.SecondRun"));
			});
		}

		[Fact]
		public void AMisspelledInterceptorClassFailsEveryCall()
		{
			TestFiles.Write("Tests.Misspelled.xml", TestFiles.Component("<Title>One</Title>"));
			string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Misspelled.config");
			// A copy of the test .config in which the class name before the comma no longer
			// matches any type, so the interceptor class it names cannot be found.
			File.WriteAllText(configFile, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
				.Replace("ConfigurationCache,", "ConfigurationCach,"));

			InSecondRun(configFile, delegate (SecondRun reader)
			{
				Assert.Throws<ConfigurationException>(delegate { reader.ReadModifiedDate("Tests.Misspelled"); });
				// A second call fails as well, so the failed setup is neither skipped nor replaced
				// on a retry.
				Assert.Throws<ConfigurationException>(delegate { reader.ReadModifiedDate("Tests.Misspelled"); });
			});
		}

		[Fact]
		public void ACacheFileIsReadOnlyWhileItHoldsNothingButTheObjectModel()
		{
			RampConfigurationLocator locator = new RampConfigurationLocator("Tests.CacheTypes", null, null);
			TestFiles.Write("Tests.CacheTypes.xml", TestFiles.Component("<Title>Source</Title>"));
			// Holds a parameter of each type listed here, an attribute and a subsection, so the
			// accepted file covers all of these kinds.
			ConfigurationSection cached = new ConfigurationSection("Tests.CacheTypes", "/", null);
			cached.SetParameter(new StringConfigurationParameter("Title", "Cached", cached));
			cached.SetParameter(new TextConfigurationParameter("Notes", "Line one", cached));
			cached.SetParameter(new IntegerConfigurationParameter("MaxUsers", 25, cached));
			cached.GetParameters()["MaxUsers"].SetAttribute(new ParameterAttribute("unit", "users", cached.GetParameters()["MaxUsers"]));
			cached.SetParameter(new FloatConfigurationParameter("Ratio", 2.5f, cached));
			cached.SetParameter(new DateConfigurationParameter("Started", DateTime.Today, cached));
			cached.SetParameter(new DateTimeConfigurationParameter("Backup", DateTime.Now, cached));
			cached.SetParameter(new ListConfigurationParameter("Tables", new Collection<string>(new string[] { "Tickets" }), cached));
			cached.SetSubsection(new ConfigurationSection("Mail", "/Tests.CacheTypes", cached));

			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				// With the source's checksum, a cache file read is not replaced from the source.
				int crc = configuration.GetRootSection(locator).CrcValue;
				ReplaceCacheFile(configuration, locator, cached, crc);
				// The hand-written file carries the source's CRC, so it is taken as current and
				// its Title wins.
				Assert.Equal("Cached", GetTitle(configuration.GetRootSection(locator)));

				cached.SetParameter(new ForeignParameter("Foreign", cached));
				ReplaceCacheFile(configuration, locator, cached, crc);
				// With a foreign parameter in it, the file is expected to be rejected and the
				// section read from the source.
				Assert.Equal("Source", GetTitle(configuration.GetRootSection(locator)));
			}
		}

		/// <summary>
		/// Drops the locator's cached section and writes the given one, with the given checksum, in
		/// its place.
		/// </summary>
		private static void ReplaceCacheFile(Configuration configuration, ConfigurationLocator locator, ConfigurationSection section, int crc)
		{
			// The CRC is set before serializing so that it is written into the file.
			section.CrcValue = crc;
			// Dropping the locator's cache first makes the next read go to the new file, not to a
			// copy already held.
			configuration.DeleteClientCache(locator);
			using (FileStream stream = File.Create(Path.Combine(CacheFolder, locator.Key + ".dat")))
			{
				new BinaryFormatter().Serialize(stream, section);
			}
		}
	}
}
