using System.IO;
using TrackIt.Utility.Common;
using TrackIt.Framework.ErrorHandling;
using System.Configuration;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
    /// <summary>
    /// Serves up User Preference based dictionaries
    /// </summary>
    public class UserDictionaryConfigurationSource : FileOverwriteSource
    {
        #region Constructors
        public UserDictionaryConfigurationSource() : base()
        {
        }
        #endregion

        #region Instance Methods
        public override void Initialize(AppConfigInfo appConfigInfo, ConfigurationLocator locator)
        {
            Name = locator.Key;
            // Any other locator type throws InvalidCastException here, after Name has already been
            // set from the key.
            DictionaryConfigurationLocator dictLocator = (DictionaryConfigurationLocator)locator;

            //create the directory as part of initialization if it is not there yet

            if(!Directory.Exists(appConfigInfo.Path))
            {
                Directory.CreateDirectory(appConfigInfo.Path);
            }

            //alpha names _CANNOT_ have spaces.  ignoring component namespace(?)
            //may conflict in weird ways at some point.  
            Path = System.IO.Path.Combine(appConfigInfo.Path, dictLocator.Name + ".dict");
            // The file name comes from the locator's Name, so Spelling becomes Spelling.dict in
            // the configured directory. The watcher is added even if the file does not exist yet.
            AddFileWatcher(Path);
        }

        #endregion
    }
}
