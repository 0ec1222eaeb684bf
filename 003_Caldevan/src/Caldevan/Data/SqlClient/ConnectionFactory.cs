/*
 * Fills in the provider-specific parts of the connection pool base. It keeps one shared factory
 * instance and creates option objects, ServerConnection instances and a metadata schema loader. It
 * also reports the license kind.
 */
using MiviTra.License;


namespace Caldevan.Data.SqlClient
{
	internal sealed class ConnectionFactory : DataAccess.Common.ConnectionPoolBase
	{
		internal static ConnectionFactory Instance = new ConnectionFactory();

		internal ConnectionFactory()
		{

		}

		protected override DataAccess.Common.PooledConnection CreateConnection(
			DataAccess.Common.ConnectionOptionsBase bldr, DataAccess.Common.ConnectionOptions fc, int n)
		{
			// bldr is converted with 'as', so an options object of any other type reaches
			// ServerConnection as null.
			return new ServerConnection(bldr as ConnectionOptions, n);
		}

		internal override DataAccess.Common.ConnectionOptionsBase CreateOptions()
		{
			return new ConnectionOptions();
		}

		protected override MiviTra.License.LicenseType LicenseKind
		{
			get
			{
				return MiviTra.License.LicenseType.Volume;
			}
		}

		internal override DataAccess.Common.MetaDataSchemaLoader CreateHelper(DataAccess.Common.PooledConnection conn)
		{
			return new PsqlMetaDataSchema();
		}

	}
}
