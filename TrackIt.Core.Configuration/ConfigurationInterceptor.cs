/*
 * Forwarding layer between a configuration and its IConfigurationSecureDelegator. Each
 * configuration method and each lifecycle call but OnInit passes its arguments to SecureDelegator
 * and returns its result unchanged. Every member is virtual, so a subclass can change one call and
 * leave the rest forwarding. OnInit only keeps the credentials, so it may run before
 * SecureDelegator is set; any other member needs SecureDelegator set first, or it throws
 * NullReferenceException.
 */
using System;
using System.Collections;
using TrackIt.Core.Credential;
using TrackIt.Deployment.Common;
using TrackIt.Framework.Component;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// Stands in front of a Configuration's delegator: each call is handed on to the SecureDelegator.
	/// A program selects a subclass, such as a client cache, with the app setting
	/// ConfigurationInterceptorClass.
	/// </summary>
	public class ConfigurationInterceptor
	{
		#region Private Data Members
		/// <summary>
		/// Set only through the SecureDelegator setter, which accepts any value, null included.
		/// </summary>
		private IConfigurationSecureDelegator _secureDelegator;
		/// <summary>
		/// Set only by OnInit; OnReinit leaves it as it was.
		/// </summary>
		private SecurityCredentials _credentials;
		#endregion

		#region Properties
		public IConfigurationSecureDelegator SecureDelegator
		{
			get { return _secureDelegator; }
			set { _secureDelegator = value; }
		}

		/// <summary>
		/// The credentials given to OnInit.
		/// </summary>
		protected SecurityCredentials Credentials
		{
			// Read-only and protected: only subclasses see the credentials, and they cannot
			// replace them.
			get { return _credentials; }
		}

		public virtual bool IsRunning
		{
			// Reports the delegator's state, not the interceptor's own.
			get { return SecureDelegator.IsRunning; }
		}
		#endregion

		#region Configuration Methods
		public virtual InstanceInformation GetInstanceInformation()
		{
			return SecureDelegator.GetInstanceInformation();
		}

		public virtual ConfigurationSection GetRootSection(ConfigurationLocator locator)
		{
			return SecureDelegator.GetRootSection(locator);
		}

		public virtual ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, int rootSectionCRCValue)
		{
			return SecureDelegator.VerifyRootSectionCRCValue(locator, rootSectionCRCValue);
		}

		public virtual ConfigurationSection GetRootSection(ConfigurationLocator locator, ConfigurationContentType contentType)
		{
			return SecureDelegator.GetRootSection(locator, contentType);
		}

		public virtual ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, ConfigurationContentType contentType, int rootSectionCRCValue)
		{
			return SecureDelegator.VerifyRootSectionCRCValue(locator, contentType, rootSectionCRCValue);
		}

		public virtual ConfigurationSection GetSection(ConfigurationLocator locator, string sectionName)
		{
			return SecureDelegator.GetSection(locator, sectionName);
		}

		public virtual ConfigurationSection GetSection(ConfigurationLocator locator, string sectionName, ConfigurationContentType contentType)
		{
			return SecureDelegator.GetSection(locator, sectionName, contentType);
		}

		public virtual int SetSection(ConfigurationLocator locator, ConfigurationSection section)
		{
			// Returns the delegator's int as is; this layer gives it no meaning.
			return SecureDelegator.SetSection(locator, section);
		}

		public virtual void SetSections(ConfigurationLocator locator, IList sections)
		{
			// The untyped list is handed on without being checked or copied here.
			SecureDelegator.SetSections(locator, sections);
		}

		public virtual void DeleteSection(ConfigurationLocator locator, string sectionName)
		{
			SecureDelegator.DeleteSection(locator, sectionName);
		}

		public virtual void DeleteAllSections(ConfigurationLocator locator)
		{
			SecureDelegator.DeleteAllSections(locator);
		}

		public virtual void ResetAllClientCacheChecksums()
		{
			SecureDelegator.ResetAllClientCacheChecksums();
		}

		public virtual void ResetClientCacheChecksum(ConfigurationLocator configurationLocator)
		{
			SecureDelegator.ResetClientCacheChecksum(configurationLocator);
		}

		public virtual void DeleteClientCache()
		{
			SecureDelegator.DeleteClientCache();
		}

		public virtual void DeleteClientCache(ConfigurationLocator configurationLocator)
		{
			SecureDelegator.DeleteClientCache(configurationLocator);
		}

		public virtual ProductVersion GetProductVersion()
		{
			return SecureDelegator.GetProductVersion();
		}

		public virtual Version GetServiceVersion()
		{
			return SecureDelegator.GetServiceVersion();
		}

		public virtual DeploymentValues GetProductDeploymentValues()
		{
			return SecureDelegator.GetProductDeploymentValues();
		}

		public virtual byte[] GetFileContent(ConfigurationLocator configurationLocator)
		{
			return SecureDelegator.GetFileContent(configurationLocator);
		}

		public virtual TimeZoneInfo GetTrackItServerTimeZoneInfo()
		{
			return SecureDelegator.GetTrackItServerTimeZoneInfo();
		}

		public virtual string GetTrackItServerTimeZoneName()
		{
			return SecureDelegator.GetTrackItServerTimeZoneName();
		}
		#endregion

		#region Initialization and Termination
		/// <summary>
		/// Keeps the credentials. The SecureDelegator is set after this call.
		/// </summary>
		public virtual void OnInit(object initData)
		{
			// Throws InvalidCastException when initData is not SecurityCredentials; a null
			// initData passes and leaves the credentials null. Nothing reaches the delegator,
			// which is why this call alone works with SecureDelegator unset.
			_credentials = (SecurityCredentials)initData;
		}

		public virtual void OnReinit(object initData)
		{
			// Forwards the new data but does not replace the credentials, so Credentials still
			// gives what OnInit kept.
			SecureDelegator.OnReinit(initData);
		}

		public virtual void OnRegister()
		{
			SecureDelegator.OnRegister();
		}

		public virtual void OnDispose()
		{
			// ConfigurationInterceptor is not IDisposable; this hands on OnDispose, not the
			// delegator's Dispose.
			SecureDelegator.OnDispose();
		}

		public virtual void OnRelease()
		{
			SecureDelegator.OnRelease();
		}
		#endregion
	}
}
