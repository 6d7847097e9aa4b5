using System;

namespace TrackIt.Core.Configuration
{
	/// <summary>
	/// The opaque content of a configuration section, such as a whole file that is not parsed.
	/// </summary>
	[Serializable]
	public class ConfigurationData
	{
		private ConfigurationSection _owner;
		private byte[] _content = new byte[0];

		public ConfigurationData(ConfigurationSection owner)
		{
			_owner = owner;
		}

		/// <summary>
		/// New content marks the owning section as changed.
		/// </summary>
		public byte[] Content
		{
			get { return _content; }
			set
			{
				_content = value;
				if (null != _owner)
				{
					_owner.ResetCrcValue();
				}
			}
		}

		public long Length
		{
			get { return _content.Length; }
		}
	}
}
