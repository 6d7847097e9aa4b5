using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;

using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
    /// <summary>
    /// Hosts the configuration service as a remoting server.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    public sealed class ConfigurationServer : IRemoteServer
    {
        #region Attributes
        /// <summary>
        /// The thread that this instance runs under. 
        /// Needed because we need to issue a Thread.Join() in Start()
        /// when EnableServerMode returns true. Thread.Join() blocks
        /// Start() indefinitely and thus keeps the application alive.
        /// </summary>
        private Thread _runningThread;
        private IChannel _remotingChannel;
        private bool _enableServerMode;
        private bool _isRunning;

        private RemotingHelper _remotingHelper;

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
        #endregion

        #region Properties

        /// <summary>
        /// Settable value controlling whether EnableServerMode should be enabled.
        /// If it is true AND if Start() is executed, the next execution line after Start() will
        /// semi-block depending on how we block, but if blocked via Thread.Join() the 
        /// application will hang and will require a System.Exit() to exit.
        /// </summary>
        public bool EnableServerMode
        {
            get
            {
                return _enableServerMode;
            }
            set
            {
                _enableServerMode = value;
            }
        }

        /// <summary>
        /// Determines if the server is running.
        /// </summary>
        /// <returns>returns true if already running, otherwise false.</returns>
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            private set
            {
                _isRunning = value;
            }
        }

        public string ServiceName
        {
            get
            {
                return "Configuration";
            }
        }

        public void Reinitialize(object initData)
        {
            // The instance from the factory is disposed as soon as OnReinit returns.
            using (Configuration configuration = ConfigurationFactory.GetInstance())
            {
                configuration.OnReinit(initData);
            }
        }

        public InstanceInformation GetInstanceInformation()
        {
            return ConfigurationFactory.GetInstanceInformation();
        }

        public string ImplementationAssemblyName
        {
            get
            {
                return "TrackIt.Core.Configuration.MultisourceConfigurationImpl.dll";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts TrackIt! Configuration Server.
        /// </summary>
        public void Start()
        {
            int port = 0;
            string serviceName = "N/A";
            string serviceURI = "N/A";
            // Need this for calls to Thread.Join() below. Kept only when Start blocks there, so that
            // Stop does not abort a thread that Start has returned to.
            _runningThread = EnableServerMode ? Thread.CurrentThread : null;

            try
            {
                serviceURI = this.RemotingHelper.GetRemoteURI();
                serviceName = this.RemotingHelper.RemotingRegistrationName;
                port = this.RemotingHelper.RemotingPort;

                // Checked before anything is registered. The exception lands in the general catch
                // below, which ends the process.
                if (port <= 0)
                {
                    throw new ConfigurationException(ErrorCode.InvalidConfigurationValue, new object[] { "Port Number = " + port });
                }

                string logmessage = String.Format("*** Starting Configuration Service with URI = {0}", serviceURI);
                ConfigurationLog.Info(logmessage);

                // Enabled before the service type is registered. Stop clears it again before
                // releasing the configuration.
                ConfigurationRemoteProxy.IsEnabled = true;

                // SingleCall creates a new ConfigurationRemoteProxy for every incoming call, so no
                // per-object state survives between calls.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(ConfigurationRemoteProxy), serviceName, WellKnownObjectMode.SingleCall);
                _remotingChannel = this.RemotingHelper.RemotingServerChannel;

                using (Configuration configuration = ConfigurationFactory.GetInstance())
                {
                    configuration.OnRegister();
                }

                logmessage = String.Format("*** Successfully started Configuration Service");
                ConfigurationLog.Info(logmessage);
                // Set before blocking, so IsRunning reads true while Start is parked in Join.
                IsRunning = true;

                if (EnableServerMode)
                {
                    _runningThread.Join();
                }
            }
            catch (ThreadAbortException)
            {
                IsRunning = false;
                _runningThread = null;
                this.RemotingHelper.RemotingServerChannel = null;
                ConfigurationLog.Info("*** WARNING! Exiting Configuration server loop!");
            }
            catch (Exception exception)
            {
                IsRunning = false;
                this.RemotingHelper.RemotingServerChannel = null;
                string logmessage = String.Format("Could not start Configuration Service with URI = {0}", serviceURI);
                ConfigurationLog.Error(exception, logmessage);
                // Any other startup failure terminates the whole process with exit code -1, so
                // Start never returns after a failure.
                System.Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Stops TrackIt! Configuration Server.
        /// </summary>
        public void Stop()
        {
            // Cleared first, mirroring Start, where both are set before the service is used.
            IsRunning = false;
            ConfigurationRemoteProxy.IsEnabled = false;
            try
            {
                using (Configuration configuration = ConfigurationFactory.GetInstance())
                {
                    configuration.OnRelease();
                }
            }
            catch (Exception exception)
            {
                ConfigurationLog.Error(exception, "Could not release the Configuration Service.");
            }

            string logmessage = String.Format("*** Stopped Configuration Service.");
            ConfigurationLog.Info(logmessage);
            this.RemotingHelper.RemotingServerChannel = null;
            // Non-null only when Start blocked in server mode. Aborting it is what ends the Join
            // in Start.
            if (_runningThread != null)
            {
                if (_runningThread.IsAlive)
                {
                    _runningThread.Abort();
                    _runningThread = null;
                }
            }
        }
        #endregion
    }
}
