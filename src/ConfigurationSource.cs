/*
 * Abstract base for one configuration store, named by Name and Path, that holds a root section
 * which subclasses fill and change. Initialize sets its identity from the app config info and the
 * locator before any read or write.
 */
using System;
using System.Collections;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	public abstract class ConfigurationSource
	{
		protected ConfigurationSource() {}

		protected ConfigurationSource(String name, String path)
		{
			Name = name;
			Path = path;
		}

		private String _name;

		public String Name
		{
			get 
			{
				return this._name; 
			}
			set 
			{
				this._name = value; 
			}
		}

		private String _path;

		public String Path
		{
			get 
			{
				return this._path; 
			}
			set 
			{
				this._path = value; 
			}
		}

		private ConfigurationSection _rootConfigurationSection;

		/// <summary>
		/// Protected so only subclasses read or replace the tree; XmlConfigurationSource calls Load
		/// before returning it, and null means nothing is loaded.
		/// </summary>
		protected ConfigurationSection RootConfigurationSection
		{
			get 
			{
				return this._rootConfigurationSection; 
			}
			set 
			{
				this._rootConfigurationSection = value; 
			}
		}

		public abstract void Initialize(AppConfigInfo appConfigInfo, ConfigurationLocator locator);

		public abstract ConfigurationSection GetSection(string sectionName);

		public abstract ConfigurationSection GetRootSection();

		public abstract void SaveSection(ConfigurationSection section);

		public abstract void SaveSections(IList sections);

		public abstract void DeleteSection(string sectionName);

		public abstract void DeleteAllSections();

		public abstract void SaveParameter(ConfigurationParameter parameter);

		public abstract void DeleteParameter(string sectionName, string parameterName);

		/// <summary>
		/// Subclass read methods call this; FileConfigurationSource does work only while the file
		/// is marked changed.
		/// </summary>
		protected abstract void Load();
	}
}
