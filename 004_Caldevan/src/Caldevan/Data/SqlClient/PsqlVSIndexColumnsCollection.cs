/*
 * Lists index columns by calling the psp_indexes stored procedure with catalog and table
 * restrictions, optionally keeping only one index by name. Each row is mapped to catalog, table,
 * index, column, ordinal and a descending flag. Unlike the RPC-based collections, it turns IsLNASP
 * off and sets CommandType to StoredProcedure.
 */
using MiviTra.Common;
using Caldevan.Data.Common;

using System;

namespace Caldevan.Data.SqlClient
{
    internal sealed class PsqlVSIndexColumnsCollection : PsqlMetaDataCollection
    {
        #region Configuration
        private const string c_sql = "psp_indexes";
        #endregion

        #region PsqlMetaDataCollection Implementation
        protected override void AddSchemaTableColumns()
        {
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Catalog, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Table, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Index, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Name, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Ordinal, typeof(int));
            m_schemaTable.Columns.Add("IsDescending", typeof(bool));
        }

        internal override void InitializeCommand()
        {
            // Restriction 0 is the catalog and restriction 1 the table name. These two are the
            // only parameters the procedure receives, and restriction 2 is applied later in
            // IncludeRow.
            string catalog = GetDefaultRestriction(0, CommonMetaDataColumnNames.TableSchema);
            string table = GetDefaultRestriction(1, CommonMetaDataColumnNames.TableName);

            // create and configure command
            CommonCollectionQuery query = CreateSingleQuery();
            PsqlCommand cmd = (PsqlCommand) query.Command;
            cmd.IsLNASP = false;
            cmd.CommandText = c_sql;
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = catalog;
            cmd.Parameters.Add("tableName", PsqlDbType.VarChar).Value = table;
        }

        protected override void MapRowValues(object[] readerValues, object[] mappedValues, CommonCollectionQuery query)
        {
            // The IndexType value is compared untrimmed and case-sensitive. Exactly "D" marks the
            // column descending, and anything else, including DBNull, gives FALSE.
            if (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.IndexType)].ToString() == "D")
            {
                mappedValues[m_schemaTable.Columns.IndexOf("IsDescending")] = "TRUE";
            }
            else
            {
                mappedValues[m_schemaTable.Columns.IndexOf("IsDescending")] = "FALSE";
            }

            // The remaining values are looked up by reader column name. Names are trimmed text,
            // while the ordinal is passed through raw.
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Catalog)] = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableQualifier)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Table)] = (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.TableName)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Index)] = (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.IndexName)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Name)] = (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.ColumnName)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Ordinal)] = (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.OrdinalPosition)]);
        }

        protected override bool IncludeRow(object[] dataValues, CommonCollectionQuery query)
        {
            // Restriction 2 names one index, and an empty or missing value keeps every row.
            // Otherwise the row's index name is trimmed and compared ignoring case under the
            // invariant culture, so "ix_name" keeps a row holding "IX_NAME   ".
            string forcedIndex = GetDefaultRestriction(2, string.Empty);
            // String returned needs padding removal
            if (!string.IsNullOrEmpty(forcedIndex) && !StringComparer.InvariantCultureIgnoreCase.Equals(dataValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.IndexName)].ToString().Trim(), forcedIndex))
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
