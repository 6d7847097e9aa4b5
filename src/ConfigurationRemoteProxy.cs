/*
 * Exposes the configuration service to remote callers. The class derives from MarshalByRefObject,
 * so a remoting client holds a proxy to it. Each configuration call is forwarded to a
 * Configuration taken from ConfigurationFactory.GetInstance(), which is disposed right after the
 * call. Remoting details such as host, port, registration name and local URI come from a lazily
 * created RemotingHelper, which also feeds the cached InstanceInformation for this service. The
 * static IsEnabled flag must be true before any instance is constructed. OnDispose, reached
 * through Dispose, drops the cached helper and instance information so both are rebuilt from app
 * settings on next use.
 */
using System;
using System.Net.Sockets;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class ConfigurationRemoteProxy : MarshalByRefObject, IConfigurationSecureDelegator, IDisposable
    {
        #region Private Static Data Members
        /// <summary>
        /// Shared by all instances. The constructor checks it, so it must be switched on before
        /// anything creates a proxy.
        /// </summary>
        private static bool _isEnabled;
        #endregion

        #region Private Data Members
        /// <summary>
        /// Created on first access through the RemotingHelper property and cleared by OnDispose.
        /// The next access then builds a new helper that reads its app settings again.
        /// </summary>
        private RemotingHelper _remotingHelper;
        /// <summary>
        /// Built by the first GetInstanceInformation call and returned unchanged afterwards until
        /// OnDispose resets it to null.
        /// </summary>
        private InstanceInformation _instanceInfo;
        #endregion

        #region Public Properties

        public static bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        private RemotingHelper RemotingHelper
        {
            get
            {
                // A null field means the helper was either never used or released by OnDispose;
                // both cases get a fresh helper.
                if (_remotingHelper == null)
                {
                    _remotingHelper = new RemotingHelper();
                }
                return _remotingHelper;
            }
        }
        
        public string Host
        {
            get { return RemotingHelper.RemotingHost; }
            // Passing null or an empty string makes the helper forget the host. The next read then
            // falls back to the ConfigurationRemotingHost app setting or the machine name.
            set { RemotingHelper.RemotingHost = value; }
        }

        public int Port
        {
            get { return RemotingHelper.RemotingPort; }
            // A value of zero or less is stored as is. The next read of Port then parses the
            // ConfigurationRemotingPort app setting again.
            set { RemotingHelper.RemotingPort = value; }
        }

        #endregion

        #region Constructors

        public ConfigurationRemoteProxy()
        {
            // Construction is refused while remoting is switched off, and the SocketException
            // carries the configured port as its error code. Reading the port here can itself
            // throw a ConfigurationException when the ConfigurationRemotingPort setting is
            // missing, not numeric or not positive.
            if (!IsEnabled)
            {
                throw new SocketException(RemotingHelper.RemotingPort);
            }
        }       

        #endregion

        #region Public Instance Methods

        public InstanceInformation GetInstanceInformation()
        {
            if (_instanceInfo == null)
            {
                // Only the implementation class name and assembly version are taken from the
                // factory's own information. The other fields describe this service's remoting
                // endpoint, including the local URI built from channel type, machine name, port
                // and registration name.
                InstanceInformation sourceInstanceInfo = ConfigurationFactory.GetInstanceInformation();
                _instanceInfo = new InstanceInformation("N/A",
                                                        "Configuration",
                                                        "Service",
                                                        RemotingHelper.GetLocalURI(),
                                                        Environment.MachineName,
                                                        RemotingHelper.RemotingPort.ToString(),
                                                        RemotingHelper.RemotingRegistrationName,
                                                        sourceInstanceInfo.ImplementationClassName,
                                                        ComponentInstanceType.Service.ToString(),
                                                        sourceInstanceInfo.ImplementationAssemblyVersion);                                                        
            }
            return _instanceInfo;
        }

        #region IConfigurationSecureDelegator Implementation
        #region IComponent Members

        public bool IsRunning
        {
            get
            {
                // Each read fetches a fresh Configuration and disposes it once the flag has been
                // read, so the value is never cached here.
                using (Configuration configurationObject = ConfigurationFactory.GetInstance())
                {
                    return configurationObject.IsRunning;
                }
            }
        }
        #endregion

        #region IConfiguration Members
        public ConfigurationSection GetRootSection(ConfigurationLocator locator)
        {
            ConfigurationSection configurationSection;
            // The same pattern runs through every forwarding method below. The result is copied to
            // a local inside the using block so it can be returned after the Configuration is
            // disposed. Arguments pass through unchanged, and any exception from the call
            // propagates to the caller after disposal.
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                configurationSection = configurationObject.GetRootSection(locator);
            }
            return configurationSection;
        }

        public ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, int rootSectionCRCValue)
        {
            ConfigurationSection configurationSection;
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                // The caller's CRC value is handed through untouched, and whatever section the
                // Configuration returns comes straight back.
                configurationSection = configurationObject.VerifyRootSectionCRCValue(locator, rootSectionCRCValue);
            }
            return configurationSection;
        }

        public ConfigurationSection GetRootSection(ConfigurationLocator locator, ConfigurationContentType contentType)
        {
            ConfigurationSection configurationSection;
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                configurationSection = configurationObject.GetRootSection(locator, contentType);
            }
            return configurationSection;
        }

        public ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, ConfigurationContentType contentType, int rootSectionCRCValue)
        {
            ConfigurationSection configurationSection;
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                configurationSection = configurationObject.VerifyRootSectionCRCValue(locator, contentType, rootSectionCRCValue);
            }
            return configurationSection;
        }

        public ConfigurationSection GetSection(ConfigurationLocator locator, string sectionName)
        {
            ConfigurationSection configurationSection;
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                configurationSection = configurationObject.GetSection(locator, sectionName);
            }
            return configurationSection;
        }

        public ConfigurationSection GetSection(ConfigurationLocator locator, string sectionName, ConfigurationContentType contentType)
        {
            ConfigurationSection configurationSection;
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                configurationSection = configurationObject.GetSection(locator, sectionName, contentType);
            }
            return configurationSection;
        }

        public int SetSection(ConfigurationLocator locator, ConfigurationSection section)
        {
            int newChecksum;
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                // The int returned by the Configuration's SetSection is passed back to the caller
                // as the new checksum.
                newChecksum = configurationObject.SetSection(locator, section);
            }
            return newChecksum;
        }

        public void SetSections(ConfigurationLocator locator, System.Collections.IList sections)
        {
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                // The whole list goes to one Configuration instance in a single call, rather than
                // one instance per section.
                configurationObject.SetSections(locator, sections);
            }
        }

        public void DeleteSection(ConfigurationLocator locator, string sectionName)
        {
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                configurationObject.DeleteSection(locator, sectionName);
            }
        }

        public void DeleteAllSections(ConfigurationLocator locator)
        {
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                configurationObject.DeleteAllSections(locator);
            }
        }

        public void ResetAllClientCacheChecksums()
        {
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                configurationObject.ResetAllClientCacheChecksums();
            }
        }


        public void ResetClientCacheChecksum(ConfigurationLocator configurationLocator)
        {
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                configurationObject.ResetClientCacheChecksum(configurationLocator);
            }
        }

        public void DeleteClientCache()
        {
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                configurationObject.DeleteClientCache();
            }
        }

        public void DeleteClientCache(ConfigurationLocator configurationLocator)
        {
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                configurationObject.DeleteClientCache(configurationLocator);
            }
        }

        #region IConfigurationSourceManagement Members

        public ProductVersion GetProductVersion()
        {
            ProductVersion version;
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                version = configurationObject.GetProductVersion();
            }
            return version;
        }

        public Version GetServiceVersion()
        {
            Version serviceVersion;
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                serviceVersion = configurationObject.GetServiceVersion();
            }
            return serviceVersion;
        }

        public Deployment.Common.DeploymentValues GetProductDeploymentValues()
        {
            Deployment.Common.DeploymentValues deploymentValues;
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                deploymentValues = configurationObject.GetProductDeploymentValues();                
            }
            return deploymentValues;
        }

        public byte[] GetFileContent(ConfigurationLocator configurationLocator)
        {
            byte[] fileContent;
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                fileContent = configurationObject.GetFileContent(configurationLocator);
            }
            return fileContent;
        }

        public TimeZoneInfo GetTrackItServerTimeZoneInfo()
        {
            TimeZoneInfo timeZoneInfo;
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                timeZoneInfo = configurationObject.GetTrackItServerTimeZoneInfo();
            }
            return timeZoneInfo;
        }

        public string GetTrackItServerTimeZoneName()
        {
            string timeZoneName;
            using (Configuration configurationObject = ConfigurationFactory.GetInstance())
            {
                timeZoneName = configurationObject.GetTrackItServerTimeZoneName();
            }
            return timeZoneName;
        }

        #endregion

        #endregion

        #region Service Interface Hook Methods
        public void Dispose()
        {
            // Dispose does no work of its own beyond OnDispose. Disposing and then using the proxy
            // again simply rebuilds the helper and instance information on demand.
            OnDispose();
        }

        #endregion

        #endregion

        #endregion

        #region Internal Instance Methods

        #region ComponentLifecycle Support
        /// <summary>
        /// OnInit, OnReinit, OnRegister and OnRelease do nothing; only OnDispose changes state.
        /// </summary>
        public void OnInit(object initData)
        {
            //do nothing
        }

        public void OnReinit(object initData)
        {
            //do nothing
        }

        public void OnRegister()
        {
            //do nothing
        }

        public void OnDispose()
        {
            // Only references are cleared here. The next GetInstanceInformation, Host or Port
            // access recreates them from the current app settings.
            _instanceInfo = null;
            _remotingHelper = null;
        }

        public void OnRelease()
        {
            //do nothing
        }
        #endregion

        #endregion
    }
}
