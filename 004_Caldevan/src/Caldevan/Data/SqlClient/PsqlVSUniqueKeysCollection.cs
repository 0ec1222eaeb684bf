/*
 * Lists unique indexes from the psp_indexes stored procedure for a catalog and table, marking
 * which one is the primary key. IncludeRow drops rows whose DupAllowed value is YES. MapRowValues
 * writes catalog, table and index name for each remaining row, plus an IsPrimary flag taken from
 * the index type.
 */
using MiviTra.Common;
using Caldevan.Data.Common;
using System;


namespace Caldevan.Data.SqlClient
{
    // Implementation of psp_indexes with filter options similar to GetOleDbSchemaTable API
    internal sealed class PsqlVSUniqueKeysCollection : PsqlMetaDataCollection
    {
        #region Configuration
        private const string c_sql = "psp_indexes";
        #endregion

        #region PsqlMetaDataCollection Implementation
        protected override void AddSchemaTableColumns()
        {
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Catalog, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Table, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Name, typeof(string));
            m_schemaTable.Columns.Add("IsPrimary", typeof(bool));
        }

        internal override void InitializeCommand()
        {
            // Restriction 0 is the catalog and restriction 1 the table name, and no other
            // restriction is used. IsLNASP is off and CommandType is StoredProcedure, as in the
            // index column collection.
            string catalog = GetDefaultRestriction(0, CommonMetaDataColumnNames.TableSchema);
            string table = GetDefaultRestriction(1, CommonMetaDataColumnNames.TableName);
            
            // create and configure command
            CommonCollectionQuery query = CreateSingleQuery();
            PsqlCommand cmd = (PsqlCommand)query.Command;
            cmd.IsLNASP = false;
            cmd.CommandText = c_sql;
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = catalog;
            cmd.Parameters.Add("tableName", PsqlDbType.VarChar).Value = table;
        }

        /// <summary>
        /// The test is an exact, case-sensitive, untrimmed match on "YES". Any other value,
        /// including DBNull, keeps the row.
        /// </summary>
        protected override bool IncludeRow(object[] dataValues, CommonCollectionQuery query)
        {
            // Filter out rows where dups are allowed
            if (dataValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.DupAllowed)].ToString() == "YES")
            {
                return false;
            }

            return true;
        }

        protected override void MapRowValues(object[] readerValues, object[] mappedValues, CommonCollectionQuery query)
        {
            // The index type must equal "PRIMARY KEY INDEX" with its three trailing spaces, since
            // the value is not trimmed, and a type padded differently gives FALSE. Both branches
            // write the same catalog, table and name values and differ only in the flag.
            if (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.IndexType)].ToString() ==
                "PRIMARY KEY INDEX   ")
            {
                mappedValues[m_schemaTable.Columns.IndexOf("IsPrimary")] = "TRUE";
                // Names come from reader columns by name and are trimmed, so a DBNull becomes an
                // empty string.
                mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Catalog)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableQualifier)].ToString().Trim();
                mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Table)] = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.TableName)].ToString().Trim();
                mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Name)] = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.IndexName)].ToString().Trim();
            }
            else
            {
                mappedValues[m_schemaTable.Columns.IndexOf("IsPrimary")] = "FALSE";
                mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Catalog)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableQualifier)].ToString().Trim();
                mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Table)] = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.TableName)].ToString().Trim();
                mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Name)] = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.IndexName)].ToString().Trim();
            }
        }
        #endregion
    }
}
