/*
 * Provides ServerConnection objects to a connection pool through one shared instance, which the
 * static constructor builds with the provider's performance counters. Each override supplies a
 * piece the base pool asks for. CreateKey returns new PsqlConnectionOptions, CreateConnection
 * builds a ServerConnection from those options and the member-pool number, and CreateState gives a
 * pooled connection a new PsqlMetaDataProvider.
 */
using System.Data.Common;
using System.Security;
using Microsoft.Win32;
using System.Security.Principal;
using System.Transactions;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Creates the provider's pooled server connections.
    /// </summary>
    /// <exclude />
    sealed class ConnectionFactory : Core.Common.ConnectionPool {
        internal static ConnectionFactory Instance;

        static ConnectionFactory() {
            Instance = new ConnectionFactory();
        }

        internal ConnectionFactory() : base( PsqlPerformanceCounters.Instance ) {

        }


        protected override Core.Common.PooledConnection CreateConnection ( Core.Common.ConnectionOptionsBase pc_Options, Core.Common.ServerEndpoint pc_CatPartitionOptions, int pvi_nMemberPool ) {
            // The as cast hands null to ServerConnection when the options object is not a
            // PsqlConnectionOptions.
            return new ServerConnection( pc_Options as PsqlConnectionOptions, pvi_nMemberPool );
        }

        internal override Core.Common.ConnectionOptionsBase CreateKey() {
            return new PsqlConnectionOptions();
        }

        protected override MiviTra.License.LicenseKind License{
            get {
                return MiviTra.License.LicenseKind.f;
            }
        }

        internal override Core.Common.ResultBase CreateState ( Core.Common.PooledConnection pvi_Connection ) {
            return new PsqlMetaDataProvider();
        }
    }
}
