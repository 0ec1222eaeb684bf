using System;
using System.Data.SqlClient;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// This enumeration specifies the format your application will use to get statement times.
	/// </summary>
	public enum PsqlStatementTimeType
	{
		/// <summary>
		/// Statement time will be available via System.TimeSpan.
		/// </summary>
		TimeSpan = 0,
		/// <summary>
		/// Statement time will be available via System.DateTime.
		/// </summary>
		DateTime = 1
	}
}
