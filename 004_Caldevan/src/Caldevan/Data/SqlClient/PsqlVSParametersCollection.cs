/*
 * Lists procedure parameters by calling the server-side routine named in c_sql with four VarChar
 * arguments. Each result row is then mapped by column name into the output columns. It overrides
 * all three members of PsqlVSParametersBaseCollection, so the base class's formatted template and
 * positional copy play no part here. The output starts with Catalog where the base starts with
 * Schema. AddSchemaTableColumns and MapRowValues both test FixParameterDirections, which keeps the
 * optional Direction column consistent between them. Type columns come from the reported type name
 * through the same lookup helpers the base uses.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// Return a the list of Caldevan procedure params available to VisualStudio in the form required by VisualStudio
	/// </summary>
	internal sealed class PsqlVSParametersCollection : PsqlVSParametersBaseCollection
	{
		/// <summary>
		/// Used as the command text, with IsLNASP set instead of CommandType.StoredProcedure.
		/// </summary>
		private const string c_sql = "RPC_ProcedureColumnsSP1";

		protected override void AddSchemaTableColumns()
		{
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Catalog, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Procedure, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Name, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Ordinal, typeof(int));
			if (Session.Options.IsSchemaOptionOn(MiviTra.Common.CommonSchemaOptions.FixParameterDirections))
			{
				m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Direction, typeof(string));
			}
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.NativeDataType, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Length, typeof(int));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Precision, typeof(int));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Scale, typeof(int));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.UserDataType, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.ProviderDataType, typeof(int));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.ProviderDbType, typeof(int));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.FrameworkDataType, typeof(string));
		}

		internal override void InitializeCommand()
		{
			string procCatalog = GetDefaultRestriction(0, MiviTra.Common.CommonMetaDataColumnNames.ProcedureCatalog);
			// The owner and column-name arguments are always sent as null; only restriction slots
			// 0 and 1 are taken from the caller.
			string procOwner = null;
			string procName = GetDefaultRestriction(1, MiviTra.Common.CommonMetaDataColumnNames.ProcedureName);
			string colName = null;

			MiviTra.Common.CommonCollectionQuery q = CreateSingleQuery();
			// The cast requires the query's command to be a PsqlCommand and throws
			// InvalidCastException otherwise.
			PsqlCommand cmd = (PsqlCommand)q.Command;
            cmd.IsLNASP = true;
            cmd.CommandText = c_sql;

			// All four arguments are added as VarChar.
			cmd.Parameters.Add("procQualifier", PsqlDbType.VarChar).Value = procCatalog;
			cmd.Parameters.Add("procOwner", PsqlDbType.VarChar).Value = procOwner;
			cmd.Parameters.Add("procName", PsqlDbType.VarChar).Value = procName;
			cmd.Parameters.Add("colName", PsqlDbType.VarChar).Value = colName;
		}

		protected override void MapRowValues(object[] readerValues, object[] mappedValues, MiviTra.Common.CommonCollectionQuery query)
		{
			// Values are placed by name on both the reader and the output side, so the order of
			// columns in the result set does not matter. Reader columns not named here are not
			// carried over.
			mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.Catalog)] =
				readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.ProcedureQualifier)];
			mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.Procedure)] =
				readerValues[m_dataReader.GetOrdinal(MiviTra.Common.CommonMetaDataColumnNames.ProcedureName)];
			mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.Name)] =
				readerValues[m_dataReader.GetOrdinal(MiviTra.Common.CommonMetaDataColumnNames.ColumnName)];
			// This repeats the test from AddSchemaTableColumns, because the Direction column
			// exists only when the option was on when the columns were built.
			if (Session.Options.IsSchemaOptionOn(MiviTra.Common.CommonSchemaOptions.FixParameterDirections))
			{
				mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.Direction)] =
					readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.ColumnType)];
			}
			mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.Precision)] =
				readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Precision)];
			mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.Length)] =
				readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Length)];
			mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.Scale)] =
				readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Scale)];
			// ToString turns a DBNull type into an empty string. That single string fills both
			// type-name columns and drives the lookups below.
			string dataTypeString = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TypeName)].ToString();
            mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.NativeDataType)] = dataTypeString;
            mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.UserDataType)] = dataTypeString;

			// Create the extra columns we'll need to fill the .Net metadata collection
			PsqlDbType psqlType = GetPsqlTypeFromNativeType(dataTypeString);
			mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.ProviderDataType)] = psqlType;
			Type fwType = GetFrameworkTypeFromNativeType(psqlType);
			// Stores the Type object itself, whereas the base class stores its string form.
			mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.FrameworkDataType)] = fwType;
			// The meta type is used here only for its DbType.
			PsqlMetaType metaType = PsqlMetaType.GetMetaTypeForType(psqlType);
			mappedValues[m_schemaTable.Columns.IndexOf(MiviTra.Common.CommonVSMetaDataColumnNames.ProviderDbType)] = metaType.DbType;
		}
	}
}
