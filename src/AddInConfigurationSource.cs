using System.IO;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	public class AddInConfigurationSource : XmlConfigurationSource
	{
		const string AddInRootSectionPath = "configuration/addIns";

		public AddInConfigurationSource() : base()
		{
			RootSectionPath = AddInRootSectionPath;
		}

		public override void Initialize(AppConfigInfo appConfigInfo, ConfigurationLocator locator)
		{
			// We don't need type or source class. 
			// Because add-in parsers can only read XML config files.
			Name = locator.Key;
			// The file name comes from the locator key alone, so key Reports reads Reports.xml in
			// appConfigInfo.Path.
			Path = System.IO.Path.Combine(appConfigInfo.Path, Name + ".xml");
		}
	}
}
