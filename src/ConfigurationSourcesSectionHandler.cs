using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	/// <summary>
	/// Reads the source table, the configurationSources section of the program's .config file:
	/// one &lt;source key="..." sourceClass="..." path="..."/&gt; for each kind of configuration
	/// locator. The key is the locator's class name, sourceClass the type name of the
	/// ConfigurationSource that serves it, and path its folder, absolute or relative to the
	/// program's folder.
	/// </summary>
	/// <returns>the AppConfigInfo of each kind of locator, by key</returns>
	public class ConfigurationSourcesSectionHandler : IConfigurationSectionHandler
	{
		public object Create(object parent, object configContext, XmlNode section)
		{
			Dictionary<string, AppConfigInfo> appConfigInfos = new Dictionary<string, AppConfigInfo>();

			foreach (XmlElement sourceElement in section.SelectNodes("source"))
			{
				AppConfigInfo appConfigInfo = new AppConfigInfo();
				appConfigInfo.Key = sourceElement.GetAttribute("key");
				appConfigInfo.SourceClass = sourceElement.GetAttribute("sourceClass");
				appConfigInfo.Path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sourceElement.GetAttribute("path"));
				appConfigInfos[appConfigInfo.Key] = appConfigInfo;
			}

			return appConfigInfos;
		}
	}
}
