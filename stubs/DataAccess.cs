// Stand-in for the product's data-access assembly, which is not part of this component: the
// database settings that DatabaseSessionManager reads, taken from the program's .config file
// (app settings NHibernate.ConnectionProvider, NHibernate.Dialect, NHibernate.DriverClass and the
// connection string named TrackIt).
using System.Configuration;

namespace TrackIt.DataAccess
{
	/// <summary>
	/// The NHibernate settings of the program.
	/// </summary>
	public class NHibernateConfiguration
	{
		private string _connectionProvider;
		private string _dialect;
		private string _driverClass;

		public NHibernateConfiguration()
		{
			_connectionProvider = System.Configuration.ConfigurationManager.AppSettings["NHibernate.ConnectionProvider"];
			_dialect = System.Configuration.ConfigurationManager.AppSettings["NHibernate.Dialect"];
			_driverClass = System.Configuration.ConfigurationManager.AppSettings["NHibernate.DriverClass"];
		}

		public string ConnectionProvider
		{
			get { return _connectionProvider; }
		}

		public string Dialect
		{
			get { return _dialect; }
		}

		public string DriverClass
		{
			get { return _driverClass; }
		}
	}

	/// <summary>
	/// The database connection of the program.
	/// </summary>
	public class ConnectionInformationConfiguration
	{
		public const string ConnectionStringName = "TrackIt";

		public ConnectionStringSettings Configuration
		{
			get { return System.Configuration.ConfigurationManager.ConnectionStrings[ConnectionStringName]; }
		}
	}
}

namespace TrackIt.DataAccess.DataAccess
{
	/// <summary>
	/// Hands out the data-access settings of the program.
	/// </summary>
	public static class ConfigurationManager
	{
		public static NHibernateConfiguration NHibernate
		{
			get { return new NHibernateConfiguration(); }
		}

		public static ConnectionInformationConfiguration ConnectionInformationConfiguration
		{
			get { return new ConnectionInformationConfiguration(); }
		}
	}
}
