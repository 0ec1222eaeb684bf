/*
 * Builds the primary key metadata collection. InitializeCommand prepares one primary-keys call
 * filtered by qualifier and table name, and MapRowValues copies each result row into the six
 * schema columns by position.
 */
using MiviTra.Common;
using System.Transactions;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Summary description for PsqlPrimaryKeysCollection.
    /// </summary>

    internal sealed class PsqlPrimaryKeysCollection : PsqlMetaDataCollection
    {
        private const string c_sql = "RPC_PrimaryKeysSP1";
        protected override void AddSchemaTableColumns()
        {
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.TableCatalog, typeof(string));
            m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.TableOwner, typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.TableName, typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ColumnName, typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.Ordinal, typeof(int));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.PkName, typeof(string));
        }

        internal override void InitializeCommand()
        {
            // Restriction 0 is the table qualifier and restriction 1 the table name, which is sent
            // as primaryTableName. The owner is always null.
            string tableQualifier = GetDefaultRestriction(0, PsqlMetaDataColumnNames.TableQualifier);
            string tableOwner = null;
            string tableName = GetDefaultRestriction(
                1,
                CommonMetaDataColumnNames.TableName);

            CommonCollectionQuery query = CreateSingleQuery();
            PsqlCommand command = (PsqlCommand)query.Command;
            command.IsLNASP = true;
            command.CommandText = c_sql;
            command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = tableQualifier;
            command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = tableOwner;
            command.Parameters.Add("primaryTableName", PsqlDbType.VarChar).Value = tableName;
        }

        protected override void MapRowValues(object[] readerValues, 
                                             object[] mappedValues, 
                                             CommonCollectionQuery query)
        {
            m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableOwner);
            int i = 0;
            // Values are copied index for index, so the call's result columns must arrive in the
            // same order as the schema columns above. mappedValues must also be at least as long
            // as readerValues.
            for (int row = 0; row < readerValues.Length; row++)
            {
                mappedValues[i] = readerValues[row];
                i++;
            }
        }
    }
}
