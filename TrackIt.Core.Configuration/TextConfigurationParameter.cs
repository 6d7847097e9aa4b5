using System;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// A parameter holding a text of any length.
	/// </summary>
	[Serializable]
	public class TextConfigurationParameter : ConfigurationParameter
	{
		private string _value;

		public TextConfigurationParameter(string name, string value, ConfigurationSection section)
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
