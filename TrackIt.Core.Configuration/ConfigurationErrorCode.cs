namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// The error codes of the configuration component.
	/// </summary>
	public enum ConfigurationErrorCode
	{
		InvalidConfigurationSection,
		ConfigurationSourceCreationError,
		InvalidConfigurationParameter,
		InvalidConfigurationParameterType
	}
}
