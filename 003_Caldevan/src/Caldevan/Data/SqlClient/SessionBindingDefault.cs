/*
 * Adds only a parameterless constructor to the ConnectionStatistics base.
 */
using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
	internal sealed class SessionBindingDefault : DataAccess.Common.ConnectionStatistics
	{
		internal SessionBindingDefault()

		{
		}

	}
}
