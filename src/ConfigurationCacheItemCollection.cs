using System;
using System.Collections.ObjectModel;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	/// <summary>
	/// Indexed by locator key. A second item with a key already present makes Add throw
	/// ArgumentException.
	/// </summary>
	public class ConfigurationCacheItemCollection : KeyedCollection<string, ConfigurationCacheItem>
	{
		public ConfigurationCacheItemCollection() : base()
		{ }					

		protected override string GetKeyForItem(ConfigurationCacheItem item)
		{
			return item.Key;
		}

		/// <summary>
		/// This will return NULL if a configurationCacheItem for the key does not exist.
		/// </summary>
		public new ConfigurationCacheItem this[string configurationLocatorKey]
		{
			get
			{
				// Returns null for a missing key instead of throwing KeyNotFoundException as the
				// base indexer does.
				if (!this.Contains(configurationLocatorKey))
					return null;
				else return base[configurationLocatorKey];
			}
		}

		/// <summary>
		/// Add the configurationCacheItem if it is not null.
		/// </summary>
		public new void Add(ConfigurationCacheItem configurationCacheItem)
		{
			// A null item is dropped without error.
			if (null != configurationCacheItem)
				base.Add(configurationCacheItem);
		}						
	}
}
