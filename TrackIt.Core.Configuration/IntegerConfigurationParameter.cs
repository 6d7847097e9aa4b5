using System;
using System.Globalization;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// A parameter holding a whole number.
	/// </summary>
	[Serializable]
	public class IntegerConfigurationParameter : ConfigurationParameter
	{
		private int _value;

		public IntegerConfigurationParameter(string name, int value, ConfigurationSection section)
			: base(name, section)
		{
			_value = value;
		}

		public int Value
		{
			get { return _value; }
		}

		/// <summary>
		/// The value in the form the XML configuration files hold it.
		/// </summary>
		public override string ToString()
		{
			return _value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
