/*
 * Abstract contract of the configuration component, in which every member is abstract. Apart from
 * Observer, Host, Port and Dispose, its members are those of ConfigurationInterceptor and
 * IConfigurationSecureDelegator. A caller of the remote form sets Host and Port, then calls OnInit
 * before reading sections, and disposes the object when done, as the example program does.
 */
using System;
using System.Collections;
using TrackIt.Deployment.Common;
using TrackIt.Framework.Component;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// The configuration component: reads and writes the configuration sections of the product's
	/// components. ConfigurationLocal serves it in process, ConfigurationRemote through the
	/// configuration service.
	/// </summary>
	public abstract class Configuration : IDisposable
	{
		#region Properties
		/// <summary>
		/// Sees each call before and after it runs.
		/// </summary>
		public abstract AbstractConfigurationObserver Observer { get; set; }

		/// <summary>
		/// The host of the configuration service.
		/// </summary>
		public abstract string Host { get; set; }

		/// <summary>
		/// The port of the configuration service.
		/// </summary>
		public abstract int Port { get; set; }

		public abstract bool IsRunning { get; }
		#endregion

		#region Configuration Methods
		/// <summary>
		/// Has no Pre or Post hook in AbstractConfigurationObserver, unlike the section and cache
		/// calls.
		/// </summary>
		public abstract InstanceInformation GetInstanceInformation();

		public abstract ConfigurationSection GetRootSection(ConfigurationLocator locator);

		/// <summary>
		/// Takes a checksum value besides the locator; ConfigurationSection zeroes its own CrcValue
		/// whenever it or a section below it changes.
		/// </summary>
		public abstract ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, int rootSectionCRCValue);

		public abstract ConfigurationSection GetRootSection(ConfigurationLocator locator, ConfigurationContentType contentType);

		public abstract ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, ConfigurationContentType contentType, int rootSectionCRCValue);

		public abstract ConfigurationSection GetSection(ConfigurationLocator locator, string sectionName);

		public abstract ConfigurationSection GetSection(ConfigurationLocator locator, string sectionName, ConfigurationContentType contentType);

		public abstract int SetSection(ConfigurationLocator locator, ConfigurationSection section);

		/// <summary>
		/// The sections come in an untyped IList, so the compiler checks nothing about the items.
		/// </summary>
		public abstract void SetSections(ConfigurationLocator locator, IList sections);

		public abstract void DeleteSection(ConfigurationLocator locator, string sectionName);

		public abstract void DeleteAllSections(ConfigurationLocator locator);

		public abstract void ResetAllClientCacheChecksums();

		public abstract void ResetClientCacheChecksum(ConfigurationLocator configurationLocator);

		public abstract void DeleteClientCache();

		public abstract void DeleteClientCache(ConfigurationLocator configurationLocator);

		public abstract ProductVersion GetProductVersion();

		public abstract Version GetServiceVersion();

		public abstract DeploymentValues GetProductDeploymentValues();

		public abstract byte[] GetFileContent(ConfigurationLocator configurationLocator);

		public abstract TimeZoneInfo GetTrackItServerTimeZoneInfo();

		public abstract string GetTrackItServerTimeZoneName();
		#endregion

		#region Initialization and Termination
		/// <summary>
		/// Dispose and OnDispose are separate abstract members; an implementation decides how they
		/// relate.
		/// </summary>
		public abstract void Dispose();

		/// <summary>
		/// The example program passes null here for the remote form.
		/// </summary>
		public abstract void OnInit(object initData);

		public abstract void OnReinit(object initData);

		public abstract void OnRegister();

		public abstract void OnDispose();

		public abstract void OnRelease();
		#endregion
	}
}
