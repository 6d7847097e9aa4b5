using System;
using System.IO;

using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
    /// <summary>
    /// Serves up Component based configuration data from an XML File.  
    /// </summary>
    public class RampComponentSource : XmlConfigurationSource
    {
        #region Private Constant Data Members
        /// <summary>
        /// XPath of the root section inside each component file.
        /// </summary>
        private const string RampRootSectionPath = "configuration/rampComponent";
        #endregion

        #region Private Data Members
        private RampConfigurationLocator _rampLocator;

        private string _configurationDirectoryPath;
        #endregion

        #region Private Properties
        private RampConfigurationLocator RampLocator
        {
            get { return _rampLocator; }
            set { _rampLocator = value; }
        }

        private string ConfigurationDirectoryPath
        {
            get { return _configurationDirectoryPath; }
            set { _configurationDirectoryPath = value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public RampComponentSource()
        {
            RootSectionPath = RampRootSectionPath;
        }

        #endregion

        #region Internal Instance Methods
        /// <summary>
        /// Accepts only a RampConfigurationLocator; any other locator type is rejected with
        /// ConfigurationException.
        /// </summary>
        public override void Initialize(AppConfigInfo appConfigInfo, ConfigurationLocator configurationLocator)
        {
            RampLocator = configurationLocator as RampConfigurationLocator;

            if (RampLocator == null)
            {
                throw new ConfigurationException(ConfigurationErrorCode.ConfigurationSourceCreationError,
                                                 "Expected RampConfigurationLocator but received locator of type: " +
                                                 configurationLocator.GetType().FullName);
            }

            // The locator key becomes Name and the first candidate file name.
            Name = RampLocator.Key;
            ConfigurationDirectoryPath = appConfigInfo.Path;
            // Needs Name and ConfigurationDirectoryPath set first, since both feed the candidate
            // paths. VerifySourcePath repeats this resolution on every fetch, so a more specific
            // file added later takes over.
            SetConfigurationFilePath();
        }


        #endregion

        #region Private Instance Methods


        /// <summary>
        /// Attempts to find the correct configuration file to use based on the configuration
        /// locator instance.
        /// </summary>
        private void SetConfigurationFilePath()
        {
            //first attempt to load based on the component namespace which is the "key" in our configuration
            //locators
            Path = System.IO.Path.Combine(ConfigurationDirectoryPath, Name + ".xml");

            //if not found at this level, attempt to locate other versions
            if (!File.Exists(Path))
            {
                //next try remote service name
                if (ValueUtility.IsNotEmptyOrNullString(RampLocator.RemoteServiceName))
                {
                    // Candidates in order, for directory D, namespace A.B, service Svc and host
                    // H1: D\A.B.Svc.xml, D\A.B.H1.xml, D\A.B.SERVICE.xml, D\A.B.xml.
                    string[] querylist = {
                                       //try the service name, which could be the actual application name or 
                                       //"SERVICE" if nothing is provided
                                       System.IO.Path.Combine(ConfigurationDirectoryPath,
                                            string.Format("{0}.{1}{2}", RampLocator.ComponentNamespace,
                                                RampLocator.RemoteServiceName, ".xml")),
                                       //next, try the host
                                       System.IO.Path.Combine(ConfigurationDirectoryPath,
                                            string.Format("{0}.{1}{2}", RampLocator.ComponentNamespace,
                                                RampLocator.RemoteServiceHost, ".xml")),
                                       //next, try generic first
                                       System.IO.Path.Combine(ConfigurationDirectoryPath,
                                            string.Format("{0}.{1}{2}", RampLocator.ComponentNamespace, "SERVICE", ".xml")),
                                       //finally, fall back on generic overlay (no service, never found)
                                       System.IO.Path.Combine(ConfigurationDirectoryPath,
                                            string.Format("{0}{1}", RampLocator.ComponentNamespace, ".xml"))
                    };

                    for(int i=0; i < querylist.Length; i++)
                    {
                        // The last candidate is taken even when it does not exist, so with a
                        // remote service name Path always ends on one of these four. Without one,
                        // Path stays on the key-based file even though it is missing.
                        if (File.Exists(querylist[i]) || (i == querylist.Length - 1))
                        {
                            Path = querylist[i];
                            break;
                        }
                    }
                }

                //assert to validate this worked
                if (ValueUtility.IsEmptyOrNullString(Path))
                {
                    string msg = string.Format("Configuration file name is null for component: {0}",
                                               RampLocator.ComponentNamespace);
                    throw new ArgumentNullException(msg);
                }
            }
        }
        #endregion

        #region Overriden Parent Instance Methods

        /// <summary>
        /// Overriden.  Used as a hook to see if the source path exists every time 
        /// values are fetched.
        /// </summary>
        protected override void VerifySourcePath()
        {
            //do this every time to ensure we match the size/time checks
            SetConfigurationFilePath();
        }


        #endregion
    }
}
