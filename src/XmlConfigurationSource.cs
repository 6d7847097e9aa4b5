using System;
using System.Collections;
using System.IO;
using System.Xml;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	/// <summary>
	/// Source over an XML file whose root element lies at RootSectionPath. Each save rewrites the
	/// file and recomputes the CRC.
	/// </summary>
	public abstract class XmlConfigurationSource : FileConfigurationSource
	{
		private String _rootSectionPath;

		public String RootSectionPath
		{
			get { return this._rootSectionPath; }
			set { this._rootSectionPath = value; }
		}

		protected XmlConfigurationSource()
		{
		}

		public override ConfigurationSection GetSection(string sectionName)
		{
			// Load reads the file only when it changed since the last read.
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
			if (section.IsRoot)
			{
				RootConfigurationSection = section;
			}
			else
			{
				// section.Path names the parent section that holds it.
				ConfigurationSection sectionContainer = GetSection(section.Path);
				sectionContainer.SetSubsection(section);
			}

			Save();
		}

		public override void SaveSections(IList sections)
		{
			foreach (object objSection in sections)
			{
				ConfigurationSection section = (ConfigurationSection)objSection;
				ConfigurationSection parentSection = GetSection(section.Path);

				//Sets child or itself as a root section. 
				//If section already exists, IConfigurable[] is replaced.
				parentSection.SetSubsection(section);
			}

			Save();
		}

		public override void DeleteSection(string sectionName)
		{
			// For a/b/c, index is 3, the parent is a/b and the child c.
			int index = sectionName.LastIndexOf("/");

			// A name with no '/' or only a leading one that resolves to the root clears its
			// content but keeps the root object.
			if (index <= 0 && GetSection(sectionName) == RootConfigurationSection)
			{
				RootConfigurationSection.DeleteAllSubsections();
				RootConfigurationSection.DeleteAllParameters();
			}
			else
			{
				// Math.Max turns -1 into 0, so a top-level name looks up parent "".
				String parentSectionName = sectionName.Substring(0, Math.Max(index, 0));

				ConfigurationSection parentSection = GetSection(parentSectionName);

				if (parentSection.HasSubsections)
				{
					parentSection.DeleteSubsection(sectionName.Substring(sectionName.LastIndexOf("/") + 1));
				}
			}

			Save();
		}

		public override void DeleteAllSections()
		{
			if (null != RootConfigurationSection)
			{
				RootConfigurationSection.DeleteAllSubsections();
				RootConfigurationSection.DeleteAllParameters();

				Save();
			}
		}


		public override void SaveParameter(ConfigurationParameter parameter)
		{
			ConfigurationSection sectionContainer = GetSection(parameter.Path);
			sectionContainer.SetParameter(parameter);

			Save();
		}


		public override void DeleteParameter(string sectionName, string parameterName)
		{
			ConfigurationSection sectionContainer = GetSection(sectionName);
			if (sectionContainer.HasParameters)
			{
				sectionContainer.DeleteParameter(parameterName);
			}

			Save();
		}

		protected override void LoadCore()
		{
			try
			{
				base.LoadCore();

				// A changed file starts a fresh tree so entries removed from the file do not
				// linger. From Load, SourceChanged is still true here.
				if (SourceChanged
					|| null == RootConfigurationSection)
				{
					RootConfigurationSection = new ConfigurationSection(Name, "/", null);
				}

				XmlDocument xmlDoc = null;
				XmlNode xmlNode = null;
				int crc = 0;


				// CRC over the raw file bytes, then the stream is rewound so the parser sees the
				// whole file.
				using (FileStream fileStream = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					// Calculate CRC detection value from XML File content.
					crc = ChecksumUtility.GetAdler32Value(fileStream);

					// Reset to the beginning of the stream.
					fileStream.Position = 0;

					XmlConfigurationHelper.LoadXmlDocument(
						fileStream,
						RootSectionPath,
						ref xmlDoc, // Return param
						ref xmlNode // Return param
						);
				}

				// Convert XML data into a CDOM Structure
				XmlConfigurationHelper.PopulateCdomFromXml(xmlNode, RootConfigurationSection);

				// Populate CRC value for this root data structure
				RootConfigurationSection.CrcValue = crc;
			}
			catch (XmlException exception)
			{
				String errorMessage = String.Format("Invalid XML file: {0} - {1}", Path, exception.Message);
				// The new message names the file; only the original message text is carried over.
				throw new XmlException(errorMessage);
			}
			catch (Exception)
			{
				throw;
			}
		}

		protected override void SaveCore()
		{
			if (null == RootConfigurationSection)
			{
				return;
			}

			// Raw content from an encrypted type is written as bytes by the base; only otherwise
			// is the tree turned into XML.
			if (RootConfigurationSection.ConfigurationData.Length > 0)
			{
				base.SaveCore();
				return;
			}

			FileStream readFileStream = null;

			try
			{
				XmlDocument xmlDoc = null;
				XmlNode xmlNode = null;
				// An existing file is loaded so the tree is written into its document; a missing
				// file gets a new document.
				if (File.Exists(Path))
				{
					readFileStream = new FileStream(Path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
					XmlConfigurationHelper.LoadXmlDocument(
						readFileStream,
						RootSectionPath,
						ref xmlDoc,	// Return param
						ref xmlNode	// Return param
						);
				}
				else
				{
					XmlConfigurationHelper.CreateXmlDocument(
						RootSectionPath,
						ref xmlDoc,	// Return param
						ref xmlNode	// Return param
						);
				}

				XmlConfigurationHelper.PopulateXmlFromCdom(RootConfigurationSection, xmlDoc, xmlNode);

				if (null == readFileStream)
				{
					// The file is created only once the document is built. The watcher is added
					// now, since AddFileWatcher skips missing files.
					readFileStream = new FileStream(Path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
					AddFileWatcher(Path);
				}

				// readFileStream is no longer needed, but we reuse it, and seek the beginning of the stream.
				readFileStream.Seek(0, SeekOrigin.Begin);

				// XmlDocument.Save(), saves the data into the FileStream but, PRESERVES the existing data.
				// Therefore, we need to wipe out anything that might've previously existed.
				// I.e. If previous data was 654 bytes, but new data is 456 bytes, we don't want to save
				// 654 bytes total, with 456 bytes of new data, followed by 198 bytes of old data.
				readFileStream.SetLength(readFileStream.Position);

				// Save out XML into FileStream object.
				xmlDoc.Save(readFileStream);

				// Save out contents of XML document to file stream
				readFileStream.Flush();

				// Seek the beginning of the stream before reading stream to compute Adler32
				readFileStream.Seek(0, SeekOrigin.Begin);
				// Same Adler32 over the file bytes as LoadCore computes, so reloading the
				// unchanged file gives the same CRC.
				RootConfigurationSection.CrcValue = ChecksumUtility.GetAdler32Value(readFileStream);
			}
			finally
			{
				if (null != readFileStream)
				{
					readFileStream.Close();
					readFileStream.Dispose();
				}
			}
		}
	}
}
