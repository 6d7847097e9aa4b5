using System;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// Names a configuration: its key selects the configuration source, and its class the kind of source.
	/// </summary>
	[Serializable]
	public class ConfigurationLocator
	{
		private string _key;

		public ConfigurationLocator(string key)
		{
			_key = key;
		}

		public string Key
		{
			get { return _key; }
		}
	}
}
