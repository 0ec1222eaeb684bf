using Caldevan.Data.SqlClient;
using System.Resources;

namespace Caldevan.Data.SqlClient
{
    using MiviTra.Common;

	/// <summary>
	/// Exposes the PsqlEncrypt enum to the base converter; the public constructor lets it
	/// be created through reflection.
	/// </summary>
	sealed internal class PsqlEncryptConverter : CommonEnumConverter
	{
		public PsqlEncryptConverter ()
			: base(typeof(PsqlEncrypt))
		{  }
    } // class
} // namespace
