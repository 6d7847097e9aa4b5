using System;
using System.Collections.Generic;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// A named value of a configuration section, with attributes.
	/// </summary>
	[Serializable]
	public abstract class ConfigurationParameter
	{
		private string _name;
		private string _path;
		private Dictionary<string, ParameterAttribute> _attributes = new Dictionary<string, ParameterAttribute>();

		protected ConfigurationParameter(string name, ConfigurationSection section)
		{
			_name = name;
			// The full name of the section, built as the sections' paths are.
			_path = section.IsRoot ? section.Path + section.Name : section.Path + "/" + section.Name;
		}

		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// The full name of the section the parameter belongs to.
		/// </summary>
		public string Path
		{
			get { return _path; }
		}

		public bool HasAttributes
		{
			get { return _attributes.Count > 0; }
		}

		/// <summary>
		/// Adds the attribute, or replaces the one of the same name.
		/// </summary>
		public void SetAttribute(ParameterAttribute attribute)
		{
			_attributes[attribute.Name] = attribute;
		}

		public Dictionary<string, ParameterAttribute> GetAttributes()
		{
			return _attributes;
		}
	}
}
