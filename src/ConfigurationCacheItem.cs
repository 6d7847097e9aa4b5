/*
 * Pairs a configuration locator with its cached root section and a flag saying whether that
 * section has been checked against the configuration chain since the last reset.
 * ConfigurationCache keeps these in a collection keyed by Key.
 */
namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	public class ConfigurationCacheItem
	{
		private string _key;

		public string Key
		{
			get 
			{
				return this._key; 
			}
			// Set only by the constructor, so Key stays the collection key even if
			// ConfigurationLocator is later replaced.
			private set 
			{
				this._key = value; 
			}
		}
		
		private bool _isCRCValidated;

		/// <summary>
		/// ConfigurationCache clears this on reset and sets it after a CRC check or SetSection;
		/// while it is true, GetRootSection returns the cached section directly.
		/// </summary>
		public bool IsCRCValidated
		{
			get 
			{
				return this._isCRCValidated; 
			}
			set 
			{
				this._isCRCValidated = value; 
			}
		}
		
		private ConfigurationSection _rootConfigurationSection;

		public ConfigurationSection RootConfigurationSection
		{
			get 
			{
				return this._rootConfigurationSection; 
			}
			set 
			{
				this._rootConfigurationSection = value; 
			}
		}
		
		private ConfigurationLocator _configurationLocator;

		public ConfigurationLocator ConfigurationLocator
		{
			get 
			{
				return this._configurationLocator; 
			}
			set 
			{
				this._configurationLocator = value; 
			}
		}

		public ConfigurationCacheItem(ConfigurationLocator configurationLocator, ConfigurationSection rootConfigurationSection, bool isCRCValidated)
		{
			this.ConfigurationLocator = configurationLocator;
			this.RootConfigurationSection = rootConfigurationSection;
			Key = configurationLocator.Key;
			IsCRCValidated = isCRCValidated;
		}				
	}
}
