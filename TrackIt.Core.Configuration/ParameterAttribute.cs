using System;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// A named value attached to a configuration parameter.
	/// </summary>
	[Serializable]
	public class ParameterAttribute
	{
		private string _name;
		private string _value;

		/// <param name="parameter">the parameter the attribute is made for</param>
		public ParameterAttribute(string name, string value, ConfigurationParameter parameter)
		{
			_name = name;
			_value = value;
		}

		public string Name
		{
			get { return _name; }
		}

		public string Value
		{
			get { return _value; }
		}
	}
}
