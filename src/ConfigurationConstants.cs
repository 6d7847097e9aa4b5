namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	internal static class ConfigurationConstants
	{
		/// <summary>
		/// Separates the parts of a configuration key.
		/// </summary>
		public static readonly char[] SplitPathSeparator = new char[] { '/' };
	}
}
