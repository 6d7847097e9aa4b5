using System;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// The version of the product.
	/// </summary>
	[Serializable]
	public class ProductVersion
	{
		private string _version;

		public ProductVersion(string version)
		{
			_version = version;
		}

		public override string ToString()
		{
			return _version;
		}
	}
}
