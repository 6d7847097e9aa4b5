/*
 * Holds the settings for one configuration source as plain get/set properties with no checks, so
 * any of them may be null.
 */
using System;
using System.Collections.Specialized;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	public class AppConfigInfo
	{
		//----------------------------------------------
		// FIELD #####

		string _type;
		string _key;
		string _sourceClass;
		String _path;
		NameValueCollection _dbConfigurationInfo;

		//----------------------------------------------
		// PROPERTY #####

		public string Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		public string Key
		{
			get
			{
				return _key;
			}
			set
			{
				_key = value;
			}
		}

		public string SourceClass
		{
			get
			{
				return _sourceClass;
			}
			set
			{
				_sourceClass = value;
			}
		}

		/// <summary>
		/// AddInConfigurationSource.Initialize builds its file path by joining this directory with
		/// the locator key plus ".xml"; it reads no other member.
		/// </summary>
		public String Path
		{
			get
			{
				return _path;
			}
			set
			{
				_path = value;
			}
		}

		public NameValueCollection DBConfigurationInfo
		{
			get
			{
				return _dbConfigurationInfo;
			}
			set
			{
				_dbConfigurationInfo = value;
			}
		}
	}
}
