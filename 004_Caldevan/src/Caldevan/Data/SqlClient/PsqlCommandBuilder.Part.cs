using System;
using System.Data;
using System.Data.Common;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// Rest of PsqlCommandBuilder: typing the generated parameters from the schema table.
	/// </summary>
	public sealed partial class PsqlCommandBuilder
	{
		/// <summary>
		/// The schema row's ProviderType is the column's PsqlDbType code (as the reader reports
		/// it); precision and scale are taken when the row has them.
		/// </summary>
		protected override void ApplyParameterInfo(DbParameter parameter, DataRow datarow, StatementType statementType, bool whereClause)
		{
			PsqlParameter p = (PsqlParameter)parameter;
			object providerType = datarow[SchemaTableColumn.ProviderType];
			if (providerType != DBNull.Value)
				p.PsqlDbType = (PsqlDbType)(int)providerType;
			object precision = datarow[SchemaTableColumn.NumericPrecision];
			if (precision != DBNull.Value && (short)precision > 0 && (short)precision <= byte.MaxValue)
				p.Precision = (byte)(short)precision;
			object scale = datarow[SchemaTableColumn.NumericScale];
			if (scale != DBNull.Value && (short)scale >= 0 && (short)scale <= byte.MaxValue)
				p.Scale = (byte)(short)scale;
		}
	}
}
