using System;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// A parameter holding a line of text.
	/// </summary>
	[Serializable]
	public class StringConfigurationParameter : ConfigurationParameter
	{
		private string _value;

		public StringConfigurationParameter(string name, string value, ConfigurationSection section)
			: base(name, section)
		{
			_value = value;
		}

		public string Value
		{
			get { return _value; }
		}
	}
}
