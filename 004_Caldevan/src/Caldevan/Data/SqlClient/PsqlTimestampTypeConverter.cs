/*
 * Type converter binding the base enum converter to PsqlTimestampType, constructed without
 * arguments so it can be created by type.
 */
using Caldevan.Data.SqlClient;
using System.Resources;

namespace Caldevan.Data.SqlClient
{
    using MiviTra.Common;

	sealed internal class PsqlTimestampTypeConverter : CommonEnumConverter
	{
		public PsqlTimestampTypeConverter ()
			: base(typeof(PsqlTimestampType))
		{  }
    } // class
} // namespace
