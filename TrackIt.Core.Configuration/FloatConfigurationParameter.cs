using System;
using System.Globalization;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// A parameter holding a floating-point number.
	/// </summary>
	[Serializable]
	public class FloatConfigurationParameter : ConfigurationParameter
	{
		private float _value;

		public FloatConfigurationParameter(string name, float value, ConfigurationSection section)
			: base(name, section)
		{
			_value = value;
		}

		public float Value
		{
			get { return _value; }
		}

		/// <summary>
		/// The value in the form the XML configuration files hold it.
		/// </summary>
		public override string ToString()
		{
			return _value.ToString("R", CultureInfo.InvariantCulture);
		}
	}
}
