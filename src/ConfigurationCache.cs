using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	/// <summary>
	/// Interceptor that keeps root sections in a process-wide map and as .dat files on disk. It
	/// asks the chain below only on a miss, or when an item's CRC has not been validated since the
	/// last reset.
	/// </summary>
	public sealed class ConfigurationCache : ConfigurationInterceptor
	{
		#region Static Fields

		/// <summary>
		/// Static, so every instance shares one cache map and one set of per-key locks.
		/// </summary>
		static ConfigurationCacheItemCollection _configurationCacheMap = new ConfigurationCacheItemCollection();
		/// <summary>
		/// One lock object per locator key, made on first use and never removed. A key keeps the
		/// same lock even after DeleteClientCache drops its item.
		/// </summary>
		static Dictionary<string, object> _cacheLocksMap = new Dictionary<string, object>();
		static object _cacheKeyMapLock = new object();

		#endregion Static Fields

		#region Non-Static Fields

		/// <summary>
		/// Per instance, not shared like the maps; fetched once on first call.
		/// </summary>
		ProductVersion _productVersion = null;

		#endregion Not-Static Fields

		#region Constructors

		public ConfigurationCache()
			: base()
		{ }

		#endregion Constructors

		#region Public Methods

		public override ConfigurationSection GetRootSection(ConfigurationLocator configurationLocator)
		{
			return GetRootSection(configurationLocator, ConfigurationContentType.Plaintext);
		}

		public override ConfigurationSection GetRootSection(ConfigurationLocator configurationLocator, ConfigurationContentType contentType)
		{
			// Check to see if parameters are null
			if (null == configurationLocator)
			{
				throw new ConfigurationException(ErrorCode.NullObjectParameter, "ConfigurationLocator");
			}

			// We need this lock if we're going to potentially insert an item into the cache map.
			// This ensures that two threads won't attempt to insert the same item into the cache.
			bool lockTaken = false;
			object cacheKeyLock = GetCacheKeyLock(configurationLocator);
			try
			{
				System.Threading.Monitor.Enter(cacheKeyLock, ref lockTaken);

				// Attempt to load configuration from cache
				ConfigurationCacheItem configurationCacheItem = _configurationCacheMap[configurationLocator.Key];

				// A validated item is served from memory with no call down the chain.
				if (null != configurationCacheItem
					&& configurationCacheItem.IsCRCValidated)
				{
					return configurationCacheItem.RootConfigurationSection;
				}

				bool shouldPersist = false;
				// Only a miss reads the .dat file. A section from the file stays unvalidated so
				// the CRC check below runs. A section fetched from the chain counts as validated
				// and is written to disk.
				if (null == configurationCacheItem)
				{
					bool isCRCValidated = false;

					// This will flow down the ConfigurationChain to each ConfigurationComponent in order of priority
					// Nodes that desire persistence, will save to disk.
					ConfigurationSection rootSection = ReadConfigurationSectionFromFile(configurationLocator);
					if (null == rootSection)
					{
						if (contentType != ConfigurationContentType.Plaintext)
							rootSection = base.GetRootSection(configurationLocator, contentType);
						else
							rootSection = base.GetRootSection(configurationLocator);

						isCRCValidated = true;
						shouldPersist = true;
					}

					// Added even when the chain gave null, so the key stays cached with a null
					// section until reset or deleted.
					configurationCacheItem = new ConfigurationCacheItem(configurationLocator, rootSection, isCRCValidated);
					_configurationCacheMap.Add(configurationCacheItem);
				}

				if (!configurationCacheItem.IsCRCValidated)
				{
					ConfigurationSection newSectionFromChain = null;
					// Stays 0 when the cached section is null.
					int clientCachedSectionCrcValue = 0;

					if (null != configurationCacheItem.RootConfigurationSection)
					{
						clientCachedSectionCrcValue = configurationCacheItem.RootConfigurationSection.CrcValue;
					}

					if (contentType != ConfigurationContentType.Plaintext)
						newSectionFromChain = base.VerifyRootSectionCRCValue(configurationLocator, contentType, clientCachedSectionCrcValue);
					else
						newSectionFromChain = base.VerifyRootSectionCRCValue(configurationLocator, clientCachedSectionCrcValue);

					// A null result keeps the cached section as it is; nothing is persisted.
					if (null != newSectionFromChain)
					{
						configurationCacheItem.RootConfigurationSection = newSectionFromChain;
						shouldPersist = true;
					}

					// Check crc after assigning the returned cdom as the client cached CDOM may not have contained the crc.
					configurationCacheItem.IsCRCValidated = true;
				}

				// True after a chain fetch on a miss or after the chain sent a newer section.
				if (shouldPersist)
				{
					Persist(configurationLocator, configurationCacheItem.RootConfigurationSection);
				}

				return configurationCacheItem.RootConfigurationSection;
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(cacheKeyLock);
				}
			}
		}

		public override ConfigurationSection GetSection(ConfigurationLocator configurationLocator, String sectionName)
		{
			// Check to see if parameters are null
			if (null == configurationLocator)
			{
				throw new ConfigurationException(ErrorCode.NullObjectParameter, "ConfigurationLocator");
			}

			ConfigurationSection key = null;

			// Get Root Section for ConfigurationLocator
			ConfigurationSection rootSection = GetRootSection(configurationLocator);
			if (null != rootSection)
			{
				// Get Requested sub section from Root Section
				key = ConfigurationSection.GetSubSection(rootSection, sectionName);
			}

			return key;
		}

		public override ConfigurationSection GetSection(ConfigurationLocator locator, String sectionName, ConfigurationContentType contentType)
		{
			// Check to see if parameters are null
			if (null == locator)
			{
				throw new ConfigurationException(ErrorCode.NullObjectParameter, "ConfigurationLocator");
			}

			ConfigurationSection key = null;

			// Get Root Section for ConfigurationLocator
			ConfigurationSection rootSection = GetRootSection(locator, contentType);

			if (null != rootSection)
			{
				// Get Requested sub section from Root Section
				key = ConfigurationSection.GetSubSection(rootSection, sectionName);
			}

			return key;
		}

		/// <summary>
		/// Only root sections (no parent) are accepted; anything else throws. A section that
		/// already has a non-zero CRC is refused and its CRC returned unsaved. Otherwise the chain
		/// stores it, and the returned CRC is stamped on it, written to disk and cached as
		/// validated.
		/// </summary>
		public override int SetSection(ConfigurationLocator configurationLocator, ConfigurationSection rootSection)
		{
			// Check to see if parameters are null
			if (null == configurationLocator)
			{
				throw new ConfigurationException(ErrorCode.NullObjectParameter, "ConfigurationLocator");
			}

			if (null != rootSection
				&& null == rootSection.ParentSection)
			{
				// We need this lock if we're going to potentially insert an item into the cache map.
				// This ensures that two threads won't attempt to insert the same item into the cache.
				bool lockTaken = false;
				object cacheKeyLock = GetCacheKeyLock(configurationLocator);
				try
				{
					System.Threading.Monitor.Enter(cacheKeyLock, ref lockTaken);

					if (0 != rootSection.CrcValue)
					{
						// Stale-configuration might try to save the section with checksum. 
						// Simple reject the save attempt and return the value.
						return rootSection.CrcValue;
					}
					else
					{
						int crc = base.SetSection(configurationLocator, rootSection);
						// Set before Persist, so the .dat file carries the CRC that a later read
						// from file will send for verification.
						rootSection.CrcValue = crc;

						// Persist setting to disk
						Persist(configurationLocator, rootSection);

						// Update configuration cache with new value
						ConfigurationCacheItem configurationCacheItem = _configurationCacheMap[configurationLocator.Key];
						if (null == configurationCacheItem)
						{
							configurationCacheItem = new ConfigurationCacheItem(configurationLocator, rootSection, true);
							_configurationCacheMap.Add(configurationCacheItem);
						}
						else
						{
							configurationCacheItem.IsCRCValidated = true;
							configurationCacheItem.RootConfigurationSection = rootSection;
						}

						return crc;
					}
				}
				finally
				{
					if (lockTaken)
					{
						System.Threading.Monitor.Exit(cacheKeyLock);
					}
				}
			}
			else
			{
				throw new ConfigurationException(ConfigurationErrorCode.InvalidConfigurationSection, "Configuration Cache can only set root configuration sections.");
			}
		}

		/// <summary>
		/// Marks every item unvalidated, so each key's next GetRootSection asks the chain. Nothing
		/// is removed from memory or disk.
		/// </summary>
		public override void ResetAllClientCacheChecksums()
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(_cacheKeyMapLock, ref lockTaken);

				foreach (ConfigurationCacheItem configurationCacheItem in _configurationCacheMap)
				{
					configurationCacheItem.IsCRCValidated = false;
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(_cacheKeyMapLock);
				}
			}
		}

		public override void ResetClientCacheChecksum(ConfigurationLocator configurationLocator)
		{
			// Check to see if parameters are null
			if (null == configurationLocator)
			{
				throw new ConfigurationException(ErrorCode.NullObjectParameter, "ConfigurationLocator");
			}

			bool lockTaken = false;
			object cacheKeyLock = GetCacheKeyLock(configurationLocator);
			try
			{
				System.Threading.Monitor.Enter(cacheKeyLock, ref lockTaken);

				ConfigurationCacheItem configurationCacheItem = _configurationCacheMap[configurationLocator.Key];

				if (null != configurationCacheItem)
				{
					configurationCacheItem.IsCRCValidated = false;
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(cacheKeyLock);
				}
			}
		}

		/// <summary>
		/// Deletes the key's .dat file and its map item. The key's lock object is kept.
		/// </summary>
		public override void DeleteClientCache(ConfigurationLocator configurationLocator)
		{
			// Check to see if parameters are null
			if (null == configurationLocator)
			{
				throw new ConfigurationException(ErrorCode.NullObjectParameter, "ConfigurationLocator");
			}

			bool lockTaken = false;
			object cacheKeyLock = GetCacheKeyLock(configurationLocator);
			try
			{
				System.Threading.Monitor.Enter(cacheKeyLock, ref lockTaken);

				ConfigurationCacheItem configurationCacheItem = _configurationCacheMap[configurationLocator.Key];

				if (null != configurationCacheItem)
				{
					// Done while the item is still in the map, under the key's lock, so no reader
					// re-persists it in between.
					DeleteCachedFile(configurationCacheItem);

					_configurationCacheMap.Remove(configurationLocator.Key);
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(cacheKeyLock);
				}
			}
		}

		public override void DeleteClientCache()
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(_cacheKeyMapLock,ref lockTaken);

				foreach (ConfigurationCacheItem configurationCacheItem in _configurationCacheMap)
				{
					configurationCacheItem.IsCRCValidated = false;
					DeleteCachedFile(configurationCacheItem);
				}

				// Cleared after the loop, since the map cannot change while it is being
				// enumerated.
				_configurationCacheMap.Clear();

				// Delete root of the configuration cache folder as well.  This will delete anything else that wasn't cleared from the map (shouldn't be anything).
				try
				{
					// Failure here is only logged; the map is already empty either way.
					CacheConfigurationValues.ResetClientDataCacheDirectory();
				}
				catch (Exception exception)
				{
					ConfigurationLog.Error(exception, "Could not recursively delete Configuration cache folder.");
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(_cacheKeyMapLock);
				}
			}
		}

		/// <summary>
		/// Delete failures are logged, not thrown, so one locked file does not stop clearing the
		/// rest.
		/// </summary>
		private void DeleteCachedFile(ConfigurationCacheItem cachedItem)
		{
			String path = GetConfigurationFilePath(cachedItem.ConfigurationLocator);

			if (File.Exists(path))
			{
				try
				{
					File.Delete(path);
				}
				catch (Exception exception)
				{
					ConfigurationLog.Error(exception, "Could not delete cached file: " + path);
				}
			}
		}

		/// <summary>
		/// A null result is not remembered, so the next call asks the base again.
		/// </summary>
		public override ProductVersion GetProductVersion()
		{
			if (null == _productVersion)
			{
				_productVersion = base.GetProductVersion();
			}

			return _productVersion;
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Returns the single lock for the key, made under _cacheKeyMapLock so two threads never
		/// get different objects for the same key. A null Key throws from the dictionary.
		/// </summary>
		private object GetCacheKeyLock(ConfigurationLocator configurationLocator)
		{
			object returnLock = null;
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(_cacheKeyMapLock, ref lockTaken);

				returnLock = null;
				if (!_cacheLocksMap.ContainsKey(configurationLocator.Key))
				{
					returnLock = new object();
					_cacheLocksMap.Add(configurationLocator.Key, returnLock);
				}
				else
				{
					returnLock = _cacheLocksMap[configurationLocator.Key];
				}

				return returnLock;
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(_cacheKeyMapLock);
				}
			}
		}

		/// <summary>
		/// Gets the path of the persisted configuration file relative to the configurationLocator.key.
		/// </summary>
		/// <param name="configurationLocator"></param>
		/// <returns></returns>
		private string GetConfigurationFilePath(ConfigurationLocator configurationLocator)
		{
			// The key may hold folders: key a/b gives a/b.dat under ConfigurationCachePath.
			// Persist creates those folders before writing.
			return Path.Combine(
				CacheConfigurationValues.ConfigurationCachePath,
				String.Format("{0}{1}", configurationLocator.Key, ".dat")
				);
		}

		private ConfigurationSection ReadConfigurationSectionFromFile(ConfigurationLocator configurationLocator)
		{
			string filePath = GetConfigurationFilePath(configurationLocator);

			return ReadConfigurationSectionFromFile(filePath);
		}

		/// <summary>
		/// Reads a file with the 'name' specified and returns the object within
		/// the file as a ConfigurationSection object.
		/// Returns null if the file is not found or an exception is encountered
		/// reading the data from the file.
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		private ConfigurationSection ReadConfigurationSectionFromFile(String filePath)
		{
			// Returns null on an empty path, a missing file or any read error, so a bad cache file
			// falls back to the chain.
			if (ValueUtility.IsEmptyOrNullString(filePath) || !File.Exists(filePath))
				return null;

			ConfigurationSection rootConfigurationSection = null;

			try
			{
				// Deserialize from disk.
				using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					IFormatter formatter = new BinaryFormatter();
					// Without this binder the file could name any type to build; see
					// CachedSectionBinder.
					formatter.Binder = new CachedSectionBinder();
					rootConfigurationSection = (ConfigurationSection)formatter.Deserialize(fileStream);
				}
			}
			catch (Exception exception)
			{
				ConfigurationLog.Error(exception, "Could not read cached file: " + filePath);
			}

			return rootConfigurationSection;
		}

		private void Persist(ConfigurationLocator configurationLocator, ConfigurationSection rootSection)
		{
			// Make sure directory exists before we do anything with it.
			if (!Directory.Exists(CacheConfigurationValues.ConfigurationCachePath))
			{
				Directory.CreateDirectory(CacheConfigurationValues.ConfigurationCachePath);
			}

			string tmpPath = CacheConfigurationValues.ConfigurationCachePath;

			// See if we need to create any additional directories to contain the secured directory (for multiple MachineRoleTypes for example)...
			if (configurationLocator.Key.IndexOf("/") > 0)
			{
				String[] tokens = configurationLocator.Key.Split(ConfigurationConstants.SplitPathSeparator, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < tokens.Length - 1; i++)
				{
					tmpPath = Path.Combine(tmpPath, tokens[i]);
					if (!Directory.Exists(tmpPath))
					{
						Directory.CreateDirectory(tmpPath);
					}
				}
			}

			// Serialize to disk.
			WriteConfigurationSectionToFile(configurationLocator, rootSection);
		}

		private void WriteConfigurationSectionToFile(ConfigurationLocator configurationLocator, ConfigurationSection rootSection)
		{
			string filePath = GetConfigurationFilePath(configurationLocator);

			WriteConfigurationSectionToFile(filePath, rootSection);
		}

		private void WriteConfigurationSectionToFile(string filePath, ConfigurationSection rootSection)
		{
			// A null section or an empty path writes nothing and leaves any old file in place.
			if (null == rootSection
				|| ValueUtility.IsEmptyOrNullString(filePath))
				return;

			// FileMode.Create truncates an existing file; FileShare.None keeps readers out until
			// the write ends.
			using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				IFormatter formatter = new BinaryFormatter();
				formatter.Serialize(fileStream, rootSection);
				fileStream.Flush();
			}
		}

		#endregion Private Methods

		#region Nested Types

		/// <summary>
		/// Lets a cache file give back only what a saved section holds: the configuration object
		/// model's own types, and the generic collections of strings and of those types in them. Any
		/// other type fails the read, before an object of it is made.
		/// </summary>
		private sealed class CachedSectionBinder : SerializationBinder
		{
			/// <summary>
			/// Generic types are listed as open definitions; IsAllowed checks their arguments one
			/// by one. The string comparer type is here for Dictionary&lt;string, ...&gt;.
			/// </summary>
			private static readonly Type[] AllowedTypes = new Type[]
			{
				typeof(string), typeof(Dictionary<,>), typeof(KeyValuePair<,>), typeof(Collection<>), typeof(List<>),
				EqualityComparer<string>.Default.GetType()
			};

			public override Type BindToType(string assemblyName, string typeName)
			{
				// throwOnError is true, so a type that cannot be resolved throws instead of giving
				// null.
				Type type = Type.GetType(typeName + ", " + assemblyName, true);
				if (!IsAllowed(type))
				{
					throw new SerializationException("Type not allowed in a configuration cache file: " + type.AssemblyQualifiedName);
				}

				return type;
			}

			private static bool IsAllowed(Type type)
			{
				// Any type from the assembly of ConfigurationSection passes.
				if (type.Assembly == typeof(ConfigurationSection).Assembly
					|| Array.IndexOf(AllowedTypes, type) >= 0)
				{
					return true;
				}

				// Arrays are judged by element type, so string[] passes.
				if (type.IsArray)
				{
					return IsAllowed(type.GetElementType());
				}

				// The definition must be listed and every argument allowed: List<string> passes,
				// List<int> fails because int is not listed.
				if (!type.IsGenericType
					|| Array.IndexOf(AllowedTypes, type.GetGenericTypeDefinition()) < 0)
				{
					return false;
				}

				foreach (Type argument in type.GetGenericArguments())
				{
					if (!IsAllowed(argument))
					{
						return false;
					}
				}

				return true;
			}
		}

		#endregion Nested Types
	}
}
