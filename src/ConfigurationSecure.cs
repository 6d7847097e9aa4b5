/*
 * Forwards every member of the delegator interface to the one MultisourceConfigurationImpl given
 * to its constructor, with no state or checks of its own. Results, null returns and exceptions
 * pass through unchanged, so a caller sees exactly what the implementation does. The lifecycle
 * calls are forwarded too, and the init data is cast to SecurityCredentials on the way.
 */
using System;
using System.Collections;
using TrackIt.Core.Credential;
using TrackIt.Deployment.Common;
using TrackIt.Framework.Component;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	/// <summary>
	/// The delegator of the in-process configuration: hands each call to the implementation.
	/// </summary>
	public sealed class ConfigurationSecure : IConfigurationSecureDelegator
	{
		#region Private Data Members
		/// <summary>
		/// Set once by the constructor and read by every member, so all calls through this
		/// delegator share the implementation's source table and loaded sources.
		/// </summary>
		private MultisourceConfigurationImpl _implementation;
		#endregion

		#region Constructors
		public ConfigurationSecure(MultisourceConfigurationImpl implementation)
		{
			_implementation = implementation;
		}
		#endregion

		#region IConfigurationSecureDelegator Implementation
		public bool IsRunning
		{
			get { return _implementation.IsRunning; }
		}

		public InstanceInformation GetInstanceInformation()
		{
			return _implementation.GetInstanceInformation();
		}

		public ConfigurationSection GetRootSection(ConfigurationLocator locator)
		{
			return _implementation.GetRootSection(locator);
		}

		/// <summary>
		/// Returns null while the root section's CRC still equals rootSectionCRCValue, and the
		/// current root section otherwise, so a null tells the caller its copy is still current.
		/// </summary>
		public ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, int rootSectionCRCValue)
		{
			return _implementation.VerifyRootSectionCRCValue(locator, rootSectionCRCValue);
		}

		public ConfigurationSection GetRootSection(ConfigurationLocator locator, ConfigurationContentType contentType)
		{
			return _implementation.GetRootSection(locator, contentType);
		}

		/// <summary>
		/// The implementation first sets the content type on a file source and only then compares
		/// the CRC.
		/// </summary>
		public ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, ConfigurationContentType contentType, int rootSectionCRCValue)
		{
			return _implementation.VerifyRootSectionCRCValue(locator, contentType, rootSectionCRCValue);
		}

		public ConfigurationSection GetSection(ConfigurationLocator locator, string sectionName)
		{
			return _implementation.GetSection(locator, sectionName);
		}

		public ConfigurationSection GetSection(ConfigurationLocator locator, string sectionName, ConfigurationContentType contentType)
		{
			return _implementation.GetSection(locator, sectionName, contentType);
		}

		/// <summary>
		/// Returns the CRC of the root section after the save, which a later
		/// VerifyRootSectionCRCValue call can compare against.
		/// </summary>
		public int SetSection(ConfigurationLocator locator, ConfigurationSection section)
		{
			return _implementation.SetSection(locator, section);
		}

		public void SetSections(ConfigurationLocator locator, IList sections)
		{
			_implementation.SetSections(locator, sections);
		}

		public void DeleteSection(ConfigurationLocator locator, string sectionName)
		{
			_implementation.DeleteSection(locator, sectionName);
		}

		public void DeleteAllSections(ConfigurationLocator locator)
		{
			_implementation.DeleteAllSections(locator);
		}

		/// <summary>
		/// In the implementation these mark loaded file sources as changed, so each one reads its
		/// file again on its next call. Locators that were never loaded are left alone.
		/// </summary>
		public void ResetAllClientCacheChecksums()
		{
			_implementation.ResetAllClientCacheChecksums();
		}

		public void ResetClientCacheChecksum(ConfigurationLocator configurationLocator)
		{
			_implementation.ResetClientCacheChecksum(configurationLocator);
		}

		/// <summary>
		/// Drops every loaded source, and the next call for a locator creates a new one from the
		/// source table.
		/// </summary>
		public void DeleteClientCache()
		{
			_implementation.DeleteClientCache();
		}

		public void DeleteClientCache(ConfigurationLocator configurationLocator)
		{
			_implementation.DeleteClientCache(configurationLocator);
		}

		public ProductVersion GetProductVersion()
		{
			return _implementation.GetProductVersion();
		}

		public Version GetServiceVersion()
		{
			return _implementation.GetServiceVersion();
		}

		public DeploymentValues GetProductDeploymentValues()
		{
			return _implementation.GetProductDeploymentValues();
		}

		/// <summary>
		/// The implementation casts the locator's source to FileConfigurationSource, so a locator
		/// served by any other kind of source fails with an InvalidCastException.
		/// </summary>
		public byte[] GetFileContent(ConfigurationLocator configurationLocator)
		{
			return _implementation.GetFileContent(configurationLocator);
		}

		public TimeZoneInfo GetTrackItServerTimeZoneInfo()
		{
			return _implementation.GetTrackItServerTimeZoneInfo();
		}

		public string GetTrackItServerTimeZoneName()
		{
			return _implementation.GetTrackItServerTimeZoneName();
		}
		#endregion

		#region Initialization and Termination
		/// <summary>
		/// Dispose only forwards to OnDispose, which the implementation leaves empty because every
		/// proxy shares it, so disposing this delegator keeps the loaded sources.
		/// </summary>
		public void Dispose()
		{
			OnDispose();
		}

		/// <summary>
		/// initData must be null or a SecurityCredentials, because any other type makes the cast
		/// throw. OnInit reads the source table, and OnReinit drops the loaded sources before
		/// reading it again.
		/// </summary>
		public void OnInit(object initData)
		{
			_implementation.OnInit((SecurityCredentials)initData);
		}

		public void OnReinit(object initData)
		{
			_implementation.OnReinit((SecurityCredentials)initData);
		}

		public void OnRegister()
		{
			_implementation.OnRegister();
		}

		public void OnDispose()
		{
			_implementation.OnDispose();
		}

		public void OnRelease()
		{
			_implementation.OnRelease();
		}
		#endregion
	}
}
