/*
 * Lists triggers by calling the stored procedure named in c_sql with a qualifier filter and a
 * trigger name filter. From each row it keeps only the qualifier, trigger name and table name
 * columns. The kept values are copied into the output in reader order, and the output columns are
 * declared as Catalog, Table, Name.
 */
using System.Data;
using System.Data.Common;

namespace Caldevan.Data.SqlClient
{
	/// <summary>
	/// Return a the list of Caldevan triggers available to VisualStudio in the form required by VisualStudio
	/// </summary>
	internal class PsqlVSTriggersCollection : PsqlMetaDataCollection
	{
		private const string c_sql = "psp_triggers";

		protected override void AddSchemaTableColumns()
		{
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Catalog, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Table, typeof(string));
			m_schemaTable.Columns.Add(MiviTra.Common.CommonVSMetaDataColumnNames.Name, typeof(string));
		}

		internal override void InitializeCommand()
		{
            // Trigger "qualifiers" are actually the database names per the docs, but they should be schema names
            string triggerCatalog = GetDefaultRestriction(0, PsqlMetaDataColumnNames.TriggerQualifier);

            // Both restrictions go to the procedure: slot 0 is the qualifier and slot 1 is the
            // trigger name.
            string triggerName = GetDefaultRestriction(1, PsqlMetaDataColumnNames.TriggerName);

			MiviTra.Common.CommonCollectionQuery q = CreateSingleQuery();
			PsqlCommand cmd = (PsqlCommand)q.Command;
            cmd.IsLNASP = false;
            cmd.CommandText = c_sql;
			// The procedure is called with CommandType.StoredProcedure and IsLNASP off, the same
			// way as the procedures collection.
			cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.Add("TriggerQualifier", PsqlDbType.VarChar).Value = triggerCatalog;
			cmd.Parameters.Add("TriggerName", PsqlDbType.VarChar).Value = triggerName;
		}

        protected override void MapRowValues(object[] readerValues, object[] mappedValues, MiviTra.Common.CommonCollectionQuery query)
		{
            int pQualifierIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TriggerQualifier);
			int pTriggerIdx = m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TriggerName);
			int pTableIdx = m_dataReader.GetOrdinal(MiviTra.Common.CommonMetaDataColumnNames.TableName);

			// The three kept columns fill the outputs in the order they appear in the reader, so
			// the result set's column order decides which declared output column each one lands
			// in.
			int mappedIdx = 0;
			for (int m = 0; m < readerValues.Length; ++m)
			{
				if (m == pQualifierIdx ||
					m == pTriggerIdx ||
					m == pTableIdx)
				{
					mappedValues[mappedIdx] = readerValues[m];
					++mappedIdx;
				}
			}
		}
	}
}
