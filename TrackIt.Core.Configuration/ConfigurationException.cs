/*
 * Each constructor builds its message from an error code and optional values through
 * FormatMessage, except the one wrapping an exception, which reuses that exception's message.
 */
using System;
using System.Runtime.Serialization;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// The exception of the configuration component. Its message names the error code and the values
	/// that describe the error.
	/// </summary>
	[Serializable]
	public class ConfigurationException : BaseException
	{
		#region Constructors
		public ConfigurationException(ErrorCode errorCode, params object[] values)
			: base(FormatMessage(errorCode, values))
		{ }

		public ConfigurationException(Exception innerException, ErrorCode errorCode, params object[] values)
			: base(FormatMessage(errorCode, values), innerException)
		{ }

		public ConfigurationException(ConfigurationErrorCode errorCode, params object[] values)
			: base(FormatMessage(errorCode, values))
		{ }

		/// <summary>
		/// innerException must not be null, since its Message is read.
		/// </summary>
		public ConfigurationException(Exception innerException)
			: base(innerException.Message, innerException)
		{ }

		protected ConfigurationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
		#endregion

		#region Private Static Methods
		/// <summary>
		/// With no values the message is the code alone; otherwise, for code
		/// InvalidConfigurationParameter and values "Port" and 0, it is
		/// "InvalidConfigurationParameter: Port, 0".
		/// </summary>
		private static string FormatMessage(object errorCode, object[] values)
		{
			if (null == values || 0 == values.Length)
			{
				return errorCode.ToString();
			}

			return String.Format("{0}: {1}", errorCode, String.Join(", ", values));
		}
		#endregion
	}
}
