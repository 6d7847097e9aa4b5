using System;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// Locates a named user dictionary of a component. Its key joins the component's namespace and
	/// the name with a dot.
	/// </summary>
	[Serializable]
	public class DictionaryConfigurationLocator : ConfigurationLocator
	{
		private string _name;

		public DictionaryConfigurationLocator(string componentNamespace, string name)
			: base(componentNamespace + "." + name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}
	}
}
