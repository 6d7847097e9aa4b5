using System;
using System.Collections;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	/// <summary>
	/// Serves a file whose whole content is the root section's ConfigurationData, whatever its
	/// content type, with the Adler-32 checksum of its bytes as CRC. Saving a section overwrites the
	/// file with its root section's data. Such a file has no parameters.
	/// </summary>
	public abstract class FileOverwriteSource : FileConfigurationSource
	{
		#region Constructors
		protected FileOverwriteSource()
		{
		}
		#endregion

		#region Overriden Parent Instance Methods
		public override ConfigurationSection GetSection(string sectionName)
		{
			Load();
			return ConfigurationSection.GetSubSection(RootConfigurationSection, sectionName);
		}

		public override ConfigurationSection GetRootSection()
		{
			Load();
			return RootConfigurationSection;
		}

		public override void SaveSection(ConfigurationSection section)
		{
			ConfigurationSection rootSection = section;
			while (!rootSection.IsRoot)
			{
				rootSection = rootSection.ParentSection;
			}

			RootConfigurationSection = rootSection;
			Save();
		}

		public override void SaveSections(IList sections)
		{
			foreach (ConfigurationSection section in sections)
			{
				SaveSection(section);
			}
		}

		/// <summary>
		/// The file is one piece of data, so deleting a section leaves the file empty.
		/// </summary>
		public override void DeleteSection(string sectionName)
		{
			DeleteAllSections();
		}

		public override void DeleteAllSections()
		{
			RootConfigurationSection = new ConfigurationSection(Name, "/", null);
			Save();
		}

		public override void SaveParameter(ConfigurationParameter parameter)
		{
			throw new ConfigurationException(ConfigurationErrorCode.InvalidConfigurationParameter,
				"A file of opaque data has no parameters: " + Path);
		}

		public override void DeleteParameter(string sectionName, string parameterName)
		{
			throw new ConfigurationException(ConfigurationErrorCode.InvalidConfigurationParameter,
				"A file of opaque data has no parameters: " + Path);
		}

		protected override void LoadCore()
		{
			RootConfigurationSection = new ConfigurationSection(Name, "/", null);

			// Checks the file, and loads an encrypted file as opaque data.
			base.LoadCore();

			// A plain text file is opaque data as well.
			if (ConfigurationContentType == ConfigurationContentType.Plaintext)
			{
				RootConfigurationSection.ConfigurationData.Content = GetFileContent();
				RootConfigurationSection.CrcValue = ChecksumUtility.GetAdler32Value(RootConfigurationSection.ConfigurationData.Content);
			}
		}
		#endregion
	}
}
