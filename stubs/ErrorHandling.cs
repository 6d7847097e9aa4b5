// Stand-in for the product's TrackIt.Framework.ErrorHandling assembly, which is not part of this
// component: only the members the configuration component calls.
using System;
using System.Runtime.Serialization;

namespace TrackIt.Framework.ErrorHandling
{
	/// <summary>
	/// The error codes shared by the product's components.
	/// </summary>
	public enum ErrorCode
	{
		NullObjectParameter,
		ComponentInitializationError,
		InvalidConfigurationValue
	}

	/// <summary>
	/// Base class of the product's exceptions. Serializable, since exceptions cross the remoting boundary.
	/// </summary>
	[Serializable]
	public class BaseException : Exception
	{
		public BaseException(string message)
			: base(message)
		{ }

		public BaseException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		protected BaseException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}
