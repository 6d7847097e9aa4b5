using System.Collections.Generic;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	/// <summary>
	/// ConfigurationSources are keyed by ConfigurationLocators.
	/// </summary>
	internal class ConfigurationSourceDictionary : Dictionary<string, ConfigurationSource>
	{
		/// <summary>
		/// Keys are plain strings under the default comparer, so they are case-sensitive.
		/// </summary>
		public ConfigurationSourceDictionary()
			: base()
		{ }
	}
}
