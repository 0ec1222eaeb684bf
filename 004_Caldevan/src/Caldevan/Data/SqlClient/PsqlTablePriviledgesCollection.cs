/*
 * Builds the table privileges collection from one psp_table_rights stored-procedure call filtered
 * by qualifier, table name and grantee. Each result row is then mapped into five columns by name,
 * with the text of qualifier, grantee and table name trimmed.
 */
using System;
using System.Data;
using MiviTra.Common;
using System.Transactions;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Summary description for PsqlTablePriviledgesCollection.
    /// </summary>

    internal sealed class PsqlTablePriviledgesCollection : PsqlMetaDataCollection
    {
        private const string c_sql = "psp_table_rights";
        protected override void AddSchemaTableColumns()
        {
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.TableCatalog, typeof(string));
            m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.TableOwner   , typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.TableName  , typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.Grantee    , typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.PrivilegeType, typeof(string));
        }

        internal override void InitializeCommand()
        {
            // Restriction 0, read under the TableSchema name, is the qualifier; restriction 1 is
            // the table name and restriction 2 the grantee, which is passed as username.
            string tableQualifier = GetDefaultRestriction(0, CommonMetaDataColumnNames.TableSchema);
            string tableName = GetDefaultRestriction(1, CommonMetaDataColumnNames.TableName);
            string username = GetDefaultRestriction(2, CommonMetaDataColumnNames.Grantee);

            CommonCollectionQuery query = CreateSingleQuery();

            PsqlCommand command = (PsqlCommand) query.Command;
            command.IsLNASP = false;
            command.CommandText = c_sql;
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = tableQualifier;
            command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = tableName;
            command.Parameters.Add("username", PsqlDbType.VarChar).Value = username;
        }

        protected override void MapRowValues(object[] readerValues, 
                                             object[] mappedValues, 
                                             CommonCollectionQuery query)
        {
            // Slots are located by column name on both sides. The reader's TableUserName feeds
            // Grantee, and TableRights feeds PrivilegeType untrimmed, like the owner.
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.TableCatalog)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableQualifier)].ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf(PsqlMetaDataColumnNames.TableOwner)]    = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableOwner)];
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.Grantee)]      = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableUserName)].ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.TableName)]    = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.TableName)].ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.PrivilegeType)]= readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableRights)];
        }
    }
}
