using System;
using System.IO;
using TrackIt.Core.Configuration.MultisourceConfigurationImpl;
using Xunit;

namespace TrackIt.Core.Configuration.Tests
{
	/// <summary>
	/// Reads a component in an application domain of its own, as a second run of the program would.
	/// </summary>
	public class SecondRun : MarshalByRefObject
	{
		public DateTime ReadModifiedDate(string componentNamespace)
		{
			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				return configuration.GetRootSection(new RampConfigurationLocator(componentNamespace, null, null)).ModifiedDate;
			}
		}
	}

	public class ConfigurationCacheTests
	{
		private static string CacheFolder
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache"); }
		}

		private static string GetTitle(ConfigurationSection section)
		{
			return ((StringConfigurationParameter)section.GetParameters()["Title"]).Value;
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
				Assert.Equal("One", GetTitle(configuration.GetRootSection(locator)));

				configuration.ResetClientCacheChecksum(locator);
				Assert.Equal("Two", GetTitle(configuration.GetRootSection(locator)));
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
				Assert.Equal(crc, configuration.SetSection(locator, root));
				Assert.Contains("<Title>Edited</Title>", File.ReadAllText(path));

				root.SetParameter(new StringConfigurationParameter("Title", "Saved", root));
				int savedCrc = configuration.SetSection(locator, root);
				Assert.NotEqual(crc, savedCrc);
				Assert.Equal(savedCrc, root.CrcValue);
				Assert.Contains("<Title>Saved</Title>", File.ReadAllText(path));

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

			AppDomain secondRun = AppDomain.CreateDomain("SecondRun", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				SecondRun reader = (SecondRun)secondRun.CreateInstanceAndUnwrap(typeof(SecondRun).Assembly.FullName, typeof(SecondRun).FullName);
				Assert.Equal(modifiedDate, reader.ReadModifiedDate("Tests.SecondRun"));
			}
			finally
			{
				AppDomain.Unload(secondRun);
			}
		}
	}
}
