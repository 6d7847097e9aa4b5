using System;
using System.Collections;
using System.Configuration;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;

using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
    /// <summary>
    /// This class is used for reading remoting configuration data
    /// from an AppConfig file.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class RemotingHelper
    {
        #region Private Constant Data Members
        private const string DefaultRegistrationName = "TrackIt.Core.ConfigurationService";
        private const string TCPChannelTypeValue = "tcp";
        private const string HTTPChannelTypeValue = "http";
        private const string DefaultChannelTypeValue = "tcp";

        #endregion

        #region Private Static Data Members
        /// <summary>
        /// Static, so the first instance to read the channel type fixes it for every other instance
        /// in the process.
        /// </summary>
        private static string _channelTypeValue;
        /// <summary>
        /// Read once when the type is first used, and used as the fallback host when
        /// ConfigurationRemotingHost is missing or empty.
        /// </summary>
        private static string DefaultRemotingHost = Environment.MachineName;
        #endregion

        #region Private Data Members
        private int _remotingPort;
        private string _remotingHost;
        private string _remotingRegistrationName;
        private IChannel _remotingServerChannel;
        #endregion

        #region Public Properties
        public int RemotingPort
        {
            get
            {
                // Zero or less means not yet resolved, so a value set to 0 or below forces a fresh
                // read of the app setting.
                if (_remotingPort <= 0)
                {
                    //grab value from app config file
                    string configValue = "";
                    configValue = ConfigurationManager.AppSettings["ConfigurationRemotingPort"];
                    try
                    {
                        // A missing setting (null) or text like "abc" makes int.Parse throw, which
                        // is wrapped as an invalid configuration value. A setting of "9000" yields
                        // 9000.
                        _remotingPort = int.Parse(configValue);
                    }
                    catch (Exception e)
                    {
                        throw new ConfigurationException(e, ErrorCode.InvalidConfigurationValue,
                                                      "Remoting Port = " + configValue);
                    }

                    // A parsed "0" or "-5" passes int.Parse but fails here. The bad value stays in
                    // the field, so the next read parses the setting again.
                    if (_remotingPort <= 0)
                    {
                        throw new ConfigurationException(ErrorCode.InvalidConfigurationValue,
                                                      "Remoting Port = " + _remotingPort);
                    }
                }

                return _remotingPort;
            }
            set { _remotingPort = value; }
        }

        public string RemotingHost
        {
            get
            {
                if (_remotingHost == null)
                {
                    _remotingHost = ConfigurationManager.AppSettings["ConfigurationRemotingHost"];
                    if (ValueUtility.IsEmptyOrNullString(_remotingHost))
                    {
                        _remotingHost = DefaultRemotingHost;
                    }
                }
                return _remotingHost;
            }
            set
            {
                // Empty input clears the host back to null instead of storing it, so the getter
                // resolves it again from configuration.
                if (ValueUtility.IsEmptyOrNullString(value))
                {
                    _remotingHost = null;
                }
                else
                {
                    _remotingHost = value;
                }
            }
        }

        public string RemotingRegistrationName
        {
            get
            {
                if (_remotingRegistrationName == null)
                {
                    _remotingRegistrationName = ConfigurationManager.AppSettings["ConfigurationRemotingName"];
                    if (ValueUtility.IsEmptyOrNullString(_remotingRegistrationName))
                    {
                        _remotingRegistrationName = DefaultRegistrationName;
                    }
                }
                return _remotingRegistrationName;
            }
        }

        public static string ChannelTypeValue
        {
            get
            {
                if (_channelTypeValue == null)
                {
                    _channelTypeValue = ConfigurationManager.AppSettings["ConfigurationRemotingChannel"];
                    if (ValueUtility.IsEmptyOrNullString(_channelTypeValue))
                    {
                        _channelTypeValue = DefaultChannelTypeValue;
                    }
                    else
                    {
                        // Lowercased so that "TCP" or "Http" match the lowercase prefixes checked
                        // in RemotingServerChannel and appear lowercase in the URIs.
                        _channelTypeValue = _channelTypeValue.ToLower();
                    }
                }
                return _channelTypeValue;
            }
        }

        public IChannel RemotingServerChannel
        {
            get
            {
                if (_remotingServerChannel == null)
                {
                    string thisChannelName = null;
                    bool usesTcpChannel = true;
                    string channelTypeValue = ChannelTypeValue;

                    // This is a prefix match, so any value beginning with tcp or http is accepted.
                    // The port is part of the channel name: port 9000 gives
                    // TrackItServerTcpChannel-9000, so two helpers with the same port and type
                    // produce the same name.
                    if (channelTypeValue.StartsWith(TCPChannelTypeValue))
                    {
                        thisChannelName = string.Format("TrackItServerTcpChannel-{0}", RemotingPort);
                    }
                    else if (channelTypeValue.StartsWith(HTTPChannelTypeValue))
                    {
                        thisChannelName = string.Format("TrackItServerHttpChannel-{0}", RemotingPort);
                        usesTcpChannel = false;
                    }
                    else
                    {
                        throw new ConfigurationException(ErrorCode.InvalidConfigurationValue, channelTypeValue);
                    }

                    bool channelAlreadyRegistered = false;
                    // A channel with this name that is already registered in the process, for
                    // example by another helper, is reused and not registered a second time.
                    foreach (IChannel registeredChannel in ChannelServices.RegisteredChannels)
                    {
                        if (registeredChannel.ChannelName == thisChannelName)
                        {
                            _remotingServerChannel = registeredChannel;
                            channelAlreadyRegistered = true;
                            break;
                        }
                    }

                    if (_remotingServerChannel == null)
                    {
                        //create channel properties (need this to register an unused port)
                        IDictionary channelProperties = new Hashtable();
                        channelProperties["name"] = thisChannelName;
                        channelProperties["port"] = RemotingPort.ToString();

                        IDictionary formatterProperties = new Hashtable();
                        // The server formatter is given typeFilterLevel Low, which limits the
                        // types the binary formatter will deserialize from incoming calls.
                        formatterProperties["typeFilterLevel"] = "Low";
                        if (usesTcpChannel)
                        {
                            _remotingServerChannel =
                                    new TcpChannel(channelProperties, null,
                                                   new BinaryServerFormatterSinkProvider(formatterProperties, null));
                        }
                        else if (channelTypeValue.StartsWith(HTTPChannelTypeValue))
                        {
                            _remotingServerChannel =
                                new HttpChannel(channelProperties, null,
                                                new BinaryServerFormatterSinkProvider(formatterProperties, null));
                        }
                    }

                    if (!channelAlreadyRegistered)
                    {
                        // Custom errors are turned off for the whole process before registering,
                        // so remote callers receive full exception details rather than a generic
                        // error.
                        if (RemotingConfiguration.CustomErrorsMode != CustomErrorsModes.Off)
                        {
                            RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;
                        }
                        ChannelServices.RegisterChannel(_remotingServerChannel, false);
                    }
                }
                return _remotingServerChannel;
            }
            // Assigning a channel here bypasses creation and registration on the next read.
            set { _remotingServerChannel = value; }
        }

        #endregion

        #region Public Instance Methods
        public string GetRemoteURI()
        {
            return string.Format("{0}://{1}:{2}/{3}", ChannelTypeValue, RemotingHost, RemotingPort, RemotingRegistrationName);
        }

        public string GetLocalURI()
        {
            // Same shape as GetRemoteURI, but always names this machine and ignores any configured
            // host.
            return string.Format("{0}://{1}:{2}/{3}", ChannelTypeValue, Environment.MachineName, RemotingPort, RemotingRegistrationName);
        }
        #endregion

        #region Service Interface Hook Methods
        public void Dispose()
        {
            if (_remotingServerChannel != null)
            {
                // The held channel is unregistered even when it was found already registered
                // rather than created here. Clearing the field lets a later read create and
                // register a channel again.
                ChannelServices.UnregisterChannel(_remotingServerChannel);
            }
            _remotingServerChannel = null;
        }
        #endregion

    }
}
