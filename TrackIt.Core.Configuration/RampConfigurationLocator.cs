using System;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// Locates the configuration of a component, keyed by the component's namespace. The remote
	/// service's name and host select a service- or host-specific file where there is one.
	/// </summary>
	[Serializable]
	public class RampConfigurationLocator : ConfigurationLocator
	{
		private string _componentNamespace;
		private string _remoteServiceName;
		private string _remoteServiceHost;

		public RampConfigurationLocator(string componentNamespace, string remoteServiceName, string remoteServiceHost)
			: base(componentNamespace)
		{
			_componentNamespace = componentNamespace;
			_remoteServiceName = remoteServiceName;
			_remoteServiceHost = remoteServiceHost;
		}

		public string ComponentNamespace
		{
			get { return _componentNamespace; }
		}

		public string RemoteServiceName
		{
			get { return _remoteServiceName; }
		}

		public string RemoteServiceHost
		{
			get { return _remoteServiceHost; }
		}
	}
}
