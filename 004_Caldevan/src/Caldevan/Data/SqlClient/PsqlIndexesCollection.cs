/*
 * Builds the index metadata collection for a Psql connection from statistics calls.
 * AddSchemaTableColumns fixes thirteen output columns. InitializeCommand prepares one statistics
 * command for the requested table. When no table restriction is given, it first runs a table
 * listing and prepares one statistics command per listed table. Each result row then passes
 * IncludeRow, which drops rows without an index name, and MapRowValues, which copies values by
 * column name and turns the raw uniqueness, type and collation codes into text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MiviTra.Common;
using System.Transactions;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Summary description for PsqlIndexesCollection.
    /// </summary>

    internal sealed class PsqlIndexesCollection : PsqlMetaDataCollection
    {
        /// <summary>
        /// Statistics call used by every query built in InitializeCommand, in both the single-table
        /// and the per-table paths, always with IsLNASP set on the command.
        /// </summary>
        private const string c_sql = "RPC_StatisticsSP1";

        /// <summary>
        /// MapRowValues finds each of these columns by name through IndexOf, so the order here
        /// decides only the output column order, not how values are matched.
        /// </summary>
        protected override void AddSchemaTableColumns()
        {
            m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.TableQualifier       , typeof(string));
            m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.TableOwner           , typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.TableName          , typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.IndexCatalog       , typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.IndexName          , typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.Unique             , typeof(bool));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.Type               , typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.OrdinalPosition    , typeof(int));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ColumnName         , typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.Collation          , typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.Cardinality        , typeof(long));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.Pages              , typeof(int));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.FilterCondition    , typeof(string));
        }

        /// <summary>
        /// Builds the query list from the restrictions: restriction 0, read under the TableSchema
        /// name, becomes the table qualifier and restriction 1 the table name. The owner and index
        /// name are always sent as null.
        /// </summary>
        internal override void InitializeCommand()
        {
            string tableQualifier = GetDefaultRestriction(
                0,
                CommonMetaDataColumnNames.TableSchema);
            string tableOwner     = null;
            string indexName      = null;
            string tableName      = GetDefaultRestriction(
                1,
                CommonMetaDataColumnNames.TableName);

            // Fixed arguments for every statistics call, unique 1 and accuracy 0; no restriction
            // can change them.
            int                 unique    = 1;
            int                 accuracy  = 0;

            // With no table name, the table listing runs right away inside this method, and the
            // number of rows it returns decides how many statistics queries exist.
            if (tableName == null)
            {
                // Passed as the tableType argument of the listing call, together with the
                // qualifier from restriction 0 and a null owner and name.
                string tableType = "1";
                //No table given: query all table names and build one statistics query per table.
                string sql2 = "RPC_TablesSP1";
                CommonCollectionQuery tableQuery = CreateSingleQuery();
                PsqlCommand command2 = (PsqlCommand)tableQuery.Command;
                command2.IsLNASP = true;
                command2.CommandText = sql2;
                command2.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = tableQualifier;
                command2.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = tableOwner;
                command2.Parameters.Add("tableName", PsqlDbType.VarChar).Value = tableName;
                command2.Parameters.Add("tableType", PsqlDbType.VarChar).Value = tableType;
            
                DbDataReader tableReader;
                // The listing reader is read to its end before it is closed below.
                tableReader = command2.ExecuteReader();
                List<CommonCollectionQuery> list = new List<CommonCollectionQuery>(); 
                while(tableReader.Read() == true)
                {
                    // Column 2 of each listing row is taken as the table name by position, not by
                    // column name.
                    tableName = tableReader.GetString(2);

                    CommonCollectionQuery query = new CommonCollectionQuery();
                    list.Add(query);
                    // Each per-table query gets a fresh command from m_connection with the same
                    // parameters as the single-table path, differing only in tableName.
                    query.Command = m_connection.CreateCommand();
                    PsqlCommand command3 = (PsqlCommand)query.Command;
                    command3.IsLNASP = true;
                    command3.CommandText = c_sql;
                    command3.CommandType = CommandType.Text;
                    command3.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = tableQualifier;
                    command3.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = tableOwner;
                    command3.Parameters.Add("index", PsqlDbType.VarChar).Value = indexName;
                    command3.Parameters.Add("tableName", PsqlDbType.VarChar).Value = tableName;
                    command3.Parameters.Add("unique", PsqlDbType.Integer).Value = unique;
                    command3.Parameters.Add("accuracy", PsqlDbType.Integer).Value = accuracy;
                }
                //now that we have the array of all the tables, convert then back into the query list
                m_queries = list.ToArray();
                // The reader is closed only after every listed table has become a query. An empty
                // listing leaves m_queries as an empty array.
                tableReader.Close();
            }
            else
            { 
                // A named table needs only the one statistics query from CreateSingleQuery.
                CommonCollectionQuery query = CreateSingleQuery();
                PsqlCommand command = (PsqlCommand)query.Command;
                command.IsLNASP = true;
                command.CommandText = c_sql;
                command.CommandType = CommandType.Text;
                command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = tableQualifier;
                command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = tableOwner;
                command.Parameters.Add("index", PsqlDbType.VarChar).Value = indexName;
                command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = tableName;
                command.Parameters.Add("unique", PsqlDbType.Integer).Value = unique;
                command.Parameters.Add("accuracy", PsqlDbType.Integer).Value = accuracy;
            }
        }

        /// <summary>
        /// Drops rows whose index-name value is null. The slot is located by name through
        /// m_dataReader, so it follows the reader of the query currently being read.
        /// </summary>
        protected override bool IncludeRow(object[] dataValues, 
                                           CommonCollectionQuery query)
        {
            if (dataValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.IndexName)] == null)
                return false;

            return true;
        }

        protected override void MapRowValues(object[] readerValues, 
                                             object[] mappedValues, 
                                             CommonCollectionQuery query)
        {
            // Each target slot is found by schema column name and each source by reader column
            // name, so neither side depends on column order. IndexCatalog is filled from the
            // reader's index qualifier column.
            mappedValues[m_schemaTable.Columns.IndexOf(PsqlMetaDataColumnNames.TableQualifier)]                          = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableQualifier)];
            mappedValues[m_schemaTable.Columns.IndexOf(PsqlMetaDataColumnNames.TableOwner)]                              = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableOwner)];
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.TableName)]                             = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.TableName)];
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.IndexCatalog)]                          = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.IndexQualifier)];
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.IndexName)]                             = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.IndexName)];
            // A NonUnique value whose text is "0" marks the index unique; any other value, or
            // null, gives "FALSE". For example, NonUnique 1 yields Unique "FALSE".
            if (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.NonUnique)] != null
                && readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.NonUnique)].ToString() == "0")
            {
                mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.Unique)]                             = "TRUE";
            }
            else
            {
                mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.Unique)]                             = "FALSE";
            }

            // The type code is matched on its text: "1", "2" and "3" become Clustered, Hash and
            // Other. Any other code leaves the Type slot as it already was.
            switch (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.Type)].ToString())
            {
                case "1":
                    mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.Type)]            = "Clustered"; 
                    break;
                case "2":
                    mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.Type)]            = "Hash"; 
                    break;
                case "3":
                    mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.Type)]            = "Other"; 
                    break;
                default:
                    break;
            }                                                                      
            // OrdinalPosition is taken from the reader's SeqInIndex column.
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.OrdinalPosition)]       = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.SeqInIndex)];
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ColumnName)]            = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.ColumnName)];
            // Only a collation of "A" gives "ASC"; null or any other value gives "DESC".
            if (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.Collation)] != null
                && readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.Collation)].ToString() == "A")
            {
                mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.Collation)]         = "ASC"; 
            }
            else
            {
                mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.Collation)]         = "DESC";
            }
            // Cardinality, page count and filter condition are passed through unchanged.
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.Cardinality)]           = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.Cardinality)];
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.Pages)]                 = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.Pages)];
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.FilterCondition)]       = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.FilterCondition)];
        }


    }
}
