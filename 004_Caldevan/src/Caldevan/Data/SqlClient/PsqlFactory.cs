using System;
using System.Security;
using System.Data.Common;

using Core.Common;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// This sealed class defines the DbProviderFactory methods for constructing
	/// Zen ADO.NET data provider objects. These methods follow the factory pattern
	/// and can be used by generic Data Access Application Blocks to create 
	/// DbDataSourceEnumerator ADO.NET Data provider implementations of the associated DbCommand, 
	/// DbConnection, DbDataAdapter and DbParameter classes.
	/// </summary>
	public sealed class PsqlFactory : DbProviderFactory, IServiceProvider
	{
		//
		// Constructors
		//
		/// <summary>
		/// Deliberately not visible.
		/// </summary>
		private PsqlFactory()
        {
        }


        /// <summary>
        /// Implements the DbProviderFactory instance accessor. For references, see 
        /// DbProviderFactory class.
        /// </summary>
        public static PsqlFactory Instance;

        /// <summary>
        /// The single instance is created once by the static constructor. Generic
        /// DbProviderFactories lookup reads the public Instance field.
        /// </summary>
        static PsqlFactory()
        {
            Instance = new PsqlFactory();
        }

		/// <summary>
		/// Returns a new instance of PsqlCommand class.
		/// </summary>
		/// <returns>A new instance of PsqlCommand.</returns>
		public override DbCommand CreateCommand()
		{
			return new PsqlCommand();
		}

		public override System.Security.CodeAccessPermission CreatePermission(System.Security.Permissions.PermissionState state)
		{
			return new PsqlPermission(state);
		}

		public override DbCommandBuilder CreateCommandBuilder()
		{
			return new PsqlCommandBuilder();
		}

		/// <summary>
		/// Returns a new instance of PsqlConnection class.
		/// </summary>
		/// <returns>A new instance of PsqlConnection.</returns>
		public override DbConnection CreateConnection()
		{
			return new PsqlConnection();
		}

		/// <summary>
		/// Returns a new instance of PsqlDataAdapter class.
		/// </summary>
		/// <returns>A new instance of PsqlDataAdapter.</returns>
		public override DbDataAdapter CreateDataAdapter()
		{
			return new PsqlDataAdapter();
		}

        /// <summary>
		/// Returns a new instance of PsqlConnectionStringBuilder class.
		/// </summary>
		/// <returns>A new instance of PsqlConnectionStringBuilder.</returns>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new PsqlConnectionStringBuilder();
        }

		/// <summary>
		/// Returns a new instance of PsqlParameter class.
		/// </summary>
		/// <returns>A new instance of PsqlParameter.</returns>
		public override DbParameter CreateParameter()
		{
			return new PsqlParameter();
		}


		object System.IServiceProvider.GetService(Type serviceType)
		{
			// Compares by full type name rather than by Type, so this assembly needs no reference
			// to DbProviderServices. Any other service type yields null.
			if (serviceType.ToString() != "System.Data.Common.DbProviderServices")
			{
				return null;
			}

			// The entity services object is loaded lazily and then cached. Two threads arriving at
			// the same time may each load it; the last assignment wins.
			if (m_entityProviderServices == null)
			{
				m_entityProviderServices =
					SecurityProviderLoader.GetStaticInstance(
					"Caldevan.Data.SqlClient.Entity",
					"c84cd5c63851e072",
					"Caldevan.Data.SqlClient.Entity.PsqlProviderServices");
			}

			return m_entityProviderServices;
		}


		private object m_entityProviderServices = null;
	}
}
