/*
 * Lists tables by calling the routine named in c_sql with IsLNASP set and four VarChar arguments.
 * Each row is then mapped to Catalog, Name and Type by dropping the owner and remarks columns. The
 * type text TABLE becomes USER and SYSTEM TABLE becomes SYSTEM; any other value passes through
 * unchanged. The call and the mapping match the views collection, apart from the fixed type
 * argument and the labels that get rewritten.
 */
using System;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// Return a the list of Caldevan tables available to VisualStudio in the form required by VisualStudio
	/// </summary>
	internal sealed class PsqlVSTablesCollection : PsqlMetaDataCollection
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

			// Only the default owner SADMIN makes sense in this context
			string tableOwner = null;

			string tableName = GetDefaultRestriction(1, MiviTra.Common.CommonMetaDataColumnNames.TableName);

			// The caller's type restriction is read here, but it is then overwritten with a fixed
			// value, so every call sends the same type argument.
			string tableType = GetDefaultRestriction(2, MiviTra.Common.CommonMetaDataColumnNames.TableType);

			// There is a bug in VS where the TableType restriction not properly set
            tableType = "3";

			MiviTra.Common.CommonCollectionQuery q = CreateSingleQuery();
			PsqlCommand cmd = (PsqlCommand)q.Command;
            cmd.IsLNASP = true;
            cmd.CommandText = c_sql;

			cmd.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = tableCat;
			cmd.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = tableOwner;
			cmd.Parameters.Add("tableName", PsqlDbType.VarChar).Value = tableName;
			cmd.Parameters.Add("tableType", PsqlDbType.VarChar).Value = tableType;
		}

		protected override void MapRowValues(object[] readerValues, object[] mappedValues, MiviTra.Common.CommonCollectionQuery query)
		{
			int pSchemaIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableQualifier);
			int pTableOwnerIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableOwner);
			int pRemarksIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Remarks);

			// Output position follows reader order after the owner and remarks columns are
			// skipped, so exactly three columns must remain, in Catalog, Name, Type order. The
			// label test applies to every kept value, not only the type column.
			int mappedIdx = 0;
			for (int m = 0; m < readerValues.Length; ++m)
			{
				if (m != pTableOwnerIdx &&
					m != pRemarksIdx)
				{
					if (readerValues[m] != null &&
						readerValues[m].ToString() == "TABLE")
					{
						mappedValues[mappedIdx] = "USER";
					}
					else if (readerValues[m] != null &&
						readerValues[m].ToString() == "SYSTEM TABLE")
					{
						mappedValues[mappedIdx] = "SYSTEM";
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
