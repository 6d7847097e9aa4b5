using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using System.Xml;

using TrackIt.Core.Credential;
using TrackIt.Deployment.Common;
using TrackIt.Framework.Component;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	/// <summary>
	/// The implementation of the configuration component. Each configuration locator is served by
	/// its own ConfigurationSource, made on first use from the entry of the source table that
	/// names the locator's class.
	/// </summary>
	public class MultisourceConfigurationImpl
	{
		#region Private Constant Data Members
		private const string ConfigurationSourcesPath = "configuration/configurationSources/source";
		private const string DeploymentValuesSectionName = "deploymentValues";
		#endregion

		#region Private Data Members
		private object _sourcesLock = new object();
		private Dictionary<string, AppConfigInfo> _appConfigInfos;
		private ConfigurationSourceDictionary _sources = new ConfigurationSourceDictionary();
		private InstanceCreationStrategyType _creationStrategyType;
		#endregion

		#region Public Properties
		public InstanceCreationStrategyType CreationStrategyType
		{
			get { return _creationStrategyType; }
			set { _creationStrategyType = value; }
		}

		public bool IsRunning
		{
			get { return true; }
		}
		#endregion

		#region Configuration Methods
		public InstanceInformation GetInstanceInformation()
		{
			return ConfigurationFactory.GetInstanceInformation();
		}

		public ConfigurationSection GetRootSection(ConfigurationLocator locator)
		{
			return GetSource(locator).GetRootSection();
		}

		/// <summary>
		/// The source is read again, so that a change is seen before the file watcher reports it.
		/// </summary>
		/// <returns>null while the root section's CRC is the given one, else the current root section</returns>
		public ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, int rootSectionCRCValue)
		{
			ConfigurationSource source = GetSource(locator);
			MarkSourceChanged(source);

			ConfigurationSection rootSection = source.GetRootSection();
			if (rootSection.CrcValue == rootSectionCRCValue)
			{
				return null;
			}

			return rootSection;
		}

		public ConfigurationSection GetRootSection(ConfigurationLocator locator, ConfigurationContentType contentType)
		{
			return GetSource(locator, contentType).GetRootSection();
		}

		public ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, ConfigurationContentType contentType, int rootSectionCRCValue)
		{
			GetSource(locator, contentType);
			return VerifyRootSectionCRCValue(locator, rootSectionCRCValue);
		}

		public ConfigurationSection GetSection(ConfigurationLocator locator, string sectionName)
		{
			return GetSource(locator).GetSection(sectionName);
		}

		public ConfigurationSection GetSection(ConfigurationLocator locator, string sectionName, ConfigurationContentType contentType)
		{
			return GetSource(locator, contentType).GetSection(sectionName);
		}

		/// <returns>the CRC of the saved root section</returns>
		public int SetSection(ConfigurationLocator locator, ConfigurationSection section)
		{
			ConfigurationSource source = GetSource(locator);
			source.SaveSection(section);
			return source.GetRootSection().CrcValue;
		}

		public void SetSections(ConfigurationLocator locator, IList sections)
		{
			GetSource(locator).SaveSections(sections);
		}

		public void DeleteSection(ConfigurationLocator locator, string sectionName)
		{
			ConfigurationSource source = GetSource(locator);
			// The source deletes from the root section it has loaded.
			source.GetRootSection();
			source.DeleteSection(sectionName);
		}

		public void DeleteAllSections(ConfigurationLocator locator)
		{
			ConfigurationSource source = GetSource(locator);
			source.GetRootSection();
			source.DeleteAllSections();
		}

		/// <summary>
		/// With no client cache in front, the loaded sources read their files again on the next call.
		/// </summary>
		public void ResetAllClientCacheChecksums()
		{
			lock (_sourcesLock)
			{
				foreach (ConfigurationSource source in _sources.Values)
				{
					MarkSourceChanged(source);
				}
			}
		}

		public void ResetClientCacheChecksum(ConfigurationLocator configurationLocator)
		{
			lock (_sourcesLock)
			{
				ConfigurationSource source;
				if (_sources.TryGetValue(configurationLocator.Key, out source))
				{
					MarkSourceChanged(source);
				}
			}
		}

		/// <summary>
		/// With no client cache in front, the loaded sources are dropped.
		/// </summary>
		public void DeleteClientCache()
		{
			lock (_sourcesLock)
			{
				_sources.Clear();
			}
		}

		public void DeleteClientCache(ConfigurationLocator configurationLocator)
		{
			lock (_sourcesLock)
			{
				_sources.Remove(configurationLocator.Key);
			}
		}

		/// <summary>
		/// The informational version of the implementation's assembly.
		/// </summary>
		public ProductVersion GetProductVersion()
		{
			AssemblyInformationalVersionAttribute attribute = (AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(
				typeof(MultisourceConfigurationImpl).Assembly, typeof(AssemblyInformationalVersionAttribute));
			return new ProductVersion(attribute.InformationalVersion);
		}

		/// <summary>
		/// The version of the implementation's assembly.
		/// </summary>
		public Version GetServiceVersion()
		{
			return typeof(MultisourceConfigurationImpl).Assembly.GetName().Version;
		}

		/// <summary>
		/// The values of the deploymentValues section of the program's .config file.
		/// </summary>
		public DeploymentValues GetProductDeploymentValues()
		{
			DeploymentValues deploymentValues = new DeploymentValues();
			NameValueCollection section = (NameValueCollection)ConfigurationManager.GetSection(DeploymentValuesSectionName);
			if (null != section)
			{
				foreach (string name in section.AllKeys)
				{
					deploymentValues[name] = section[name];
				}
			}

			return deploymentValues;
		}

		public byte[] GetFileContent(ConfigurationLocator configurationLocator)
		{
			return ((FileConfigurationSource)GetSource(configurationLocator)).GetFileContent();
		}

		public TimeZoneInfo GetTrackItServerTimeZoneInfo()
		{
			return TimeZoneInfo.Local;
		}

		public string GetTrackItServerTimeZoneName()
		{
			return TimeZoneInfo.Local.Id;
		}
		#endregion

		#region Initialization and Termination
		/// <summary>
		/// Reads the source table.
		/// </summary>
		public void OnInit(SecurityCredentials credentials)
		{
			lock (_sourcesLock)
			{
				ReadSourceTable();
			}
		}

		/// <summary>
		/// Drops the loaded sources and reads the source table again from the .config file.
		/// </summary>
		public void OnReinit(SecurityCredentials credentials)
		{
			lock (_sourcesLock)
			{
				_sources.Clear();
				ReadSourceTable();
			}
		}

		/// <summary>
		/// Every proxy shares this one instance, so registering, releasing or disposing a proxy
		/// leaves it as it is.
		/// </summary>
		public void OnRegister()
		{
		}

		public void OnDispose()
		{
		}

		public void OnRelease()
		{
		}
		#endregion

		#region Private Instance Methods
		/// <summary>
		/// Reads the source table, the configurationSources section of the program's .config file:
		/// one &lt;source key="..." sourceClass="..." path="..."/&gt; for each kind of configuration
		/// locator. The key is the locator's class name, sourceClass the type name of the
		/// ConfigurationSource that serves it, and path its folder, absolute or relative to the
		/// program's folder. The file itself is read, so that a reinitialization sees its changes.
		/// </summary>
		private void ReadSourceTable()
		{
			Dictionary<string, AppConfigInfo> appConfigInfos = new Dictionary<string, AppConfigInfo>();
			XmlDocument configurationDocument = new XmlDocument();
			configurationDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

			foreach (XmlElement sourceElement in configurationDocument.SelectNodes(ConfigurationSourcesPath))
			{
				AppConfigInfo appConfigInfo = new AppConfigInfo();
				appConfigInfo.Key = sourceElement.GetAttribute("key");
				appConfigInfo.SourceClass = sourceElement.GetAttribute("sourceClass");
				appConfigInfo.Path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sourceElement.GetAttribute("path"));
				appConfigInfos[appConfigInfo.Key] = appConfigInfo;
			}

			_appConfigInfos = appConfigInfos;
		}

		private ConfigurationSource GetSource(ConfigurationLocator locator)
		{
			lock (_sourcesLock)
			{
				ConfigurationSource source;
				if (!_sources.TryGetValue(locator.Key, out source))
				{
					source = CreateSource(locator);
					_sources.Add(locator.Key, source);
				}

				return source;
			}
		}

		/// <summary>
		/// A file source takes the content type first, and is read again when it changes.
		/// </summary>
		private ConfigurationSource GetSource(ConfigurationLocator locator, ConfigurationContentType contentType)
		{
			ConfigurationSource source = GetSource(locator);
			FileConfigurationSource fileSource = source as FileConfigurationSource;
			if (null != fileSource
				&& fileSource.ConfigurationContentType != contentType)
			{
				fileSource.ConfigurationContentType = contentType;
				fileSource.SourceChanged = true;
			}

			return source;
		}

		private ConfigurationSource CreateSource(ConfigurationLocator locator)
		{
			AppConfigInfo appConfigInfo;
			Type sourceType = null;
			if (_appConfigInfos.TryGetValue(locator.GetType().Name, out appConfigInfo))
			{
				sourceType = Type.GetType(appConfigInfo.SourceClass);
			}

			if (null == sourceType)
			{
				throw new ConfigurationException(ConfigurationErrorCode.ConfigurationSourceCreationError,
					"No configuration source for locator of type: " + locator.GetType().FullName);
			}

			ConfigurationSource source = (ConfigurationSource)Activator.CreateInstance(sourceType);
			source.Initialize(appConfigInfo, locator);
			return source;
		}

		private static void MarkSourceChanged(ConfigurationSource source)
		{
			FileConfigurationSource fileSource = source as FileConfigurationSource;
			if (null != fileSource)
			{
				fileSource.SourceChanged = true;
			}
		}
		#endregion
	}
}
