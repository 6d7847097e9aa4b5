using System;
using System.Globalization;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// A parameter holding a date.
	/// </summary>
	[Serializable]
	public class DateConfigurationParameter : ConfigurationParameter
	{
		private DateTime _value;

		public DateConfigurationParameter(string name, DateTime value, ConfigurationSection section)
			: base(name, section)
		{
			_value = value;
		}

		public DateTime Value
		{
			get { return _value; }
		}

		/// <summary>
		/// The value in the form the XML configuration files hold it.
		/// </summary>
		public override string ToString()
		{
			return _value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}
	}
}
