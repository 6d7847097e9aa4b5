/*
 * Keeps the given collection itself, and lacking a ToString override yields the type name there,
 * so the example program joins the items itself.
 */
using System;
using System.Collections.ObjectModel;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// A parameter holding a list of values.
	/// </summary>
	[Serializable]
	public class ListConfigurationParameter : ConfigurationParameter
	{
		private Collection<string> _value;

		public ListConfigurationParameter(string name, Collection<string> value, ConfigurationSection section)
			: base(name, section)
		{
			_value = value;
		}

		public Collection<string> Value
		{
			get { return _value; }
		}
	}
}
