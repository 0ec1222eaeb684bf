/*
 * Lists views through the same routine as the tables collection, with IsLNASP set, a null owner
 * and a fixed type argument in place of a caller restriction. Each row keeps every column except
 * owner and remarks, in reader order. In any kept value, VIEW is rewritten to USER.
 */
using System;
using System.Data.Common;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// Return a the list of Caldevan views available to VisualStudio in the form required by VisualStudio
	/// </summary>
	internal sealed class PsqlVSViewsCollection : PsqlMetaDataCollection
	{
		private const string c_sql = "RPC_TablesSP1";


		protected override void AddSchemaTableColumns()
		{
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Catalog, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Name, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Type, typeof(string));
		}

		internal override void InitializeCommand()
		{
			string tableCat = GetDefaultRestriction(0, MiviTra.Common.CommonMetaDataColumnNames.TableCatalog);
			string tableName = GetDefaultRestriction(1, MiviTra.Common.CommonMetaDataColumnNames.TableName);
			// Fixed type argument; only restriction slots 0 and 1 come from the caller.
			string tableType = "4";

			MiviTra.Common.CommonCollectionQuery q = CreateSingleQuery();
			PsqlCommand cmd = (PsqlCommand)q.Command;
			cmd.IsLNASP = true;
			cmd.CommandText = c_sql;

			cmd.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = tableCat;
			cmd.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = null;
			cmd.Parameters.Add("tableName", PsqlDbType.VarChar).Value = tableName;
			cmd.Parameters.Add("tableType", PsqlDbType.VarChar).Value = tableType;
		}

		protected override void MapRowValues(object[] readerValues, object[] mappedValues, MiviTra.Common.CommonCollectionQuery query)
		{
			int pSchemaIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableQualifier);
			int pProcedureIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableOwner);
			int pTypeIdx = m_dataReader.GetOrdinal(MiviTra.Common.CommonMetaDataColumnNames.TableType);
			int pRemarksIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Remarks);

			// Exactly three columns must remain after owner and remarks are skipped, because
			// mappedIdx walks the three declared output columns in order.
			int mappedIdx = 0;
			for (int m = 0; m < readerValues.Length; ++m)
			{
				if (m != pProcedureIdx && m != pRemarksIdx)
				{
					// The test applies to every kept value, and a DBNull value does not match, so
					// it is copied unchanged.
					if (readerValues[m] != null &&
						readerValues[m].ToString() == "VIEW")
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
