/*
 * Lists views by calling RPC_TablesSP1 with the type fixed to "4", the code PsqlTablesCollection
 * sends for VIEW, and mapping qualifier, owner and table name. When the session's
 * ShowViewDefinitions schema option is on, a fourth column is added. MapRowValues then fills it by
 * running psp_help_view once per view row on the same connection. Both methods read the option,
 * and the extra slot exists only when AddSchemaTableColumns saw it on.
 */
using MiviTra.Common;
using Caldevan.Data.Common;

using System;

namespace Caldevan.Data.SqlClient
{
    internal sealed class PsqlViewsCollection: PsqlMetaDataCollection
    {
        #region Configuration
        private const string c_sql = "RPC_TablesSP1";
        #endregion

        #region PsqlMetaDataCollection Implementation
        protected override void AddSchemaTableColumns()
        {
            m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.TableQualifier, typeof(string));
            m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.TableOwner, typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.TableName, typeof(string));

            // ViewDefinition is added last because MapRowValues writes it to the final slot by
            // position rather than by name.
            if (Session.Options.IsSchemaOptionOn(CommonSchemaOptions.ShowViewDefinitions))
                m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ViewDefinition, typeof(string));
        }

        internal override void InitializeCommand()
        {
            string catalog = GetDefaultRestriction(0, CommonMetaDataColumnNames.TableCatalog);
            string owner = null;
            string name = GetDefaultRestriction(1, CommonMetaDataColumnNames.TableName);
            // Only catalog and name come from restrictions, at positions 0 and 1. Owner goes as
            // null and the type code is fixed.
            string type = "4";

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
            // Ordinals for columns in the SP we need
            m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableQualifier);
            m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableOwner);
            m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Remarks);
            m_dataReader.GetOrdinal(CommonMetaDataColumnNames.TableType);

            // Define the data
            mappedValues[m_schemaTable.Columns.IndexOf(PsqlMetaDataColumnNames.TableQualifier)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableQualifier)];
            mappedValues[m_schemaTable.Columns.IndexOf(PsqlMetaDataColumnNames.TableOwner)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableOwner)];
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.TableName)] = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.TableName)];

            if (Session.Options.IsSchemaOptionOn(CommonSchemaOptions.ShowViewDefinitions))
            {
                // Fetch the view definition via a unique SP call
                PsqlCommand viewCmd = (PsqlCommand)query.Command.Connection.CreateCommand();
                viewCmd.CommandType = System.Data.CommandType.StoredProcedure;
                viewCmd.CommandText = "psp_help_view";
                // Catalog and view name are read by positions 0 and 2, which assumes the procedure
                // returns the qualifier first and the table name third.
                viewCmd.Parameters.Add("catalog", PsqlDbType.VarChar).Value = readerValues[0];
                viewCmd.Parameters.Add("table", PsqlDbType.VarChar).Value = readerValues[2];
                System.Data.Common.DbDataReader viewReader = viewCmd.ExecuteReader();
                if (viewReader.Read())
                {
                    // Only the first row is read, and its second column becomes the definition.
                    // With no row, the slot is left as it was.
                    mappedValues[mappedValues.Length - 1] = viewReader.GetValue(1);
                }
                viewReader.Close();
            }
        }
        #endregion
    }
}
