// Stand-in for the product's TrackIt.Core.Credential assembly, which is not part of this component:
// the configuration component only passes the credentials on.
using System;

namespace TrackIt.Core.Credential
{
	/// <summary>
	/// The credentials a component is initialized with.
	/// </summary>
	[Serializable]
	public class SecurityCredentials
	{
	}
}
