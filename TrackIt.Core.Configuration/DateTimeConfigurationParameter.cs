using System;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// A parameter holding a date and time of day.
	/// </summary>
	[Serializable]
	public class DateTimeConfigurationParameter : ConfigurationParameter
	{
		private DateTime _value;

		public DateTimeConfigurationParameter(string name, DateTime value, ConfigurationSection section)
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
			return _value.ToString("o");
		}
	}
}
