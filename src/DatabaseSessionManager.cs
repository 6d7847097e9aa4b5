using NHibernate;
using NHibernate.Cfg;


namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
    /// <summary>
    /// A class to instantiate NHibernate session objects to communicate with the database. Each thread should use its own session obect.  
    /// </summary>
    public sealed class DatabaseSessionManager
    {
        /// <summary>
        /// Builds the session factory at construction, so configuration and mappings are read once
        /// rather than on the first OpenSession.
        /// </summary>
        public DatabaseSessionManager()
        {
            //create a session factory for nhibernate to use so it doesn't keep
            //regenerating it
            GetSessionFactory();
        }

        /// <summary>
        /// Opens a NHibernate session object to communicate with database. This method can be called by multiple threads
        /// but the returned NHibernate session object should have thread affinity. 
        /// </summary>
        /// <returns>NHibernate.ISession</returns>
        public ISession OpenSession()
        {
            // nhibernate opens session lazily. Hence no reference to the session or connection object should be held by the calling thread. 
            ISession session = GetSessionFactory().OpenSession();
            return session;
        }

        #region Private Instance Properties
        private NHibernate.Cfg.Configuration _nhibernateConfiguration = null;
        private ISessionFactory _nhibernateSessionFactory = null;

        /// <summary>
        /// Built once per manager instance and reused by every OpenSession call; a second manager
        /// builds its own factory.
        /// </summary>
        private ISessionFactory GetSessionFactory()
        {
            if (_nhibernateSessionFactory == null)
            {
                _nhibernateSessionFactory = GetConfiguration().BuildSessionFactory();
            }

            return _nhibernateSessionFactory;
        }
        /// <summary>
        /// Returns the nhibernate configuration
        /// </summary>
        /// <returns>NHibernate.Cfg.Configuration</returns>
        private NHibernate.Cfg.Configuration GetConfiguration()
        {
            // Assembled once; later calls return the same instance.
            if (_nhibernateConfiguration == null)
            {
                _nhibernateConfiguration = new NHibernate.Cfg.Configuration();
                // Provider, dialect and driver come from the NHibernate settings; the connection
                // string comes from the separate connection information settings.
                DataAccess.NHibernateConfiguration ormConfig = DataAccess.DataAccess.ConfigurationManager.NHibernate;
                DataAccess.ConnectionInformationConfiguration connectionConfig =
                    DataAccess.DataAccess.ConfigurationManager.ConnectionInformationConfiguration;
                _nhibernateConfiguration.SetProperty("connection.provider", ormConfig.ConnectionProvider);
                _nhibernateConfiguration.SetProperty("dialect", ormConfig.Dialect);
                _nhibernateConfiguration.SetProperty("connection.driver_class", ormConfig.DriverClass);
                _nhibernateConfiguration.SetProperty("connection.connection_string", connectionConfig.Configuration.ConnectionString);
                // Mapping resources are loaded from the assembly whose name equals the namespace
                // of Configuration, so that assembly must carry that name.
                _nhibernateConfiguration.AddAssembly(typeof(Configuration).Namespace);

            }
            return _nhibernateConfiguration;
        }
        #endregion
    }
}
