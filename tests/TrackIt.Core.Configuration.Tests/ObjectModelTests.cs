/*
 * Checks the section and parameter model: a component file is loaded, saved back, and reread from
 * disk, and every typed parameter, attribute and nested section must come through intact, under a
 * German culture as well. It also covers how ConfigurationSection.GetSubSection resolves full and
 * relative paths, and how editing a loaded section resets the root CRC to zero until verification
 * reloads the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using TrackIt.Core.Configuration.MultisourceConfigurationImpl;
using Xunit;

namespace TrackIt.Core.Configuration.Tests
{
	public class ObjectModelTests
	{
		[Fact]
		public void LoadingAndSavingAComponentKeepsItsParametersAttributesAndSections()
		{
			RampConfigurationLocator locator = new RampConfigurationLocator("Tests.RoundTrip", null, null);
			// The type attribute chooses the parameter class, untyped elements become strings,
			// repeated value children form a list, and unit is kept as an attribute.
			TestFiles.Write("Tests.RoundTrip.xml", TestFiles.Component(
				"<Title>Help desk</Title>"
				+ "<Notes type=\"Text\">Line one</Notes>"
				+ "<MaxUsers type=\"Int\" unit=\"users\">25</MaxUsers>"
				+ "<Ratio type=\"Float\">0.33333334</Ratio>"
				+ "<Started type=\"Calendar\">2026-01-15</Started>"
				+ "<Backup type=\"DateTime\">2026-01-15T10:30:00.1234567</Backup>"
				+ "<Tables><value>Tickets</value><value>Users</value></Tables>"
				+ "<section name=\"Database\"><section name=\"Pool\"><Size type=\"Int\">10</Size></section></section>"));

			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				// Saving the just-loaded root writes it back in the code's own format, so the
				// reread below tests the writer as well as the reader.
				configuration.SetSection(locator, configuration.GetRootSection(locator));
				// Drops the loaded source, so that the file is read again.
				configuration.DeleteClientCache(locator);

				Dictionary<string, ConfigurationParameter> parameters = configuration.GetRootSection(locator).GetParameters();
				Assert.Equal("Help desk", ((StringConfigurationParameter)parameters["Title"]).Value);
				Assert.Equal("Line one", ((TextConfigurationParameter)parameters["Notes"]).Value);
				Assert.Equal(25, ((IntegerConfigurationParameter)parameters["MaxUsers"]).Value);
				Assert.Equal("users", parameters["MaxUsers"].GetAttributes()["unit"].Value);
				// 0.33333334 is the shortest text that parses to the float nearest one third, so
				// the value must not drift through the save.
				Assert.Equal(1f / 3f, ((FloatConfigurationParameter)parameters["Ratio"]).Value);
				Assert.Equal(new DateTime(2026, 1, 15), ((DateConfigurationParameter)parameters["Started"]).Value);
				// Seven fractional digits are whole ticks, so 0.1234567 seconds is 1234567 ticks.
				Assert.Equal(new DateTime(2026, 1, 15, 10, 30, 0).AddTicks(1234567), ((DateTimeConfigurationParameter)parameters["Backup"]).Value);
				Assert.Equal(new string[] { "Tickets", "Users" }, ((ListConfigurationParameter)parameters["Tables"]).Value);

				// Nested sections are reached with a slash-separated path relative to the root.
				ConfigurationSection pool = configuration.GetSection(locator, "Database/Pool");
				Assert.Equal(10, ((IntegerConfigurationParameter)pool.GetParameters()["Size"]).Value);
			}
		}

		[Fact]
		public void NumbersAndDatesAreReadAndSavedTheSameUnderAnotherCulture()
		{
			RampConfigurationLocator locator = new RampConfigurationLocator("Tests.Culture", null, null);
			TestFiles.Write("Tests.Culture.xml", TestFiles.Component(
				"<Ratio type=\"Float\">2.5</Ratio><Backup type=\"DateTime\">01/02/2026 10:30:00</Backup>"));
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// The culture is changed before the instance loads the file and is restored in
			// finally.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");

			try
			{
				using (Configuration configuration = ConfigurationFactory.GetInstance())
				{
					configuration.SetSection(locator, configuration.GetRootSection(locator));
					configuration.DeleteClientCache(locator);

					Dictionary<string, ConfigurationParameter> parameters = configuration.GetRootSection(locator).GetParameters();
					Assert.Equal(2.5f, ((FloatConfigurationParameter)parameters["Ratio"]).Value);
					Assert.Equal(new DateTime(2026, 1, 2, 10, 30, 0), ((DateTimeConfigurationParameter)parameters["Backup"]).Value);
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void GetSubSectionTakesFullAndRelativeNames()
		{
			// Each section is given its parent's path, so a sits at /Root and b at /Root/a;
			// SetSubsection links them downward.
			ConfigurationSection root = new ConfigurationSection("Root", "/", null);
			ConfigurationSection a = new ConfigurationSection("a", "/Root", root);
			ConfigurationSection b = new ConfigurationSection("b", "/Root/a", a);
			root.SetSubsection(a);
			a.SetSubsection(b);

			Assert.Same(b, ConfigurationSection.GetSubSection(root, "/Root/a/b"));
			Assert.Same(b, ConfigurationSection.GetSubSection(root, "a/b"));
			Assert.Same(b, ConfigurationSection.GetSubSection(a, "b"));
			// The slash, the root's own full name and the empty string all resolve to the root
			// itself.
			Assert.Same(root, ConfigurationSection.GetSubSection(root, "/"));
			Assert.Same(root, ConfigurationSection.GetSubSection(root, "/Root"));
			Assert.Same(root, ConfigurationSection.GetSubSection(root, string.Empty));
			// An unknown name at any step gives null, not an exception.
			Assert.Null(ConfigurationSection.GetSubSection(root, "a/c"));
			Assert.Null(ConfigurationSection.GetSubSection(root, "/Root/c/b"));
		}

		[Fact]
		public void ChangingALoadedSectionClearsTheCrcUpToTheRoot()
		{
			RampConfigurationLocator locator = new RampConfigurationLocator("Tests.Crc", null, null);
			TestFiles.Write("Tests.Crc.xml", TestFiles.Component(
				"<section name=\"Database\"><section name=\"Pool\"><Size type=\"Int\">10</Size></section></section>"));

			using (Configuration configuration = ConfigurationFactory.GetInstance())
			{
				ConfigurationSection root = configuration.GetRootSection(locator);
				ConfigurationSection pool = configuration.GetSection(locator, "Database/Pool");
				// A freshly loaded root carries a nonzero CRC.
				Assert.NotEqual(0, root.CrcValue);

				pool.DeleteParameter("Size");
				// Deleting a parameter two levels down zeroes the root CRC, so a change anywhere
				// below shows at the root.
				Assert.Equal(0, root.CrcValue);

				// The changed root is the loaded one: verifying reads the file again.
				root = configuration.VerifyRootSectionCRCValue(locator, 0);
				Assert.NotEqual(0, root.CrcValue);
				// Replacing the raw content of a subsection also counts as a change.
				ConfigurationSection.GetSubSection(root, "Database").ConfigurationData.Content = new byte[] { 1 };
				Assert.Equal(0, root.CrcValue);
			}
		}
	}
}
