/*
 * Type converter binding the base enum converter to PsqlPVTranslate, constructed without arguments
 * so it can be created by type.
 */
using Caldevan.Data.SqlClient;
using System.Resources;

namespace Caldevan.Data.SqlClient
{
    using MiviTra.Common;

	sealed internal class PsqlPVTranslateConverter : CommonEnumConverter
	{
		public PsqlPVTranslateConverter ()
			: base(typeof(PsqlPVTranslate))
		{  }
    } // class
} // namespace
