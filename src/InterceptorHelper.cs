/*
 * Hands out a new ConfigurationInterceptor on each call. Its class is the one named by the
 * ConfigurationInterceptorClass app setting, or ConfigurationInterceptor itself when that setting
 * is empty. The setting is read and its type resolved once, under double-checked locking, and the
 * resolved Type is kept for all later calls.
 */
using System;
using System.Configuration;

using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;


namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
    /// <summary>
    /// This static class is used to get interceptor instances.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
	internal static class InterceptorHelper
	{
        #region Private Static Data Members
        private static object _interceptorCreationLock = new object();
        private static Type _interceptorClassReflectedType = null;
        /// <summary>
        /// Volatile, so a thread that reads true outside the lock also sees the type stored before
        /// the flag was set.
        /// </summary>
        private static volatile bool _interceptorClassInitialized = false;
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Returns an instance of a <see cref="ConfigurationInterceptor" />.
        /// </summary>
        /// <returns></returns>
        public static ConfigurationInterceptor GetInterceptorInstance()
        {
            ConfigurationInterceptor theInterceptor = null;

            if (_interceptorClassInitialized == false)
            {
                lock (_interceptorCreationLock) // !Warning: Do not lock(typeof(InterceptorHelper)). Use seperate lock object.
                {
                    if (_interceptorClassInitialized == false)
                    {
                        try
                        {
                            string classname = null;
                            classname = ConfigurationManager.AppSettings["ConfigurationInterceptorClass"];
                            if (ValueUtility.IsNotEmptyOrNullString(classname))
                            {
                                // Type.GetType needs an assembly-qualified name unless the type is
                                // in the calling assembly or mscorlib. An unresolved name returns
                                // null and is reported just below.
                                _interceptorClassReflectedType = Type.GetType(classname);
                                if (_interceptorClassReflectedType == null)
                                {
                                    throw new ConfigurationException(ErrorCode.ComponentInitializationError, "Service Interceptor type: " + classname);
                                }
                            }

                            // Set only once the type is loaded: a thread that sees it skips the lock.
                            _interceptorClassInitialized = true;
                        }
                        catch (BaseException)
                        {
                            // Framework exceptions, including the one thrown just above, keep
                            // their own error code, while anything else is wrapped. Either way the
                            // flag stays false, so the next call retries the lookup.
                            throw;
                        }
                        catch (Exception e)
                        {
                            throw new ConfigurationException(e, ErrorCode.ComponentInitializationError, "Service Interceptor");
                        }
                    }
                }
            }

            if (_interceptorClassReflectedType != null)
            {
                // The configured class must derive from ConfigurationInterceptor and have a public
                // parameterless constructor, or this creation or cast throws.
                theInterceptor = (ConfigurationInterceptor)Activator.CreateInstance(_interceptorClassReflectedType);
            }
            else
            {
                theInterceptor = new ConfigurationInterceptor();
            }

            return theInterceptor;			
        }
        #endregion

    }
}
