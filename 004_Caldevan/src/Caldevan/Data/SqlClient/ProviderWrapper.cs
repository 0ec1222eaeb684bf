/*
 * Extends QueryBuilder and keeps the ServerConnection given at construction in a private field.
 */
using Core.Common;

namespace Caldevan.Data.SqlClient
{
	internal class ProviderWrapper : QueryBuilder
	{
		internal const string WrapperRevision = "$Revision$";
		private ServerConnection serverConnection;
	
 		internal ProviderWrapper(ServerConnection connection)
		{
			serverConnection = connection;
		}
	}
}
