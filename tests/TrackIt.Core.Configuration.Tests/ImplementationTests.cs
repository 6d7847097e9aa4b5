/*
 * Exercises the configuration instance from ConfigurationFactory.GetInstance against files that
 * most tests first write into the configuration folder through TestFiles. The tests cover finding
 * component files under service, host and generic names, add-in files read by a plain locator,
 * saving and deleting sections, CRC verification, binary dictionaries, the observer hooks and the
 * service metadata. After writing, several tests call DeleteClientCache so that the next read goes
 * back to the file rather than to the loaded source. The GetString helper casts a named parameter
 * to a string parameter and reads its value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TrackIt.Core.Configuration.MultisourceConfigurationImpl;
using TrackIt.Framework.Component;
using Xunit;

namespace TrackIt.Core.Configuration.Tests
{
	public class ImplementationTests
	{
		/// <summary>
		/// A kind of locator the source table has no entry for.
		/// </summary>
		private class OtherLocator : ConfigurationLocator
		{
			/// <summary>
			/// Passes the key through unchanged, so only the runtime type differs from
			/// ConfigurationLocator, and that type is what makes the lookup fail in the observer
			/// test.
			/// </summary>
			public OtherLocator(string key)
				: base(key)
			{ }
		}

		/// <summary>
		/// Records the order of the root-section hooks, so a test can see whether Post still runs
		/// after a failed call.
		/// </summary>
		private class RecordingObserver : AbstractConfigurationObserver
		{
			public List<string> Calls = new List<string>();

			public override void PreGetRootSection(ConfigurationLocator locator)
			{
				Calls.Add("Pre");
			}

			public override void PostGetRootSection(ConfigurationLocator locator)
			{
				Calls.Add("Post");
			}
		}

		private static string GetString(ConfigurationSection section, string name)
		{
			// Throws KeyNotFoundException if the name is absent and InvalidCastException if the
			// parameter is of another kind.
			return ((StringConfigurationParameter)section.GetParameters()[name]).Value;
		}

		[Theory]
		[InlineData("Tests.Fallback1.Help.xml")]
		[InlineData("Tests.Fallback2.host1.xml")]
		[InlineData("Tests.Fallback3.SERVICE.xml")]
		public void AComponentIsReadFromItsServiceHostOrGenericFile(string fileName)
		{
			// Takes the first 15 characters, e.g. "Tests.Fallback2" from
			// "Tests.Fallback2.host1.xml", so the three cases differ only in the name that comes
			// after the namespace.
			string componentNamespace = fileName.Substring(0, "Tests.FallbackN".Length);
			TestFiles.Write(fileName, TestFiles.Component("<File>" + fileName + "</File>"));

			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				// Each case writes just one file, so finding it shows that the locator tries the
				// service name, the host name and the generic name.
				ConfigurationSection root = configuration.GetRootSection(new RampConfigurationLocator(componentNamespace, "Help", "host1"));
				Assert.Equal(fileName, GetString(root, "File"));
			}
		}

		[Fact]
		public void AnAddInIsReadByAPlainLocator()
		{
			// Add-in files live in the AddIns subfolder and use an addIns element where component
			// files use rampComponent.
			TestFiles.Write("AddIns/Tests.AddIn.xml", "<configuration><addIns name=\"addIns\">"
				+ "<section name=\"Mail\"><Server>smtp</Server></section></addIns></configuration>");

			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				Assert.Equal("smtp", GetString(configuration.GetSection(new ConfigurationLocator("Tests.AddIn"), "Mail"), "Server"));
			}
		}

		[Fact]
		public void SavingAndDeletingSectionsChangesTheFile()
		{
			RampConfigurationLocator locator = new RampConfigurationLocator("Tests.Save", null, null);
			string path = TestFiles.Write("Tests.Save.xml", TestFiles.Component(
				"<Title>Old</Title><section name=\"Mail\"><Server>smtp</Server></section><section name=\"Web\"><Port>80</Port></section>"));

			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				ConfigurationSection root = configuration.GetRootSection(locator);
				// The root CRC before the edit; SetSection must return a different one once Title
				// has changed.
				int oldCrc = root.CrcValue;
				root.SetParameter(new StringConfigurationParameter("Title", "New", root));
				int crc = configuration.SetSection(locator, root);
				Assert.NotEqual(oldCrc, crc);
				Assert.Contains("<Title>New</Title>", File.ReadAllText(path));
				// Drops the loaded source so the next GetRootSection rereads the file, whose CRC
				// must then match the one SetSection returned.
				configuration.DeleteClientCache(locator);
				root = configuration.GetRootSection(locator);
				Assert.Equal(crc, root.CrcValue);

				ConfigurationSection mail = configuration.GetSection(locator, "Mail");
				mail.SetParameter(new StringConfigurationParameter("Server", "mail.example.com", mail));
				configuration.SetSection(locator, mail);
				Assert.Contains("<Server>mail.example.com</Server>", File.ReadAllText(path));

				// Reports takes Mail's path and the root as its parent, so it is saved as a
				// sibling of Mail directly below the root.
				ConfigurationSection reports = new ConfigurationSection("Reports", mail.Path, root);
				reports.SetParameter(new StringConfigurationParameter("Folder", "reports", reports));
				configuration.SetSections(locator, new ArrayList(new ConfigurationSection[] { reports }));
				// The full form, a leading slash, the component name and then the section, removes
				// Web.
				configuration.DeleteSection(locator, "/Tests.Save/Web");

				configuration.DeleteClientCache(locator);
				Assert.Equal("reports", GetString(configuration.GetSection(locator, "Reports"), "Folder"));
				// A missing section comes back as null rather than throwing.
				Assert.Null(configuration.GetSection(locator, "Web"));
				Assert.Equal("mail.example.com", GetString(configuration.GetSection(locator, "Mail"), "Server"));

				// A section below the root, named with a single leading slash, goes alone.
				configuration.DeleteSection(locator, "/Reports");
				configuration.DeleteClientCache(locator);
				Assert.Null(configuration.GetSection(locator, "Reports"));
				Assert.NotNull(configuration.GetSection(locator, "Mail"));

				// After DeleteAllSections, the reread root has neither subsections nor parameters.
				configuration.DeleteAllSections(locator);
				configuration.DeleteClientCache(locator);
				root = configuration.GetRootSection(locator);
				Assert.False(root.HasSubsections || root.HasParameters);
			}
		}

		[Fact]
		public void VerifyingTheCrcGivesTheNewRootOnlyAfterTheFileChanged()
		{
			RampConfigurationLocator locator = new RampConfigurationLocator("Tests.Verify", null, null);
			string path = TestFiles.Write("Tests.Verify.xml", TestFiles.Component("<Title>Old</Title>"));

			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				// Given the CRC of the loaded root, verification returns null because nothing has
				// changed.
				int crc = configuration.GetRootSection(locator).CrcValue;
				Assert.Null(configuration.VerifyRootSectionCRCValue(locator, crc));

				// Rewriting the file outside the configuration API changes its CRC, so
				// verification now returns the reread root.
				File.WriteAllText(path, TestFiles.Component("<Title>New</Title>"));
				Assert.Equal("New", GetString(configuration.VerifyRootSectionCRCValue(locator, crc), "Title"));
			}
		}

		[Fact]
		public void AUserDictionaryIsSavedAndReadBackByteForByte()
		{
			DictionaryConfigurationLocator locator = new DictionaryConfigurationLocator("Tests", "Preferences");
			// Covers both ends of the byte range, which a round trip through text would not keep
			// intact.
			byte[] content = new byte[] { 0, 1, 2, 254, 255 };

			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				// A dictionary's root section is named by the locator key and holds raw bytes in
				// ConfigurationData.Content rather than parameters.
				ConfigurationSection root = new ConfigurationSection(locator.Key, "/", null);
				root.ConfigurationData.Content = content;
				configuration.SetSection(locator, root);

				Assert.Equal(content, configuration.GetRootSection(locator).ConfigurationData.Content);
				// Asking for the compressed, encrypted, Base64-encoded content type still yields
				// the bytes exactly as saved.
				Assert.Equal(content, configuration.GetRootSection(locator, ConfigurationContentType.CompressedEncryptedBase64Encoded).ConfigurationData.Content);
				Assert.Equal(content, configuration.GetFileContent(locator));
				// The file is stored under Dictionaries as the dictionary name plus .dict and
				// holds exactly the saved bytes.
				Assert.Equal(content, File.ReadAllBytes(Path.Combine(TestFiles.ConfigurationFolder, "Dictionaries", "Preferences.dict")));
			}
		}

		[Fact]
		public void TheObserverSeesACallAndAFailingCallIsAConfigurationException()
		{
			TestFiles.Write("Tests.Observer.xml", TestFiles.Component("<Title>Observed</Title>"));
			RecordingObserver observer = new RecordingObserver();

			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				// The observer is set before the call so that both hooks are recorded.
				configuration.Observer = observer;
				configuration.GetRootSection(new RampConfigurationLocator("Tests.Observer", null, null));
				Assert.Equal(new string[] { "Pre", "Post" }, observer.Calls);

				observer.Calls.Clear();
				// No source kind is registered for OtherLocator, so the call throws after Pre and
				// Post is never recorded.
				ConfigurationException exception = Assert.Throws<ConfigurationException>(delegate { configuration.GetRootSection(new OtherLocator("Tests.Other")); });
				Assert.Contains("ConfigurationSourceCreationError", exception.Message);
				Assert.Equal(new string[] { "Pre" }, observer.Calls);
			}
		}

		[Fact]
		public void TheServiceValuesComeBackFilled()
		{
			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				Assert.False(string.IsNullOrEmpty(configuration.GetProductVersion().ToString()));
				// The service version is the version of the assembly that holds
				// ConfigurationFactory.
				Assert.Equal(typeof(ConfigurationFactory).Assembly.GetName().Version, configuration.GetServiceVersion());
				Assert.Equal("Test", configuration.GetProductDeploymentValues()["Edition"]);
				Assert.Equal(TimeZoneInfo.Local, configuration.GetTrackItServerTimeZoneInfo());
				Assert.Equal(TimeZoneInfo.Local.Id, configuration.GetTrackItServerTimeZoneName());

				InstanceInformation instanceInformation = configuration.GetInstanceInformation();
				// The class name is assembly-qualified, hence the comma after the type's full
				// name.
				Assert.StartsWith(typeof(MultisourceConfigurationImpl.MultisourceConfigurationImpl).FullName + ",", instanceInformation.ImplementationClassName);
				// An instance from the factory runs in process, so it reports Local rather than
				// Service.
				Assert.Equal(ComponentInstanceType.Local.ToString(), instanceInformation.InstanceType);
			}
		}
	}
}
