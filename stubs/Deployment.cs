// Stand-in for the product's TrackIt.Deployment.Common assembly, which is not part of this component.
using System;
using System.Collections.Generic;

namespace TrackIt.Deployment.Common
{
	/// <summary>
	/// Named values that describe how the product is deployed.
	/// </summary>
	[Serializable]
	public class DeploymentValues
	{
		private Dictionary<string, string> _values = new Dictionary<string, string>();

		/// <summary>
		/// The value of the given name, or null when there is none.
		/// </summary>
		public string this[string name]
		{
			get
			{
				string value = null;
				_values.TryGetValue(name, out value);
				return value;
			}
			set
			{
				_values[name] = value;
			}
		}
	}
}
