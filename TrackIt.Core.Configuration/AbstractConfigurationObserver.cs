/*
 * Base for hooks around the calls of a Configuration, reached through its Observer property. Every
 * method is virtual and empty, so a subclass overrides only the hooks it needs. The methods come
 * in Pre and Post pairs whose parameters match the call they surround. Overloaded calls get
 * overloaded hooks, so a subclass must override each overload to see every form of a call.
 * GetInstanceInformation, IsRunning and the initialization and termination calls have no hooks
 * here.
 */
using System.Collections;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// Sees each call of a Configuration: the Pre method before the call, and the Post method after
	/// it succeeds. Each does nothing unless overridden.
	/// </summary>
	public abstract class AbstractConfigurationObserver
	{
		/// <summary>
		/// Sees only root reads without a content type; reads that name one come to the overload
		/// taking ConfigurationContentType.
		/// </summary>
		public virtual void PreGetRootSection(ConfigurationLocator locator)
		{ }

		public virtual void PostGetRootSection(ConfigurationLocator locator)
		{ }

		/// <summary>
		/// Gets the same checksum value the caller handed to VerifyRootSectionCRCValue.
		/// </summary>
		public virtual void PreVerifyRootSectionCRCValue(ConfigurationLocator locator, int rootSectionCRCValue)
		{ }

		public virtual void PostVerifyRootSectionCRCValue(ConfigurationLocator locator, int rootSectionCRCValue)
		{ }

		public virtual void PreGetRootSection(ConfigurationLocator locator, ConfigurationContentType contentType)
		{ }

		public virtual void PostGetRootSection(ConfigurationLocator locator, ConfigurationContentType contentType)
		{ }

		public virtual void PreVerifyRootSectionCRCValue(ConfigurationLocator locator, ConfigurationContentType contentType, int rootSectionCRCValue)
		{ }

		public virtual void PostVerifyRootSectionCRCValue(ConfigurationLocator locator, ConfigurationContentType contentType, int rootSectionCRCValue)
		{ }

		/// <summary>
		/// Sees section reads by name without a content type; the overload below sees those with
		/// one.
		/// </summary>
		public virtual void PreGetSection(ConfigurationLocator locator, string sectionName)
		{ }

		public virtual void PostGetSection(ConfigurationLocator locator, string sectionName)
		{ }

		public virtual void PreGetSection(ConfigurationLocator locator, string sectionName, ConfigurationContentType contentType)
		{ }

		public virtual void PostGetSection(ConfigurationLocator locator, string sectionName, ConfigurationContentType contentType)
		{ }

		public virtual void PreSetSection(ConfigurationLocator locator, ConfigurationSection section)
		{ }

		public virtual void PostSetSection(ConfigurationLocator locator, ConfigurationSection section)
		{ }

		/// <summary>
		/// The list is a non-generic IList, so an override gets its items as object and must cast
		/// them.
		/// </summary>
		public virtual void PreSetSections(ConfigurationLocator locator, IList sections)
		{ }

		public virtual void PostSetSections(ConfigurationLocator locator, IList sections)
		{ }

		public virtual void PreDeleteSection(ConfigurationLocator locator, string sectionName)
		{ }

		public virtual void PostDeleteSection(ConfigurationLocator locator, string sectionName)
		{ }

		public virtual void PreDeleteAllSections(ConfigurationLocator locator)
		{ }

		public virtual void PostDeleteAllSections(ConfigurationLocator locator)
		{ }

		/// <summary>
		/// Carries no locator; a reset of one locator's checksum comes to
		/// PreResetClientCacheChecksum instead.
		/// </summary>
		public virtual void PreResetAllClientCacheChecksums()
		{ }

		public virtual void PostResetAllClientCacheChecksums()
		{ }

		public virtual void PreResetClientCacheChecksum(ConfigurationLocator configurationLocator)
		{ }

		public virtual void PostResetClientCacheChecksum(ConfigurationLocator configurationLocator)
		{ }

		/// <summary>
		/// This overload takes no locator; a delete for one locator comes to the overload taking
		/// ConfigurationLocator.
		/// </summary>
		public virtual void PreDeleteClientCache()
		{ }

		public virtual void PostDeleteClientCache()
		{ }

		public virtual void PreDeleteClientCache(ConfigurationLocator configurationLocator)
		{ }

		public virtual void PostDeleteClientCache(ConfigurationLocator configurationLocator)
		{ }

		public virtual void PreGetProductVersion()
		{ }

		public virtual void PostGetProductVersion()
		{ }

		public virtual void PreGetServiceVersion()
		{ }

		public virtual void PostGetServiceVersion()
		{ }

		public virtual void PreGetProductDeploymentValues()
		{ }

		public virtual void PostGetProductDeploymentValues()
		{ }

		public virtual void PreGetFileContent(ConfigurationLocator configurationLocator)
		{ }

		public virtual void PostGetFileContent(ConfigurationLocator configurationLocator)
		{ }

		public virtual void PreGetTrackItServerTimeZoneInfo()
		{ }

		public virtual void PostGetTrackItServerTimeZoneInfo()
		{ }

		public virtual void PreGetTrackItServerTimeZoneName()
		{ }

		public virtual void PostGetTrackItServerTimeZoneName()
		{ }
	}
}
