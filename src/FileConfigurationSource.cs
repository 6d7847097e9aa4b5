/*
 * Configuration source backed by one file that reloads lazily when a FileSystemWatcher reports a
 * change. Load runs under LoadOrSaveLock: it verifies the path, runs LoadCore, points the watcher
 * at Path and clears SourceChanged. Watcher events set the flag again, so the next read reloads.
 * For the two compressed, encrypted content types, the raw bytes are kept as opaque
 * ConfigurationData with an Adler-32 value in CrcValue. Save stamps the modified date and writes
 * under the same lock.
 */
using System;
using System.IO;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
	public abstract class FileConfigurationSource : ConfigurationSource
	{
		protected object LoadOrSaveLock
		{
			get { return _loadOrSaveLock; }
		}

		public bool SourceChanged
		{
			get { return _sourceChanged; }
			set { _sourceChanged = value; }
		}

		public ConfigurationContentType ConfigurationContentType
		{
			get { return _configurationContentType; }
			set
			{
				// The prior value is kept so ContentTypeChanged can tell whether the latest
				// assignment changed the type; assigning the same type twice makes it report
				// false.
				_previousConfigurationContentType = _configurationContentType;
				_configurationContentType = value;
			}
		}

		private ConfigurationContentType _configurationContentType = ConfigurationContentType.Plaintext;
		private ConfigurationContentType _previousConfigurationContentType = ConfigurationContentType.Plaintext;
		private bool _sourceChanged = true;
		private FileSystemWatcher _fileWatcher;
		private object _loadOrSaveLock = new object();
		private bool _wasLoadingFeedbackLogged;

		protected bool ContentTypeChanged
		{
			get { return !(_previousConfigurationContentType == _configurationContentType); }
		}

		protected override void Load()
		{
			if (SourceChanged)
			{
				bool lockTaken = false;

				try
				{
					System.Threading.Monitor.Enter(LoadOrSaveLock, ref lockTaken);

					// Checked again under the lock because another thread may have finished
					// loading while this one waited.
					if (SourceChanged)
					{
						VerifySourcePath();

						LoadCore();
						AddFileWatcher(Path);

						// Cleared only after LoadCore returns; if it throws, the flag stays true
						// and the next Load retries.
						SourceChanged = false;
					}
				}
				finally
				{
					if (lockTaken)
					{
						System.Threading.Monitor.Exit(LoadOrSaveLock);
					}
				}
			}
		}

		protected virtual void LoadCore()
		{
			try
			{
				// The empty using body only tests that the file can be opened; on failure the root
				// section is dropped and the exception is rethrown to the caller.
				using (new FileStream(Path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
				{ }
			}
			catch (Exception)
			{
				RootConfigurationSection = null;
				throw;
			}

			if (!_wasLoadingFeedbackLogged)
			{
				ConfigurationLog.Info("Loading file: " + Path);
				_wasLoadingFeedbackLogged = true;
			}

			LoadOpaqueData();
		}

		protected void LoadOpaqueData()
		{
			// Only these two content types are handled here; for any other type this method
			// changes nothing and subclasses do the parsing.
			if (ConfigurationContentType == ConfigurationContentType.CompressedSslEncryptedBase64Encoded
				|| ConfigurationContentType == ConfigurationContentType.CompressedEncryptedBase64Encoded)
			{
				if (null == RootConfigurationSection)
				{
					RootConfigurationSection = new ConfigurationSection(Name, "/", null);
				}

				ConfigurationData configData = new ConfigurationData(RootConfigurationSection);
				configData.Content = GetFileContent();

				RootConfigurationSection.ConfigurationData = configData;

				Int32 crc = ChecksumUtility.GetAdler32Value(configData.Content);
				RootConfigurationSection.CrcValue = crc;
			}
		}

		public virtual byte[] GetFileContent()
		{
			byte[] byteContent;
			try
			{
				using (FileStream fileStream = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					byteContent = new byte[fileStream.Length];
					fileStream.Read(byteContent, 0, byteContent.Length);
				}
			}
			catch (Exception exception)
			{
				// On any error the failure is logged and an empty array is returned instead of
				// throwing.
				byteContent = new byte[0];
				ConfigurationLog.Error(exception, "Could not load file: " + Path);
			}

			return byteContent;
		}

		protected void Save()
		{
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(LoadOrSaveLock, ref lockTaken);

				if (null != RootConfigurationSection)
				{
					RootConfigurationSection.ModifiedDate = DateTime.Now;
				}
				
				SaveCore();
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(LoadOrSaveLock);
				}
			}
		}

		protected virtual void SaveCore()
		{
			if (null != RootConfigurationSection
				&& null != RootConfigurationSection.ConfigurationData)
			{
				// FileMode.Create truncates an existing file before the write, and CrcValue is
				// recomputed afterwards so it matches the saved content.
				using (FileStream fileStream = new FileStream(Path, FileMode.Create))
				{
					fileStream.Write(RootConfigurationSection.ConfigurationData.Content, 0, (Int32)RootConfigurationSection.ConfigurationData.Length);
					fileStream.Flush();
				}

				RootConfigurationSection.CrcValue = ChecksumUtility.GetAdler32Value(RootConfigurationSection.ConfigurationData.Content);
			}
		}		

		protected virtual void AddFileWatcher(string path)
		{
			// When the path is empty or the file is missing, an existing watcher is unhooked and
			// disposed so stale events stop; otherwise only a warning is logged.
			if (ValueUtility.IsEmptyOrNullString(path)
				|| !File.Exists(path))
			{
				if (null != _fileWatcher)
				{
					ConfigurationLog.Warn(String.Format("Removing file watcher for file {0} - New non-existing file specified: {1}",
						System.IO.Path.Combine(_fileWatcher.Path, _fileWatcher.Filter),
						path));
					EnableFileWatcherEvents(false);
					_fileWatcher.Dispose();
					_fileWatcher = null;
				}
				else
				{
					ConfigurationLog.Warn(String.Format("Cannot add a file watcher to non-existing file: {0}", path));
				}

				return;
			}

			// An existing watcher is retargeted in place when its directory or file name differ,
			// which keeps its handlers attached.
			if (null != _fileWatcher)
			{
				string fileName = System.IO.Path.GetFileName(path);

				if (_fileWatcher.Filter != fileName
					|| _fileWatcher.Path != System.IO.Path.GetDirectoryName(path))
				{
					ConfigurationLog.Info(String.Format("Updating file watcher for file: {0} - Watching new file: {1}",
						System.IO.Path.Combine(_fileWatcher.Path, fileName),
						path));
					_fileWatcher.Path = System.IO.Path.GetDirectoryName(path);
					_fileWatcher.Filter = fileName;
				}

				return;
			}

			_fileWatcher = new FileSystemWatcher();
			_fileWatcher.NotifyFilter = (NotifyFilters.FileName
				| NotifyFilters.DirectoryName
				| NotifyFilters.Size
				| NotifyFilters.LastWrite
				| NotifyFilters.CreationTime);

			_fileWatcher.Path = System.IO.Path.GetDirectoryName(path);
			_fileWatcher.Filter = System.IO.Path.GetFileName(path);
			EnableFileWatcherEvents(true);
			_fileWatcher.EnableRaisingEvents = true;
		}

		private void EnableFileWatcherEvents(bool enable)
		{
			if (enable)
			{
				_fileWatcher.Changed += OnSourceChanged;
				_fileWatcher.Deleted += OnSourceChanged;
				_fileWatcher.Renamed += OnSourceChanged;
			}
			else
			{
				_fileWatcher.Changed -= OnSourceChanged;
				_fileWatcher.Deleted -= OnSourceChanged;
				_fileWatcher.Renamed -= OnSourceChanged;
			}
		}

		protected virtual void OnSourceChanged(object source, System.IO.FileSystemEventArgs e)
		{
			if (!SourceChanged)
			{
				ConfigurationLog.Info("Detected Configuration file change: " + Path);
			}

			// Only the flag is set here, and the reload waits for the next Load. The log line is
			// written only on the first event after a load, so a burst of events logs once.
			SourceChanged = true;
		}

		/// <summary>
		/// Runs under the lock before each reload; by default it does nothing.
		/// </summary>
		protected virtual void VerifySourcePath()
		{ }
	}
}
