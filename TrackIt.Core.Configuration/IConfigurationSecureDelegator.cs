/*
 * The set of calls that ConfigurationInterceptor forwards to: the configuration methods, IsRunning
 * and the lifecycle calls of Configuration, with Dispose coming from IDisposable instead of being
 * declared here. ConfigurationInterceptor forwards every member but OnInit and Dispose, so an
 * implementation must be initialized and disposed by code other than the interceptor.
 */
using System;
using System.Collections;
using TrackIt.Deployment.Common;
using TrackIt.Framework.Component;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// What an interceptor hands each call on to: the implementation in process, or the configuration
	/// service through its remote proxy.
	/// </summary>
	public interface IConfigurationSecureDelegator : IDisposable
	{
		bool IsRunning { get; }

		InstanceInformation GetInstanceInformation();

		ConfigurationSection GetRootSection(ConfigurationLocator locator);

		ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, int rootSectionCRCValue);

		ConfigurationSection GetRootSection(ConfigurationLocator locator, ConfigurationContentType contentType);

		ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, ConfigurationContentType contentType, int rootSectionCRCValue);

		ConfigurationSection GetSection(ConfigurationLocator locator, string sectionName);

		ConfigurationSection GetSection(ConfigurationLocator locator, string sectionName, ConfigurationContentType contentType);

		/// <summary>
		/// Returns an int the interceptor hands back to its caller unchanged.
		/// </summary>
		int SetSection(ConfigurationLocator locator, ConfigurationSection section);

		void SetSections(ConfigurationLocator locator, IList sections);

		void DeleteSection(ConfigurationLocator locator, string sectionName);

		void DeleteAllSections(ConfigurationLocator locator);

		void ResetAllClientCacheChecksums();

		void ResetClientCacheChecksum(ConfigurationLocator configurationLocator);

		void DeleteClientCache();

		void DeleteClientCache(ConfigurationLocator configurationLocator);

		ProductVersion GetProductVersion();

		Version GetServiceVersion();

		DeploymentValues GetProductDeploymentValues();

		byte[] GetFileContent(ConfigurationLocator configurationLocator);

		TimeZoneInfo GetTrackItServerTimeZoneInfo();

		string GetTrackItServerTimeZoneName();

		/// <summary>
		/// ConfigurationInterceptor.OnInit does not call this, so the credentials it keeps do not
		/// reach the delegator that way.
		/// </summary>
		void OnInit(object initData);

		void OnReinit(object initData);

		void OnRegister();

		void OnDispose();

		void OnRelease();
	}
}
