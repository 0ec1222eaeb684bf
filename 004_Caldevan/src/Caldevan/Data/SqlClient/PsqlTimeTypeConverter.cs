/*
 * Type converter binding the base enum converter to PsqlTimeType through its public parameterless
 * constructor.
 */
using Caldevan.Data.SqlClient;
using System.Resources;

namespace Caldevan.Data.SqlClient
{
    using MiviTra.Common;

	sealed internal class PsqlTimeTypeConverter : CommonEnumConverter
	{
		public PsqlTimeTypeConverter ()
			: base(typeof(PsqlTimeType))
		{  }
    } // class
} // namespace
