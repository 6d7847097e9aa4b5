using TrackIt.Framework.Component;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	/// <summary>
	/// Hands out the in-process Configuration.
	/// </summary>
	public static class ConfigurationFactory
	{
		/// <summary>
		/// A new, initialized ConfigurationLocal. The caller disposes it.
		/// </summary>
		public static Configuration GetInstance()
		{
			ConfigurationLocal configuration = new ConfigurationLocal();
			configuration.OnInit(null);
			return configuration;
		}

		public static InstanceInformation GetInstanceInformation()
		{
			using (Configuration configuration = GetInstance())
			{
				return configuration.GetInstanceInformation();
			}
		}
	}
}
