using System;
using System.Collections.Generic;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// A named section of a component's configuration, holding parameters, subsections and opaque data.
	/// The root section has the path "/", a child of the root the path "/" + the root's name, and a
	/// deeper section the path of its parent followed by "/" and the parent's name.
	/// </summary>
	[Serializable]
	public class ConfigurationSection
	{
		#region Private Data Members
		private string _name;
		private string _path;
		private ConfigurationSection _parentSection;
		private int _crcValue;
		private DateTime _modifiedDate;
		private ConfigurationData _configurationData;
		private Dictionary<string, ConfigurationSection> _subsections = new Dictionary<string, ConfigurationSection>();
		private Dictionary<string, ConfigurationParameter> _parameters = new Dictionary<string, ConfigurationParameter>();
		#endregion

		#region Constructors
		public ConfigurationSection(string name, string path, ConfigurationSection parent)
		{
			_name = name;
			_path = path;
			_parentSection = parent;
			_configurationData = new ConfigurationData(this);
		}
		#endregion

		#region Public Properties
		public string Name
		{
			get { return _name; }
		}

		public string Path
		{
			get { return _path; }
		}

		public ConfigurationSection ParentSection
		{
			get { return _parentSection; }
		}

		public bool IsRoot
		{
			get { return null == _parentSection; }
		}

		/// <summary>
		/// The checksum of the source this section was loaded from or saved to. A change to this
		/// section or to one below it sets it to 0.
		/// </summary>
		public int CrcValue
		{
			get { return _crcValue; }
			set { _crcValue = value; }
		}

		public DateTime ModifiedDate
		{
			get { return _modifiedDate; }
			set { _modifiedDate = value; }
		}

		public ConfigurationData ConfigurationData
		{
			get { return _configurationData; }
			set { _configurationData = value; }
		}

		public bool HasSubsections
		{
			get { return _subsections.Count > 0; }
		}

		public bool HasParameters
		{
			get { return _parameters.Count > 0; }
		}
		#endregion

		#region Public Instance Methods
		/// <summary>
		/// Adds the subsection, or replaces the one of the same name.
		/// </summary>
		public void SetSubsection(ConfigurationSection section)
		{
			_subsections[section.Name] = section;
			ResetCrcValue();
		}

		public void DeleteSubsection(string name)
		{
			_subsections.Remove(name);
			ResetCrcValue();
		}

		public void DeleteAllSubsections()
		{
			_subsections.Clear();
			ResetCrcValue();
		}

		public Dictionary<string, ConfigurationSection> GetSubsections()
		{
			return _subsections;
		}

		/// <summary>
		/// Adds the parameter, or replaces the one of the same name.
		/// </summary>
		public void SetParameter(ConfigurationParameter parameter)
		{
			_parameters[parameter.Name] = parameter;
			ResetCrcValue();
		}

		public void DeleteParameter(string name)
		{
			_parameters.Remove(name);
			ResetCrcValue();
		}

		public void DeleteAllParameters()
		{
			_parameters.Clear();
			ResetCrcValue();
		}

		public Dictionary<string, ConfigurationParameter> GetParameters()
		{
			return _parameters;
		}
		#endregion

		#region Internal Instance Methods
		/// <summary>
		/// Marks this section and every section above it as changed.
		/// </summary>
		internal void ResetCrcValue()
		{
			for (ConfigurationSection section = this; null != section; section = section.ParentSection)
			{
				section.CrcValue = 0;
			}
		}
		#endregion

		#region Public Static Methods
		/// <summary>
		/// Finds a section below the given one. The name is either a full name, such as "/Root/a/b",
		/// whose first part is the given section's own name, or a name relative to the given section,
		/// such as "a/b". "/", "/Root" and an empty name give the section itself.
		/// </summary>
		/// <returns>the section, or null when a part of the name is not there</returns>
		public static ConfigurationSection GetSubSection(ConfigurationSection section, string name)
		{
			if (null == section || null == name)
			{
				return section;
			}

			string relativeName = name;
			if (relativeName.StartsWith("/"))
			{
				relativeName = relativeName.Substring(1);
				if (relativeName == section.Name)
				{
					return section;
				}

				if (relativeName.StartsWith(section.Name + "/"))
				{
					relativeName = relativeName.Substring(section.Name.Length + 1);
				}
			}

			ConfigurationSection current = section;
			foreach (string part in relativeName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (!current.GetSubsections().TryGetValue(part, out current))
				{
					return null;
				}
			}

			return current;
		}
		#endregion
	}
}
