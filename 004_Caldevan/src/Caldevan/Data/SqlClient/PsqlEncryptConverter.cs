using Caldevan.Data.SqlClient;
using System.Resources;

namespace Caldevan.Data.SqlClient
{
    using MiviTra.Common;

	/// <summary>
	/// Exposes the PsqlEncrypt enum to the base converter; the private constructor keeps it from
	/// being created directly.
	/// </summary>
	sealed internal class PsqlEncryptConverter : CommonEnumConverter
	{
		private PsqlEncryptConverter ()
			: base(typeof(PsqlEncrypt))
		{  }
    } // class
} // namespace
