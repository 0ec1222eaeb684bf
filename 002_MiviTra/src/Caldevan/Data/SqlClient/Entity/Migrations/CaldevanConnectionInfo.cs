/*
 * Describes a migrations target connection for Entity Framework with the Caldevan provider, built
 * either from a connection string tied to the fixed provider invariant name or from a configured
 * connection name; the private constructors leave the two static factories as the only way to
 * create one.
 */
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core;

namespace Caldevan.Data.SqlClient.Entity.Migrations
{
    public sealed class CaldevanConnectionInfo : DbConnectionInfo
    {
        private const string dbProviderInvariantName = "Caldevan.Data.SqlClient";

        private CaldevanConnectionInfo(string connectionString) : base(connectionString) { }
        private CaldevanConnectionInfo(string connectionString, string providerInvariantName) : base(connectionString, providerInvariantName) { }

        public static CaldevanConnectionInfo CreateConnection(string connectionString)
        {
            return new CaldevanConnectionInfo(connectionString, dbProviderInvariantName);
        }

        /// <summary>
        /// The argument is the name of a connection string in configuration, not the connection
        /// string itself, and no provider name is attached here.
        /// </summary>
        public static CaldevanConnectionInfo GetConnection(string connectionName)
        {
            return new CaldevanConnectionInfo(connectionName);
        }

        public string GetInvariantName()
        {
            return dbProviderInvariantName;
        }

        public static string InvariantName { get { return dbProviderInvariantName; } }
    }
}
