/*
 * Lists tables for a schema request by calling RPC_TablesSP1 with up to three positional
 * restrictions (catalog, table name and table type) and passing the procedure's result rows
 * through unchanged. AddSchemaTableColumns fixes five string columns. Their order must match the
 * order of the procedure's result columns, because MapRowValues copies by position rather than by
 * name.
 */
using MiviTra.Common;
using Caldevan.Data.Common;


namespace Caldevan.Data.SqlClient
{
    internal sealed class PsqlTablesCollection : PsqlMetaDataCollection
    {
        #region Configuration
        private const string c_sql = "RPC_TablesSP1";
        #endregion

        #region PsqlMetaDataCollection Implementation
        protected override void AddSchemaTableColumns()
        {
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.TableCatalog, typeof(string));
            m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.TableOwner, typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.TableName, typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.TableType, typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.Description, typeof(string));
        }

        internal override void InitializeCommand()
        {
            // Restrictions are read by position: 0 is the catalog, 1 the table name and 2 the
            // table type. Owner is never restricted and is always sent to the procedure as null.
            string catalog = GetDefaultRestriction(0, CommonMetaDataColumnNames.TableCatalog);
            string owner = null;
            string name = GetDefaultRestriction(1, CommonMetaDataColumnNames.TableName);
            string type = GetDefaultRestriction(2, CommonMetaDataColumnNames.TableType);

            // translate the table type into the code the SP expects
            switch (type)
            {
                // Only these three exact, case-sensitive names are translated, and any other
                // value, including null or a lowercase "view", is sent unchanged. For example, a
                // restriction of "VIEW" becomes "4".
                case "TABLE":
                    type = "1";
                    break;
                case "VIEW":
                    type = "4";
                    break;
                case "SYSTEM TABLE":
                    type = "2";
                    break;
            }

            // create and configure command
            CommonCollectionQuery query = CreateSingleQuery();
            PsqlCommand cmd = (PsqlCommand)query.Command;
            cmd.IsLNASP = true;
            cmd.CommandText = c_sql;
            cmd.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = catalog;
            cmd.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = owner;
            cmd.Parameters.Add("tableName", PsqlDbType.VarChar).Value = name;
            cmd.Parameters.Add("tableType", PsqlDbType.VarChar).Value = type;
        }

        protected override void MapRowValues(object[] readerValues, object[] mappedValues, CommonCollectionQuery query)
        {
            m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableOwner);

            // Copy the SP columns straight through
            int target = 0;
            // Copies value i to slot i, so mappedValues must be at least as long as readerValues.
            // A procedure returning more columns than the schema table holds would overrun it.
            for (int source = 0; source < readerValues.Length; source++)
            {
                mappedValues[target] = readerValues[source];
                target++;
            }
        }
        #endregion
    }
}
