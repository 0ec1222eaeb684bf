/*
 * Lists indexes by calling RPC_StatisticsSP1 for a catalog and table, discarding rows that carry
 * no index name. The remaining rows are mapped to catalog, table, index name and a uniqueness
 * flag. The procedure's owner and index parameters are always null and its unique and accuracy
 * parameters are fixed, so only the first two restrictions affect the result.
 */
using MiviTra.Common;
using Caldevan.Data.Common;
using System;


namespace Caldevan.Data.SqlClient
{
    internal sealed class PsqlVSIndexesCollection : PsqlMetaDataCollection
    {
        #region Configuration
        private const string c_sql = "RPC_StatisticsSP1";
        #endregion

        #region PsqlMetaDataCollection Implementation
        protected override void AddSchemaTableColumns()
        {
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Catalog, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Table, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Name, typeof(string));
            m_schemaTable.Columns.Add("IsUnique", typeof(bool));
        }

        internal override void InitializeCommand()
        {
            // Restriction 0 is the catalog and restriction 1 the table name. There is no
            // restriction for the index name.
            string catalog = GetDefaultRestriction(0, CommonMetaDataColumnNames.TableSchema);
            string owner = null;
            string index = null;
            string name = GetDefaultRestriction(1, CommonMetaDataColumnNames.TableName);
            // unique and accuracy are constants sent as integers on every call, not taken from
            // restrictions.
            int unique = 1;
            int accuracy = 0;

            // create and configure command
            CommonCollectionQuery query = CreateSingleQuery();
            PsqlCommand cmd = (PsqlCommand) query.Command;
            cmd.IsLNASP = true;
            cmd.CommandText = c_sql;
            // CommandType is set to Text explicitly while IsLNASP is on. The other RPC_
            // collections in this namespace leave CommandType unset.
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = catalog;
            cmd.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = owner;
            cmd.Parameters.Add("index", PsqlDbType.VarChar).Value = index;
            cmd.Parameters.Add("tableName", PsqlDbType.VarChar).Value = name;
            cmd.Parameters.Add("unique", PsqlDbType.Integer).Value = unique;
            cmd.Parameters.Add("accuracy", PsqlDbType.Integer).Value = accuracy;
        }

        /// <summary>
        /// Rows are kept only when the index name is non-blank after trimming. A DBNull name
        /// converts to an empty string and is dropped as well.
        /// </summary>
        protected override bool IncludeRow(object[] dataValues, CommonCollectionQuery query)
        {
            // Filter out the normal HEADER record
            if (dataValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.IndexName)] == null ||
                dataValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.IndexName)].ToString().Trim() == "")
            {
                return false;
            }

            return true;
        }

        protected override void MapRowValues(object[] readerValues, object[] mappedValues, CommonCollectionQuery query)
        {
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Catalog)] = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableQualifier)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Table)] = (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.TableName)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Name)] = (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.IndexName)]).ToString().Trim();
            // The flag is TRUE only when NonUnique reads exactly "0". Any other text, DBNull
            // included, gives FALSE.
            if (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.NonUnique)] != null &&
                readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.NonUnique)].ToString() == "0")
            {
                mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.IsUnique)] = "TRUE";
            }
            else
            {
                mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.IsUnique)] = "FALSE";
            }
        }
        #endregion
    }
}
