namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// How the content of a configuration file is stored.
	/// </summary>
	public enum ConfigurationContentType
	{
		Plaintext,
		CompressedEncryptedBase64Encoded,
		CompressedSslEncryptedBase64Encoded
	}
}
