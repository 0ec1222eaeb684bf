/*
 * Lists the columns of foreign keys by calling RPC_ForeignKeysSP1 and reshaping each result row
 * into catalog, table, key name, column name, ordinal and referenced column. InitializeCommand
 * narrows the call by catalog and referencing table. IncludeRow drops rows whose key name does not
 * equal an optional third restriction, and MapRowValues takes values by reader column name.
 */
using System;
using MiviTra.Common;
using Caldevan.Data.Common;


namespace Caldevan.Data.SqlClient
{
    internal sealed class PsqlVSForeignKeyColumnsCollection : PsqlMetaDataCollection
    {
        #region Configuration
        private const string c_sql = "RPC_ForeignKeysSP1";
        #endregion

        #region PsqlMetaDataCollection Implementation
        protected override void AddSchemaTableColumns()
        {
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Catalog, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Table,   typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.ForeignKey, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Name,    typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Ordinal, typeof(int));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.ReferencedTableColumn, typeof(string));
        }

        internal override void InitializeCommand()
        {
            // Restriction 0 is sent as the primary-side tableQualifier and restriction 1 as
            // foreignTableName, so the table restriction selects the referencing table. Primary
            // table name, foreign catalog and both owners always go as null.
            string pkCatalog = GetDefaultRestriction(0, CommonMetaDataColumnNames.PkTableCatalog);
            string pkOwner = null;
            string pkName = null;
            string fkCatalog = null;
            string fkOwner = null;
            string fkName = GetDefaultRestriction(1, CommonMetaDataColumnNames.PkTableName);

            // create and configure command
            CommonCollectionQuery query = CreateSingleQuery();
            PsqlCommand cmd = (PsqlCommand) query.Command;
            cmd.IsLNASP = true;
            cmd.CommandText = c_sql;
            cmd.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = pkCatalog;
            cmd.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = pkOwner;
            cmd.Parameters.Add("primaryTableName", PsqlDbType.VarChar).Value = pkName;
            cmd.Parameters.Add("foreignTableQualifier", PsqlDbType.VarChar).Value = fkCatalog;
            cmd.Parameters.Add("foreignTableOwnerName", PsqlDbType.VarChar).Value = fkOwner;
            cmd.Parameters.Add("foreignTableName", PsqlDbType.VarChar).Value = fkName;
        }

        protected override void MapRowValues(object[] readerValues, object[] mappedValues, CommonCollectionQuery query)
        {
            // Targets are found by literal column names, which must equal the names added in
            // AddSchemaTableColumns. DataColumnCollection.IndexOf returns -1 for an unknown name,
            // and the array write would then throw. Each value is trimmed text, with DBNull
            // becoming an empty string.
            mappedValues[m_schemaTable.Columns.IndexOf("Catalog")]           = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.FKTableQualifier)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf("Table")]             = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.FKTableName)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf("ForeignKey")]              = (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.FkName)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf("Name")]              = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.FKColumnName)]).ToString().Trim();
            // KeySeq supplies Ordinal and PKColumnName supplies the referenced column, pairing
            // each foreign column with the primary column it points to.
            mappedValues[m_schemaTable.Columns.IndexOf("Ordinal")]           = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.KeySeq)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf("ReferencedTableColumn")]  = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.PKColumnName)]).ToString().Trim();
        }

        protected override bool IncludeRow(object[] dataValues, CommonCollectionQuery query)
        {
            // RelationName option filter constraint
            string fkName = GetDefaultRestriction(2, string.Empty);
            // Restriction 2 filters by key name after trimming, ignoring case under the invariant
            // culture. For example, a restriction of "fk_orders" keeps a row whose key name is
            // "FK_ORDERS  ", and an empty or missing restriction keeps every row. The value is
            // read by reader ordinal, so dataValues is expected in the reader's column order.
            if (!string.IsNullOrEmpty(fkName) && !StringComparer.InvariantCultureIgnoreCase.Equals(dataValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.FkName)].ToString().Trim(), fkName))
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
