/*
 * Type converter binding the base enum converter to PsqlEncryption through its public
 * parameterless constructor.
 */
using Caldevan.Data.SqlClient;
using System.Resources;

namespace Caldevan.Data.SqlClient
{
    using MiviTra.Common;

	sealed internal class PsqlEncryptionConverter : CommonEnumConverter
	{
		public PsqlEncryptionConverter ()
			: base(typeof(PsqlEncryption))
		{  }
    } // class
} // namespace
