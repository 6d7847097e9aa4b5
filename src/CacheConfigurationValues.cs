using System;
using System.Configuration;
using System.IO;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	/// <summary>
	/// Where the client configuration cache keeps its files.
	/// </summary>
	internal static class CacheConfigurationValues
	{
		private const string DefaultConfigurationCacheFolder = "ConfigurationCache";

		/// <summary>
		/// The app setting ConfigurationCachePath, else a ConfigurationCache folder in the program's
		/// folder. A relative path is taken from the program's folder.
		/// </summary>
		public static string ConfigurationCachePath
		{
			get
			{
				string path = ConfigurationManager.AppSettings["ConfigurationCachePath"];
				if (ValueUtility.IsEmptyOrNullString(path))
				{
					path = DefaultConfigurationCacheFolder;
				}

				return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
			}
		}

		/// <summary>
		/// Deletes the cache folder with all in it.
		/// </summary>
		public static void ResetClientDataCacheDirectory()
		{
			string path = ConfigurationCachePath;
			if (Directory.Exists(path))
			{
				Directory.Delete(path, true);
			}
		}
	}
}
