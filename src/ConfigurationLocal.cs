/*
 * Acts as the in-process front for the configuration component: each public operation calls the
 * observer's pre hook, hands the call to an interceptor, then calls the post hook. A BaseException
 * is rethrown as is, and any other exception is wrapped in ConfigurationException. OnInit must run
 * before any operation; it stores the credentials and builds the interceptor, whose secure
 * delegator wraps a MultisourceConfigurationImpl obtained through a creation strategy. The
 * strategy, the implementation class name and the instance information are static, so every
 * ConfigurationLocal in the process shares them and the first initialization decides their values.
 * Dispose, the finalizer, OnDispose and OnRelease tear the interceptor down under the shared lock.
 */
using System;
using System.Collections;
using System.Diagnostics;

using TrackIt.Core.Configuration;
using TrackIt.Framework.Component;
using TrackIt.Core.Credential;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Deployment.Common;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
    /// <summary>
    /// ConfigurationLocal is the local proxy to access the Configuration component.
    /// </summary>
    [DebuggerNonUserCode]
    public sealed class ConfigurationLocal : Configuration
    {
        //
        // This lock only applies to instances of ConfigurationLocal
        //
        static Object ObjectLock = new Object();
        /// <summary>
        /// Cleared when the interceptor's OnDispose throws, and set back to true after a dispose
        /// that completes; being static, it is shared by every instance.
        /// </summary>
        static bool _logOnDisposeError = true;
        /// <summary>
        /// Same pattern as the dispose flag, but driven by the interceptor's OnRelease.
        /// </summary>
        static bool _logOnReleaseError = true;

        /// <summary>
        /// Read once from the ConfigurationImplementationClass app setting during the first
        /// GetImplementationInstance, then passed to every CreationStrategy.GetInstance call; it is
        /// null if that setting is absent.
        /// </summary>
        static string ImplementationClassName = null;
        /// <summary>
        /// Built by the first GetInstanceInformation call from that instance's RemotingHelper, then
        /// returned to every instance, so a later Port change is not reflected in it.
        /// </summary>
        static InstanceInformation InstanceInfo = null;
        /// <summary>
        /// Created once under ObjectLock as a SingletonInstanceCreationStrategy;
        /// GetImplementationInstance and OnReinit both ask it for the implementation object.
        /// </summary>
        static IInstanceCreationStrategy CreationStrategy = null;
        /// <summary>
        /// Guards the one-time setup in GetImplementationInstance; it is written inside ObjectLock
        /// but read both outside and inside it, a double-checked pattern.
        /// </summary>
        static bool IsCreationStrategyInitialized = false;

        /// <summary>
        /// Makes the body of Dispose(bool) run at most once per instance.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Captured by OnInit and reused for the implementation's OnInit, the interceptor's OnInit
        /// and OnReinit.
        /// </summary>
        private SecurityCredentials _credentials;
        /// <summary>
        /// Target of every interface method; it is null before OnInit and after OnDispose, so a
        /// call in either state fails with a NullReferenceException that the method wraps in
        /// ConfigurationException.
        /// </summary>
        private ConfigurationInterceptor _interceptor;
        /// <summary>
        /// Created lazily by the RemotingHelper property and released by Dispose(true).
        /// </summary>
        private RemotingHelper _remotingHelper;

        /// <summary>
        /// Finalizer path: Dispose(false) leaves the RemotingHelper alone but still calls
        /// OnDispose, which tears down the interceptor.
        /// </summary>
        ~ConfigurationLocal()
        {
            Dispose(false);
        }

        /// <summary>
        /// Creates the helper on first use without locking; after Dispose(true) has cleared the
        /// field, a later access builds a new helper.
        /// </summary>
        private RemotingHelper RemotingHelper
        {
            get
            {
                if (_remotingHelper == null)
                {
                    _remotingHelper = new RemotingHelper();
                }

                return _remotingHelper;
            }
        }

        /// <summary>
        /// Optional hook object; while it is null the interface methods skip their pre and post
        /// calls, and OnDispose sets it back to null.
        /// </summary>
        private AbstractConfigurationObserver _observer;
        public override AbstractConfigurationObserver Observer
        {
            get
            {
                return _observer;
            }
            set
            {
                _observer = value;
            }
        }

        /// <summary>
        /// The setter discards its value, so Host always reports the local machine name.
        /// </summary>
        public override string Host
        {
            get
            {
                return Environment.MachineName;
            }
            set
            {
            }
        }

        /// <summary>
        /// Reads and writes the port on this instance's RemotingHelper, creating the helper if
        /// needed.
        /// </summary>
        public override int Port
        {
            get
            {
                return this.RemotingHelper.RemotingPort;
            }
            set
            {
                this.RemotingHelper.RemotingPort = value;
            }
        }

        /// <summary>
        /// Returns the static cached InstanceInformation, building it on first use from the local
        /// URI, machine name, remoting port, registration name, implementation class name and
        /// assembly version; the null check takes no lock, so two first callers may each build one
        /// and the last write stays.
        /// </summary>
        public override InstanceInformation GetInstanceInformation()
        {
            if (InstanceInfo == null)
            {
                InstanceInfo = new InstanceInformation("N/A",
                    "Configuration",
                    "Service",
                    this.RemotingHelper.GetLocalURI(),
                    Environment.MachineName,
                    this.RemotingHelper.RemotingPort.ToString(),
                    this.RemotingHelper.RemotingRegistrationName,
                    ConfigurationLocal.ImplementationClassName,
                    ComponentInstanceType.Local.ToString(),
                    ImplementationAssemblyVersion);
            }

            return InstanceInfo;
        }

        private string _implementationAssemblyVersion;
        /// <summary>
        /// Looked up once per instance from the assembly of this object, then kept in the field
        /// above.
        /// </summary>
        private string ImplementationAssemblyVersion
        {
            get
            {
                if (_implementationAssemblyVersion == null)
                {
                    _implementationAssemblyVersion = SystemUtility.GetAssemblyVersionAsString(this);
                }

                return _implementationAssemblyVersion;
            }
        }

        /// <summary>
        /// Always true; there is no check of the interceptor or the implementation.
        /// </summary>
        public override bool IsRunning
        {
            get
            {
                return true;
            }
        }

        #region Interface Methods
        /// <summary>
        /// Pattern shared by every interface method below: pre hook, interceptor call, post hook.
        /// If the interceptor throws, the post hook is skipped, a BaseException propagates
        /// unchanged, and anything else is wrapped once in ConfigurationException. The observer is
        /// read again for each hook.
        /// </summary>
        public override ConfigurationSection GetRootSection(ConfigurationLocator locator)
        {
            ConfigurationSection result = null;
            try
            {
                if (Observer != null)
                {
                    Observer.PreGetRootSection(locator);
                }

                // The interceptor's result is returned untouched, including null.
                result = _interceptor.GetRootSection(locator);

                if (Observer != null)
                {
                    Observer.PostGetRootSection(locator);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }

            return result;
        }
        /// <summary>
        /// The caller's CRC value goes unchanged to both hooks and to the interceptor, which alone
        /// decides what section, if any, comes back.
        /// </summary>
        public override ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, int rootSectionCRCValue)
        {
            ConfigurationSection result = null;
            try
            {
                if (Observer != null)
                {
                    Observer.PreVerifyRootSectionCRCValue(locator, rootSectionCRCValue);
                }

                result = _interceptor.VerifyRootSectionCRCValue(locator, rootSectionCRCValue);

                if (Observer != null)
                {
                    Observer.PostVerifyRootSectionCRCValue(locator, rootSectionCRCValue);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }

            return result;
        }
        /// <summary>
        /// Overload that adds a content type, passed through to the hooks and the interceptor as
        /// given.
        /// </summary>
        public override ConfigurationSection GetRootSection(ConfigurationLocator locator, ConfigurationContentType contentType)
        {
            ConfigurationSection result = null;
            try
            {
                if (Observer != null)
                {
                    Observer.PreGetRootSection(locator, contentType);
                }

                result = _interceptor.GetRootSection(locator, contentType);

                if (Observer != null)
                {
                    Observer.PostGetRootSection(locator, contentType);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }

            return result;
        }
        /// <summary>
        /// Combines the content-type and CRC overloads; the three arguments reach the hooks and the
        /// interceptor in the same order.
        /// </summary>
        public override ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, ConfigurationContentType contentType, int rootSectionCRCValue)
        {
            ConfigurationSection result = null;
            try
            {
                if (Observer != null)
                {
                    Observer.PreVerifyRootSectionCRCValue(locator, contentType, rootSectionCRCValue);
                }

                result = _interceptor.VerifyRootSectionCRCValue(locator, contentType, rootSectionCRCValue);

                if (Observer != null)
                {
                    Observer.PostVerifyRootSectionCRCValue(locator, contentType, rootSectionCRCValue);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }

            return result;
        }
        /// <summary>
        /// The section name is not checked here, so a null or empty name reaches the observer and
        /// the interceptor as given.
        /// </summary>
        public override ConfigurationSection GetSection(ConfigurationLocator locator, System.String sectionName)
        {
            ConfigurationSection result = null;
            try
            {
                if (Observer != null)
                {
                    Observer.PreGetSection(locator, sectionName);
                }

                result = _interceptor.GetSection(locator, sectionName);

                if (Observer != null)
                {
                    Observer.PostGetSection(locator, sectionName);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }

            return result;
        }
        /// <summary>
        /// Content-type variant of GetSection, following the same hook and exception path.
        /// </summary>
        public override ConfigurationSection GetSection(ConfigurationLocator locator, System.String sectionName, ConfigurationContentType contentType)
        {
            ConfigurationSection result = null;
            try
            {
                if (Observer != null)
                {
                    Observer.PreGetSection(locator, sectionName, contentType);
                }

                result = _interceptor.GetSection(locator, sectionName, contentType);

                if (Observer != null)
                {
                    Observer.PostGetSection(locator, sectionName, contentType);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }

            return result;
        }
        /// <summary>
        /// The initial 0 is never returned on failure, because every exception leaves the method by
        /// a throw; any value returned comes from the interceptor.
        /// </summary>
        public override System.Int32 SetSection(ConfigurationLocator locator, ConfigurationSection section)
        {
            int result = 0;
            try
            {
                if (Observer != null)
                {
                    Observer.PreSetSection(locator, section);
                }

                result = _interceptor.SetSection(locator, section);

                if (Observer != null)
                {
                    Observer.PostSetSection(locator, section);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }

            return result;
        }
        /// <summary>
        /// The same list reference goes to the pre hook, the interceptor and the post hook, so a
        /// change the pre hook makes to the list is what the interceptor receives.
        /// </summary>
        public override void SetSections(ConfigurationLocator locator, IList sections)
        {
            try
            {
                if (Observer != null)
                {
                    Observer.PreSetSections(locator, sections);
                }

                _interceptor.SetSections(locator, sections);

                if (Observer != null)
                {
                    Observer.PostSetSections(locator, sections);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }
        }
        /// <summary>
        /// No result is returned; a missing section is reported, if at all, by an exception from
        /// the interceptor.
        /// </summary>
        public override void DeleteSection(ConfigurationLocator locator, System.String sectionName)
        {
            try
            {
                if (Observer != null)
                {
                    Observer.PreDeleteSection(locator, sectionName);
                }

                _interceptor.DeleteSection(locator, sectionName);

                if (Observer != null)
                {
                    Observer.PostDeleteSection(locator, sectionName);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }
        }
        /// <summary>
        /// Takes only a locator; which sections go is up to the interceptor.
        /// </summary>
        public override void DeleteAllSections(ConfigurationLocator locator)
        {
            try
            {
                if (Observer != null)
                {
                    Observer.PreDeleteAllSections(locator);
                }

                _interceptor.DeleteAllSections(locator);

                if (Observer != null)
                {
                    Observer.PostDeleteAllSections(locator);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }
        }
        /// <summary>
        /// Parameterless form; the locator-scoped form follows, and both pass straight through to
        /// the interceptor.
        /// </summary>
        public override void ResetAllClientCacheChecksums()
        {
            try
            {
                if (Observer != null)
                {
                    Observer.PreResetAllClientCacheChecksums();
                }

                _interceptor.ResetAllClientCacheChecksums();

                if (Observer != null)
                {
                    Observer.PostResetAllClientCacheChecksums();
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }
        }

        public override void ResetClientCacheChecksum(ConfigurationLocator configurationLocator)
        {
            try
            {
                if (Observer != null)
                {
                    Observer.PreResetClientCacheChecksum(configurationLocator);
                }

                _interceptor.ResetClientCacheChecksum(configurationLocator);

                if (Observer != null)
                {
                    Observer.PostResetClientCacheChecksum(configurationLocator);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }
        }

        /// <summary>
        /// Parameterless and locator-scoped overloads of the client-cache delete share the hook
        /// names, which differ only by argument.
        /// </summary>
        public override void DeleteClientCache()
        {
            try
            {
                if (Observer != null)
                {
                    Observer.PreDeleteClientCache();
                }

                _interceptor.DeleteClientCache();

                if (Observer != null)
                {
                    Observer.PostDeleteClientCache();
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }
        }
        
        public override void DeleteClientCache(ConfigurationLocator configurationLocator)
        {
            try
            {
                if (Observer != null)
                {
                    Observer.PreDeleteClientCache(configurationLocator);
                }

                _interceptor.DeleteClientCache(configurationLocator);

                if (Observer != null)
                {
                    Observer.PostDeleteClientCache(configurationLocator);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }
        }

        /// <summary>
        /// This and the queries below take no input; their post hook fires only after the
        /// interceptor has returned a value.
        /// </summary>
        public override ProductVersion GetProductVersion()
        {
            ProductVersion result = null;
            try
            {
                if (Observer != null)
                {
                    Observer.PreGetProductVersion();
                }

                result = _interceptor.GetProductVersion();

                if (Observer != null)
                {
                    Observer.PostGetProductVersion();
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }

            return result;
        }

        public override Version GetServiceVersion()
        {
            Version result = null;
            try
            {
                if (Observer != null)
                {
                    Observer.PreGetServiceVersion();
                }

                result = _interceptor.GetServiceVersion();

                if (Observer != null)
                {
                    Observer.PostGetServiceVersion();
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }

            return result;
        }

        public override DeploymentValues GetProductDeploymentValues()
        {
            DeploymentValues result = null;
            try
            {
                if (Observer != null)
                {
                    Observer.PreGetProductDeploymentValues();
                }

                result = _interceptor.GetProductDeploymentValues();

                if (Observer != null)
                {
                    Observer.PostGetProductDeploymentValues();
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }

            return result;
        }

        /// <summary>
        /// The byte array is returned as the interceptor produced it; this method makes no copy.
        /// </summary>
        public override byte[] GetFileContent(ConfigurationLocator configurationLocator)
        {
            byte[] result = null;
            try
            {
                if (Observer != null)
                {
                    Observer.PreGetFileContent(configurationLocator);
                }

                result = _interceptor.GetFileContent(configurationLocator);

                if (Observer != null)
                {
                    Observer.PostGetFileContent(configurationLocator);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }

            return result;
        }
        
        /// <summary>
        /// Time-zone queries are passed through without caching, so each call reaches the
        /// interceptor.
        /// </summary>
        public override TimeZoneInfo GetTrackItServerTimeZoneInfo()
        {
            TimeZoneInfo result = null;
            try
            {
                if (Observer != null)
                {
                    Observer.PreGetTrackItServerTimeZoneInfo();
                }

                result = _interceptor.GetTrackItServerTimeZoneInfo();

                if (Observer != null)
                {
                    Observer.PostGetTrackItServerTimeZoneInfo();
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }

            return result;
        }
        
        public override string GetTrackItServerTimeZoneName()
        {
            string result = null;
            try
            {
                if (Observer != null)
                {
                    Observer.PreGetTrackItServerTimeZoneName();
                }

                result = _interceptor.GetTrackItServerTimeZoneName();

                if (Observer != null)
                {
                    Observer.PostGetTrackItServerTimeZoneName();
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }

            return result;
        }
        
        #endregion

        #region Initialization and Termination


        /// <summary>
        /// Disposes managed and interceptor state, then suppresses finalization so the finalizer is
        /// not queued for this instance.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once per instance because of _disposed. With true it also disposes the
        /// RemotingHelper; in both modes it calls OnDispose, so the interceptor is torn down even
        /// from the finalizer.
        /// </summary>
        private void Dispose(bool disposeManagedResources)
        {
            // Check to see if Dispose has already been called.
            if (!this._disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposeManagedResources)
                {
                    if (_remotingHelper != null)
                    {
                        _remotingHelper.Dispose();
                        // Cleared so a later property access would build a fresh helper instead of
                        // using a disposed one.
                        _remotingHelper = null;
                    }
                }

                // Call the appropriate methods to clean up 
                // unmanaged resources here.
                // If disposing is false, 
                // only the following code is executed.			

                OnDispose();

                // Note disposing has been done.
                _disposed = true;

            }
        }

        /// <summary>
        /// The cast runs outside the try, so an initData that is not SecurityCredentials raises
        /// InvalidCastException unwrapped, while null is stored as null credentials. Setup failures
        /// other than BaseException become ConfigurationException with
        /// ComponentInitializationError.
        /// </summary>
        public override void OnInit(Object initData)
        {
            this._credentials = (SecurityCredentials)initData;

            try
            {
                InitializeInterceptorInstance();
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e, ErrorCode.ComponentInitializationError, "ConfigurationLocal");
            }

        }

        /// <summary>
        /// Reinitializes the shared singleton implementation with the credentials stored by OnInit;
        /// initData is not used. It does nothing before setup or when the strategy is not a
        /// singleton strategy, and the interceptor is not rebuilt.
        /// </summary>
        public override void OnReinit(object initData)
        {
            if ((IsCreationStrategyInitialized) && (CreationStrategy is SingletonInstanceCreationStrategy))
            {
                lock (ObjectLock)
                {
                    MultisourceConfigurationImpl impl = (MultisourceConfigurationImpl)CreationStrategy.GetInstance(ImplementationClassName);
                    impl.OnReinit(_credentials);
                }
            }
        }

        /// <summary>
        /// Order matters: the implementation is fetched (and, for the first caller, initialized)
        /// before it is wrapped, and the interceptor gets its credentials through OnInit before its
        /// SecureDelegator is set.
        /// </summary>
        private void InitializeInterceptorInstance()
        {
            MultisourceConfigurationImpl impl = GetImplementationInstance();
            IConfigurationSecureDelegator i_secureDel = new ConfigurationSecure(impl);

            this._interceptor = InterceptorHelper.GetInterceptorInstance();
            this._interceptor.OnInit(this._credentials);
            this._interceptor.SecureDelegator = i_secureDel;
        }

        /// <summary>
        /// The first caller takes the lock, reads the class name, creates the strategy, fetches the
        /// implementation, calls its OnInit with that caller's credentials, and marks setup done.
        /// Later callers skip the lock and fetch from the strategy, calling OnInit again only for
        /// an AlwaysCreateInstanceCreationStrategy.
        /// </summary>
        private MultisourceConfigurationImpl GetImplementationInstance()
        {
            MultisourceConfigurationImpl impl = null;

            InstanceCreationStrategyType strategyType = InstanceCreationStrategyType.Undefined;

            if (!IsCreationStrategyInitialized)
            {
                lock (ObjectLock)
                {
                    // Second check inside the lock: a thread that lost the race finds setup
                    // already done, leaves impl null and falls through to the plain lookup below.
                    if (!IsCreationStrategyInitialized)
                    {
                        ImplementationClassName = System.Configuration.ConfigurationManager.AppSettings["ConfigurationImplementationClass"];

                        Type t = typeof(SingletonInstanceCreationStrategy);
                        CreationStrategy = (IInstanceCreationStrategy)System.Activator.CreateInstance(t);
                    }

                    // A null strategy raises ComponentInitializationError while the flag is still
                    // false, so a later call repeats the setup.
                    if (CreationStrategy == null)
                    {
                        throw new ConfigurationException(ErrorCode.ComponentInitializationError, "Configuration Strategy");
                    }


                    // Only the caller that performed the setup initializes the singleton here,
                    // with its own credentials; instances created later share that object without
                    // reinitializing it.
                    if (!IsCreationStrategyInitialized && CreationStrategy is SingletonInstanceCreationStrategy)
                    {
                        impl = (MultisourceConfigurationImpl)CreationStrategy.GetInstance(ImplementationClassName);
                        impl.OnInit(_credentials);
                    }

                    IsCreationStrategyInitialized = true;
                }
            }


            // Reached by every caller except the one that just did the setup.
            if (impl == null)
            {
                impl = (MultisourceConfigurationImpl)CreationStrategy.GetInstance(ImplementationClassName);

                if (CreationStrategy is AlwaysCreateInstanceCreationStrategy)
                {
                    impl.OnInit(_credentials);
                }
            }
            impl.CreationStrategyType = strategyType;
            return impl;
        }

        /// <summary>
        /// Runs the interceptor's registration while holding the lock also taken by OnReinit,
        /// OnDispose, OnRelease and the first setup, so these steps never overlap across instances.
        /// </summary>
        public override void OnRegister()
        {
            try
            {
                lock (ObjectLock)
                {
                    _interceptor.OnRegister();
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException(e);
            }
        }

        /// <summary>
        /// Swallows any exception from the interceptor's OnDispose, only clearing the static flag.
        /// In every case it then drops the interceptor and the observer, so later interface calls
        /// on this instance fail wrapped in ConfigurationException.
        /// </summary>
        public override void OnDispose()
        {
            try
            {
                lock (ObjectLock)
                {
                    if (_interceptor != null)
                    {
                        _interceptor.OnDispose();
                    }
                    // Reached only when the interceptor's OnDispose returned normally.
                    _logOnDisposeError = true;
                }
            }
            catch (Exception)
            {
                if (_logOnDisposeError)
                {
                    _logOnDisposeError = false;
                }
            }
            finally
            {
                // The finally clears these even after a failure, so a second OnDispose skips the
                // interceptor call.
                _interceptor = null;
                Observer = null;
            }
        }

        /// <summary>
        /// Works like OnDispose but keeps its references to the interceptor and the observer;
        /// exceptions are swallowed, with only the static flag cleared.
        /// </summary>
        public override void OnRelease()
        {
            try
            {
                lock (ObjectLock)
                {
                    if (_interceptor != null)
                    {
                        _interceptor.OnRelease();
                    }
                    // Reached only when the interceptor's OnRelease returned normally.
                    _logOnReleaseError = true;
                }
            }
            catch (Exception)
            {
                if (_logOnReleaseError)
                {
                    _logOnReleaseError = false;
                }
            }
        }

        #endregion
    }
}
