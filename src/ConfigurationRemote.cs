/*
 * Acts as the client-side configuration by forwarding configuration calls to an interceptor that
 * talks to the configuration service through a remoting proxy. OnInit stores the credentials and
 * calls OnRegister, which builds the proxy from the URI that RemotingHelper derives from Host and
 * Port. It then obtains an interceptor, initializes it with those credentials and gives it the
 * proxy as its secure delegator. Most operations wrap the interceptor call in optional observer
 * Pre/Post hooks and translate failures into ConfigurationException. Dispose and OnDispose release
 * the cached proxy under a static lock shared by every instance, and drop the interceptor and
 * observer.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Runtime.Remoting;

using TrackIt.Core.Credential;
using TrackIt.Deployment.Common;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
    /// <summary>
    /// This is a remote proxy implementation of the configuration.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    public sealed class ConfigurationRemote : Configuration
    {
        /// <summary>
        /// Static, so proxy creation, proxy release and dispose are serialized across all instances
        /// of this class, even though each instance caches its own proxy.
        /// </summary>
        private static object ObjectLock = new object();
        /// <summary>
        /// Shared by all instances: set back to true after a dispose that did not fail, and cleared
        /// by the first failed dispose.
        /// </summary>
        private static bool _logOnDisposeError = true;
        /// <summary>
        /// Shared by all instances: set back to true after a release that did not fail, and cleared
        /// by the first failed release.
        /// </summary>
        private static bool _logOnReleaseError = true;

        #region Attributes
        /// <summary>
        /// Set once the dispose body has run, so repeated Dispose calls do nothing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Filled in by OnInit from its init data and reused by InitializeInterceptorInstance and
        /// OnReinit.
        /// </summary>
        private SecurityCredentials _credentials;
        /// <summary>
        /// Null until OnRegister succeeds and again after OnDispose, so OnInit or OnRegister must
        /// run before any forwarding method is called.
        /// </summary>
        private ConfigurationInterceptor _interceptor;
        /// <summary>
        /// Backing field for the lazily created helper, which holds the host and port and builds
        /// the remote URI from them.
        /// </summary>
        private RemotingHelper _remotingHelper;
        /// <summary>
        /// Optional hook target; when it is null, every forwarding method skips the Pre/Post calls.
        /// </summary>
        private AbstractConfigurationObserver _observer;

        /// <summary>
        /// Created on first access, so the Host and Port setters configure the same helper the
        /// proxy URI is later built from; after Dispose(true) nulls the field, the next access
        /// creates a fresh helper.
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
        /// A new value takes effect on the next forwarding call; OnDispose resets it to null.
        /// </summary>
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
        /// The remote configuration host name where the remoting instance lives.
        /// </summary>
        public override string Host
        {
            get
            {
                // Read straight from the helper, so it reflects what was last set, not necessarily
                // the host the cached proxy was built for.
                return this.RemotingHelper.RemotingHost;
            }
            set
            {
                // Only affects the proxy if set before GetServiceRemoteProxy first runs, or after
                // CleanUp clears the cached proxy, because the proxy is built once and reused.
                this.RemotingHelper.RemotingHost = value;
            }
        }


        /// <summary>
        /// The remote configuration port number where the remoting instance lives.
        /// </summary>
        public override int Port
        {
            get
            {
                // Reads the port held by the helper, which is also what GetRemoteURI uses when it
                // builds the URI.
                return this.RemotingHelper.RemotingPort;
            }
            set
            {
                // Like Host, a change only reaches the service after the cached proxy is rebuilt.
                this.RemotingHelper.RemotingPort = value;
            }
        }

        #endregion


        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ConfigurationRemote()
        {
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ConfigurationRemote()
        {
            // Passes false so the helper, a managed object, is left alone during finalization;
            // OnDispose still runs and takes the shared lock.
            this.Dispose(false);
        }
        #endregion

        /// <summary>
        /// Unlike the methods below, this call has no observer hooks and no exception translation,
        /// so whatever the interceptor throws reaches the caller as is.
        /// </summary>
        public override InstanceInformation GetInstanceInformation()
        {
            return _interceptor.GetInstanceInformation();
        }

        public override bool IsRunning
        {
            // Also passed straight through with no translation, so it needs the interceptor to
            // have been created by OnRegister.
            get { return _interceptor.IsRunning; }
        }

        /// <summary>
        /// Sets the pattern every method down to GetTrackItServerTimeZoneName follows: Pre hook,
        /// interceptor call, Post hook, then return. If the interceptor throws, the Post hook is
        /// skipped, and any exception from the hooks goes through the same catch blocks.
        /// </summary>
        public override ConfigurationSection GetRootSection(ConfigurationLocator locator)
        {
            try
            {
                // The observer is read again before the Post hook, so a value changed by another
                // thread between the two checks is what gets the Post call.
                if (this.Observer != null)
                {
                    this.Observer.PreGetRootSection(locator);
                }
                ConfigurationSection configurationSection = _interceptor.GetRootSection(locator);
                if (this.Observer != null)
                {
                    this.Observer.PostGetRootSection(locator);
                }
                return configurationSection;
            }
            catch (BaseException)
            {
                // BaseException instances are already framework errors, so they are rethrown
                // unchanged, keeping their stack trace, instead of being wrapped a second time.
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                // The URI is rebuilt from the helper's current Host and Port at the moment of
                // failure, so after a later change it can differ from the URI the cached proxy
                // uses.
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                // Reported as ComponentInitializationError, with the message as its only argument;
                // the original socket or remoting exception is not attached.
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                // Any other failure, including a NullReferenceException when the interceptor was
                // never created, is wrapped so callers only see ConfigurationException or
                // BaseException.
                throw new ConfigurationException(exception);
            }
        }

        /// <summary>
        /// The caller's CRC value is passed unchanged to both hooks and to the interceptor. Which
        /// section comes back for a given CRC is decided by the interceptor, not here.
        /// </summary>
        public override ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, int rootSectionCRCValue)
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreVerifyRootSectionCRCValue(locator, rootSectionCRCValue);
                }
                ConfigurationSection configurationSection = _interceptor.VerifyRootSectionCRCValue(locator, rootSectionCRCValue);
                if (this.Observer != null)
                {
                    this.Observer.PostVerifyRootSectionCRCValue(locator, rootSectionCRCValue);
                }
                return configurationSection;
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }

        /// <summary>
        /// Same flow as the locator-only overload, with the content type passed to the hooks and
        /// the interceptor as well.
        /// </summary>
        public override ConfigurationSection GetRootSection(ConfigurationLocator locator, ConfigurationContentType contentType)
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreGetRootSection(locator, contentType);
                }
                ConfigurationSection configurationSection = _interceptor.GetRootSection(locator, contentType);
                if (this.Observer != null)
                {
                    this.Observer.PostGetRootSection(locator, contentType);
                }
                return configurationSection;
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }

        /// <summary>
        /// Content-type variant of the CRC check; the error handling matches GetRootSection.
        /// </summary>
        public override ConfigurationSection VerifyRootSectionCRCValue(ConfigurationLocator locator, ConfigurationContentType contentType, int rootSectionCRCValue)
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreVerifyRootSectionCRCValue(locator, contentType, rootSectionCRCValue);
                }
                ConfigurationSection configurationSection = _interceptor.VerifyRootSectionCRCValue(locator, contentType, rootSectionCRCValue);
                if (this.Observer != null)
                {
                    this.Observer.PostVerifyRootSectionCRCValue(locator, contentType, rootSectionCRCValue);
                }
                return configurationSection;
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }

        /// <summary>
        /// The section name is passed through without validation; a null or unknown name is handled
        /// or rejected by the interceptor.
        /// </summary>
        public override ConfigurationSection GetSection(ConfigurationLocator locator, string sectionName)
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreGetSection(locator, sectionName);
                }
                ConfigurationSection configurationSection = _interceptor.GetSection(locator, sectionName);
                if (this.Observer != null)
                {
                    this.Observer.PostGetSection(locator, sectionName);
                }
                return configurationSection;
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }


        /// <summary>
        /// Name plus content type variant of GetSection, with identical hook ordering and exception
        /// mapping.
        /// </summary>
        public override ConfigurationSection GetSection(ConfigurationLocator locator, string sectionName, ConfigurationContentType contentType)
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreGetSection(locator, sectionName, contentType);
                }
                ConfigurationSection configurationSection = _interceptor.GetSection(locator, sectionName, contentType);
                if (this.Observer != null)
                {
                    this.Observer.PostGetSection(locator, sectionName, contentType);
                }
                return configurationSection;
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }


        /// <summary>
        /// Returns the CRC value the interceptor computes for the stored section; the Post hook
        /// does not receive that value.
        /// </summary>
        public override int SetSection(ConfigurationLocator locator, ConfigurationSection section)
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreSetSection(locator, section);
                }
                // If the interceptor throws after partly applying the change, the Post hook is
                // skipped and the caller only gets the translated exception.
                int sectionCRCValue = _interceptor.SetSection(locator, section);
                if (this.Observer != null)
                {
                    this.Observer.PostSetSection(locator, section);
                }
                return sectionCRCValue;
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }


        /// <summary>
        /// The list is handed to the hooks and the interceptor as given; null or empty lists are
        /// not checked here.
        /// </summary>
        public override void SetSections(ConfigurationLocator locator, IList sections)
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreSetSections(locator, sections);
                }
                _interceptor.SetSections(locator, sections);
                if (this.Observer != null)
                {
                    this.Observer.PostSetSections(locator, sections);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }

        /// <summary>
        /// Hooks run around the interceptor delete; no result is returned, so failure is signalled
        /// only by an exception.
        /// </summary>
        public override void DeleteSection(ConfigurationLocator locator, string sectionName)
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreDeleteSection(locator, sectionName);
                }
                _interceptor.DeleteSection(locator, sectionName);
                if (this.Observer != null)
                {
                    this.Observer.PostDeleteSection(locator, sectionName);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }


        /// <summary>
        /// Removes every section for the locator through the interceptor, with the same Pre/Post
        /// bracketing.
        /// </summary>
        public override void DeleteAllSections(ConfigurationLocator locator)
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreDeleteAllSections(locator);
                }
                _interceptor.DeleteAllSections(locator);
                if (this.Observer != null)
                {
                    this.Observer.PostDeleteAllSections(locator);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }

        /// <summary>
        /// Takes no locator, so the reset applies to whatever scope the interceptor gives it.
        /// Connection failures map to ComponentInitializationError as above.
        /// </summary>
        public override void ResetAllClientCacheChecksums()
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreResetAllClientCacheChecksums();
                }
                _interceptor.ResetAllClientCacheChecksums();
                if (this.Observer != null)
                {
                    this.Observer.PostResetAllClientCacheChecksums();
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }

        /// <summary>
        /// Locator-scoped form of the checksum reset.
        /// </summary>
        public override void ResetClientCacheChecksum(ConfigurationLocator configurationLocator)
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreResetClientCacheChecksum(configurationLocator);
                }
                _interceptor.ResetClientCacheChecksum(configurationLocator);
                if (this.Observer != null)
                {
                    this.Observer.PostResetClientCacheChecksum(configurationLocator);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }

        /// <summary>
        /// Parameterless overload; its scope is decided by the interceptor.
        /// </summary>
        public override void DeleteClientCache()
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreDeleteClientCache();
                }
                _interceptor.DeleteClientCache();
                if (this.Observer != null)
                {
                    this.Observer.PostDeleteClientCache();
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }

        /// <summary>
        /// Locator-scoped cache deletion, with hooks and error mapping identical to the other void
        /// operations.
        /// </summary>
        public override void DeleteClientCache(ConfigurationLocator configurationLocator)
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreDeleteClientCache(configurationLocator);
                }
                _interceptor.DeleteClientCache(configurationLocator);
                if (this.Observer != null)
                {
                    this.Observer.PostDeleteClientCache(configurationLocator);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }


        /// <summary>
        /// Version data comes entirely from the interceptor; nothing is cached in this class, so
        /// each call goes through it again.
        /// </summary>
        public override ProductVersion GetProductVersion()
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreGetProductVersion();
                }
                ProductVersion productVersion = _interceptor.GetProductVersion();
                if (this.Observer != null)
                {
                    this.Observer.PostGetProductVersion();
                }
                return productVersion;
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }


        /// <summary>
        /// Returns the interceptor's Version unchanged, bracketed by the hooks.
        /// </summary>
        public override Version GetServiceVersion()
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreGetServiceVersion();
                }
                Version serviceVersion = _interceptor.GetServiceVersion();
                if (this.Observer != null)
                {
                    this.Observer.PostGetServiceVersion();
                }
                return serviceVersion;
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }

        /// <summary>
        /// Passes the interceptor's deployment values straight back to the caller.
        /// </summary>
        public override DeploymentValues GetProductDeploymentValues()
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreGetProductDeploymentValues();
                }
                DeploymentValues deploymentValues = _interceptor.GetProductDeploymentValues();
                if (this.Observer != null)
                {
                    this.Observer.PostGetProductDeploymentValues();
                }
                return deploymentValues;
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }

        /// <summary>
        /// The byte array comes from the interceptor and is returned as received; its size is not
        /// bounded here.
        /// </summary>
        public override byte[] GetFileContent(ConfigurationLocator configurationLocator)
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreGetFileContent(configurationLocator);
                }
                byte[] fileContent = _interceptor.GetFileContent(configurationLocator);
                if (this.Observer != null)
                {
                    this.Observer.PostGetFileContent(configurationLocator);
                }
                return fileContent;
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }

        /// <summary>
        /// Each call goes through the interceptor again, so nothing is cached here.
        /// </summary>
        public override TimeZoneInfo GetTrackItServerTimeZoneInfo()
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreGetTrackItServerTimeZoneInfo();
                }
                TimeZoneInfo timeZoneInfo = _interceptor.GetTrackItServerTimeZoneInfo();
                if (this.Observer != null)
                {
                    this.Observer.PostGetTrackItServerTimeZoneInfo();
                }
                return timeZoneInfo;
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }

        /// <summary>
        /// Companion to GetTrackItServerTimeZoneInfo, returning only the name.
        /// </summary>
        public override string GetTrackItServerTimeZoneName()
        {
            try
            {
                if (this.Observer != null)
                {
                    this.Observer.PreGetTrackItServerTimeZoneName();
                }
                string timeZoneName = _interceptor.GetTrackItServerTimeZoneName();
                if (this.Observer != null)
                {
                    this.Observer.PostGetTrackItServerTimeZoneName();
                }
                return timeZoneName;
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception) when (exception is SocketException || exception is RemotingException)
            {
                string configurationURI = "Could not contact Configuration Service at " + this.RemotingHelper.GetRemoteURI();
                throw new ConfigurationException(ErrorCode.ComponentInitializationError, new object[] { configurationURI });
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }


        #region IDisposable Members
        /// <summary>
        /// Runs the full dispose path, then suppresses the finalizer so the object is not disposed
        /// a second time with false.
        /// </summary>
        public override void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Dispose operation releases both managed and unmanaged resources. 
        /// </summary>
        /// <param name="disposeManagedResources">The value of True disposes both managed and unmanaged resources.  
        /// The value of False disposes only unmanaged resources.</param>
        private void Dispose(bool disposeManagedResources)
        {
            // Makes the body run at most once per instance, whichever of Dispose or the finalizer
            // gets there first.
            if (!_disposed)
            {
                // The helper is touched only on an explicit Dispose; during finalization it may
                // already have been collected.
                if (disposeManagedResources)
                {
                    // Dispose of the managed resources.
                    if (_remotingHelper != null)
                    {
                        _remotingHelper.Dispose();
                        // Nulling the field means a later RemotingHelper access builds a new
                        // helper, not one that has been disposed.
                        _remotingHelper = null;
                    }
                }

                //Release of the unmanaged components is not needed as of now.

                // Clear calls OnDispose().
                this.OnDispose();
                // Set only after OnDispose returns; OnDispose catches the exceptions from the work
                // it does under the lock.
                _disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Expects initData to be SecurityCredentials: another type makes the cast throw, and that
        /// exception is wrapped in a ConfigurationException, while null passes the cast.
        /// Registration follows at once, so a successful OnInit leaves the interceptor ready.
        /// </summary>
        public override void OnInit(object initData)
        {
            try
            {
                this._credentials = (SecurityCredentials)initData;
                OnRegister();
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception);
            }
        }

        /// <summary>
        /// Ignores initData and re-sends the credentials stored by OnInit; does nothing if
        /// registration has not happened or OnDispose has cleared the interceptor.
        /// </summary>
        public override void OnReinit(object initData)
        {
            if (this._interceptor != null)
            {
                this._interceptor.OnReinit(this._credentials);
            }
        }


        /// <summary>
        /// Registers the remote channel.
        /// </summary>
        public override void OnRegister()
        {
            try
            {
                // Exceptions other than BaseException are wrapped with
                // ComponentInitializationError and the component name, unlike the forwarding
                // methods, which use the URI message.
                this.InitializeInterceptorInstance();
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new ConfigurationException(exception, ErrorCode.ComponentInitializationError, new object[] { "ConfigurationRemote" });
            }
        }

        /// <summary>
        /// The proxy is obtained first, so if building the URI or the proxy fails, no new
        /// interceptor is created and _interceptor keeps its previous value. The interceptor is
        /// initialized with the credentials before it is given the proxy as its delegator.
        /// </summary>
        private void InitializeInterceptorInstance()
        {
            IConfigurationSecureDelegator secureDelegator = this.GetServiceRemoteProxy();
            // The instance comes from InterceptorHelper; this class does not create it, and
            // disposes it only through OnDispose.
            _interceptor = InterceptorHelper.GetInterceptorInstance();
            _interceptor.OnInit(_credentials);
            _interceptor.SecureDelegator = secureDelegator;
        }

        /// <summary>
        /// Cached per instance, but guarded by the static lock; CleanUp nulls it so the next call
        /// rebuilds it from the current URI.
        /// </summary>
        ConfigurationRemoteProxy _serviceRemoteProxy = null;
        /// <summary>
        /// Double-checked creation: the outer test avoids taking the lock once a proxy exists, and
        /// the inner test stops two threads that both passed the outer test from each building a
        /// proxy.
        /// </summary>
        private ConfigurationRemoteProxy GetServiceRemoteProxy()
        {
            if (_serviceRemoteProxy == null)
            {
                lock (ObjectLock)
                {
                    if (_serviceRemoteProxy == null)
                    {
                        string remoteURI;
                        try
                        {
                            remoteURI = this.RemotingHelper.GetRemoteURI();
                            // Activator.GetObject only creates a client proxy for the well-known
                            // URI without contacting the server, so an unreachable service is only
                            // noticed on the first forwarded call.
                            this._serviceRemoteProxy = (ConfigurationRemoteProxy)Activator.GetObject(typeof(ConfigurationRemoteProxy), remoteURI);
                        }
                        catch
                        {
                            // Clears any partially set cached proxy before rethrowing the original
                            // exception with its stack trace intact; the lock is reentrant, so
                            // CleanUp taking it again on this thread does not block.
                            this.CleanUp();
                            throw;
                        }
                    }
                }
            }
            return _serviceRemoteProxy;
        }

        /// <summary>
        /// De-initializes the component.
        /// </summary>
        public override void OnDispose()
        {

            // OnRelease and CleanUp take the same lock again on the same thread, which Monitor
            // allows, so nesting them inside this lock does not deadlock.
            try
            {
                lock (ObjectLock)
                {
                    try
                    {
                        // Releases the cached proxy first, then lets the interceptor dispose
                        // itself; an exception from either is swallowed.
                        this.OnRelease();
                        if (_interceptor != null)
                        {
                            _interceptor.OnDispose();
                        }
                        // Reached only when both release and interceptor dispose finished without
                        // throwing.
                        _logOnDisposeError = true;
                    }
                    catch (Exception)
                    {
                        if (_logOnDisposeError)
                        {
                            // Only the flag changes; the exception itself is dropped, so disposal
                            // never throws from here.
                            _logOnDisposeError = false;
                        }
                    }
                }
            }
            finally
            {
                // Runs even if something above throws, so after OnDispose every forwarding call
                // needs OnRegister again to get an interceptor.
                _interceptor = null;
                this.Observer = null;
            }
        }

        /// <summary>
        /// Dropping the cached proxy makes the next GetServiceRemoteProxy build a new one, using
        /// whatever Host and Port are set at that point.
        /// </summary>
        private void CleanUp()
        {
            lock (ObjectLock)
            {
                this._serviceRemoteProxy = null;
            }

        }

        /// <summary>
        /// Release/de-register component.
        /// </summary>
        public override void OnRelease()
        {
            // Only the cached proxy reference is cleared; the interceptor keeps the delegator it
            // was given in InitializeInterceptorInstance.
            try
            {
                lock (ObjectLock)
                {
                    this.CleanUp();
                    // Reset after each release that did not fail; the catch below only clears the
                    // flag and never rethrows.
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
    }
}
