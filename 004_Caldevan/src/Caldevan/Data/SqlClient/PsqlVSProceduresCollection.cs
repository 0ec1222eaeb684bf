/*
 * Lists stored procedures by calling the stored procedure named in c_sql with a catalog filter and
 * a name filter. Each result row is reduced to the three output columns by dropping five reader
 * columns and passing the rest through in reader order. In any kept column, the value STORED
 * PROCEDURE is rewritten to USER.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// Return a the list of Caldevan procedures available to VisualStudio in the form required by VisualStudio
	/// </summary>
	internal sealed class PsqlVSProceduresCollection : PsqlMetaDataCollection
	{
		private const string c_sql = "psp_stored_procedures";

		protected override void AddSchemaTableColumns()
		{
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Catalog, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Name, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Type, typeof(string));
		}

		internal override void InitializeCommand()
		{
			// Restriction slot 0 filters the catalog and slot 2 filters the name; slot 1 is not
			// read.
			string procCatalog = GetDefaultRestriction(0, PsqlMetaDataColumnNames.ProcedureQualifier);

			string procName = GetDefaultRestriction(2, MiviTra.Common.CommonMetaDataColumnNames.ProcedureName);

			MiviTra.Common.CommonCollectionQuery q = CreateSingleQuery();
			PsqlCommand cmd = (PsqlCommand)q.Command;
            // Unlike the parameter, table and view collections, this one turns IsLNASP off and
            // sets CommandType to StoredProcedure.
            cmd.IsLNASP = false;
            cmd.CommandText = c_sql;
			cmd.CommandType = CommandType.StoredProcedure;

			cmd.Parameters.Add("procQualifier", PsqlDbType.VarChar).Value = procCatalog;
			cmd.Parameters.Add("procName", PsqlDbType.VarChar).Value = procName;
			// No procedure type filter is ever sent.
			cmd.Parameters.Add("procType", PsqlDbType.VarChar).Value = null;
		}

		protected override void MapRowValues(object[] readerValues, object[] mappedValues, MiviTra.Common.CommonCollectionQuery query)
		{
			int pSchemaIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.ProcedureQualifier);
			int pProcedureIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.ProcedureOwner);
			int pInputParamsIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.NumInputParams);
			int pOuputParamsIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.NumOutputParams);
			int pResultSetsIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.NumResultSets);
			int pRemarksIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Remarks);
			int pTypeIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.ProcedureType);

			// mappedIdx advances only for kept columns, so exactly three reader columns must
			// remain. For example, if the reader returns eight columns, the five skipped ones
			// leave three, which fill outputs 0 to 2 in reader order.
			int mappedIdx = 0;
			for (int m = 0; m < readerValues.Length; ++m)
			{
				if (m != pProcedureIdx &&
					m != pInputParamsIdx &&
					m != pOuputParamsIdx &&
					m != pResultSetsIdx &&
					m != pRemarksIdx)
				{
					// The check runs on every kept column, not just the type column. DBNull is not
					// a null reference, so it converts to an empty string that does not match and
					// is copied through.
					if (readerValues[m] != null &&
						readerValues[m].ToString() == "STORED PROCEDURE")
					{
						mappedValues[mappedIdx] = "USER";
					}
					else
					{
						mappedValues[mappedIdx] = readerValues[m];
					}
					++mappedIdx;
				}
			}
		}
	}
}
