/*
 * Lists foreign keys for a schema request using the same RPC_ForeignKeysSP1 call and restrictions
 * as the foreign key column collection. Each row is mapped to the key's own catalog, table and
 * name, plus the referenced catalog, referenced table and primary key name. No key-name filter is
 * applied here.
 */
using System;
using MiviTra.Common;
using Caldevan.Data.Common;


namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Call the FOREIGNKEYS API and transform into OleDbSchemaGuid format
    /// </summary>
    internal sealed class PsqlVSForeignKeysCollection : PsqlMetaDataCollection
    {
        #region Configuration
        private const string c_sql = "RPC_ForeignKeysSP1";
        #endregion

        #region PsqlMetaDataCollection Implementation
        protected override void AddSchemaTableColumns()
        {
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Catalog, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Table, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Name, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.ReferencedTableCatalog, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.ReferencedTableName, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.PrimaryKeyName, typeof(string));
        }

        internal override void InitializeCommand()
        {
            // Restriction 0 fills the primary-side tableQualifier and restriction 1 the
            // foreignTableName, so results are limited by catalog and referencing table. The other
            // four parameters always go as null.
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
            // Slots are found by literal names that must match those added in
            // AddSchemaTableColumns, since IndexOf returns -1 for an unknown name and the write
            // would then throw. Values come from reader columns by name and are trimmed text, with
            // DBNull becoming an empty string.
            mappedValues[m_schemaTable.Columns.IndexOf("Catalog")]           = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.FKTableQualifier)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf("Table")]             = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.FKTableName)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf("Name")]              = (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.FkName)]).ToString().Trim();
            // Referenced catalog and table come from the primary-key columns of the same procedure
            // row, while Catalog and Table above come from its foreign-key columns.
            mappedValues[m_schemaTable.Columns.IndexOf("ReferencedTableCatalog")]  = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.PKTableQualifier)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf("ReferencedTableName")]     = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.PKTableName)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf("PrimaryKeyName")]          = (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.PkName)]).ToString().Trim();
        }
        #endregion
    }
}
