/*
 * Builds the procedure metadata collection from two stored-procedure listings, one for stored
 * procedures and one for user-defined functions. InitializeCommand picks which listing to run from
 * the procedure-type restriction, or prepares both when that restriction is absent. MapRowValues
 * tells the two row shapes apart, copies qualifier, owner and name from the matching reader
 * columns, and normalises the type to PROCEDURE or FUNCTION. With ShowProcedureDefinitions on, it
 * also calls psp_help_sp for each row to fetch the definition into an extra last column.
 */
using System;
using System.Data;
using MiviTra.Common;
using System.Transactions;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Summary description for PsqlProceduresCollection.
    /// </summary>
    internal sealed class PsqlProceduresCollection : PsqlMetaDataCollection
    {
        /// <summary>
        /// Both listings run as CommandType.StoredProcedure with IsLNASP set to false.
        /// </summary>
        private const string c_sql_sp = "psp_stored_procedures";
        private const string c_sql_udf = "psp_udfs";

        protected override void AddSchemaTableColumns()
        {
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ProcedureCatalog, typeof(string));
            m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.ProcedureOwner, typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ProcedureName, typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ProcedureType, typeof(string));
            // The definition column is added last, and MapRowValues relies on that when it writes
            // to the final slot.
            if (Session.Options.IsSchemaOptionOn(CommonSchemaOptions.ShowProcedureDefinitions))
                m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ProcedureDefinition, typeof(string));
        }

        /// <summary>
        /// Restrictions 0 to 2 are read as qualifier, name and procedure type.
        /// </summary>
        internal override void InitializeCommand()
        {
            string procQualifier  = GetDefaultRestriction(0, CommonMetaDataColumnNames.ProcedureCatalog);
            string procName       = GetDefaultRestriction(1, CommonMetaDataColumnNames.ProcedureName);
            string procType       = GetDefaultRestriction(2, CommonMetaDataColumnNames.ProcedureType);
            // With no type restriction, both listings are prepared in a fixed order: stored
            // procedures in slot 0 and functions in slot 1, each on its own command from
            // m_connection.
            if (procType == null)
            {
                m_queries = new CommonCollectionQuery[2];
                CommonCollectionQuery query = new CommonCollectionQuery();
                this.m_queries[0] = query;
                query.Command = m_connection.CreateCommand();
                PsqlCommand command = (PsqlCommand) query.Command;
                command.IsLNASP = false;
                command.CommandText = c_sql_sp;
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("procQualifier", PsqlDbType.VarChar).Value = procQualifier;
                command.Parameters.Add("procName"     , PsqlDbType.VarChar).Value = procName;
                // The procedures listing takes a third procType argument, always sent as null; the
                // function listing has no such parameter.
                command.Parameters.Add("procType"     , PsqlDbType.VarChar).Value = null;

                CommonCollectionQuery query2 = new CommonCollectionQuery();
                this.m_queries[1] = query2;
                query2.Command = m_connection.CreateCommand();
                PsqlCommand command2 = (PsqlCommand) query2.Command;
                command2.IsLNASP = false;
                command2.CommandText = c_sql_udf;
                command2.CommandType = CommandType.StoredProcedure;
                command2.Parameters.Add("procQualifier", PsqlDbType.VarChar).Value = procQualifier;
                command2.Parameters.Add("procName"     , PsqlDbType.VarChar).Value = procName;
            }
            else if (procType.ToUpper() == "PROCEDURE")
            {
                // Type matching is case-insensitive through ToUpper, so "procedure" selects the
                // stored-procedure listing alone.
                CommonCollectionQuery query = CreateSingleQuery();
                PsqlCommand command = (PsqlCommand) query.Command;
                command.IsLNASP = false;
                command.CommandText = c_sql_sp;
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("procQualifier", PsqlDbType.VarChar).Value = procQualifier;
                command.Parameters.Add("procName"     , PsqlDbType.VarChar).Value = procName;
                command.Parameters.Add("procType"     , PsqlDbType.VarChar).Value = null;
            }
            else if (procType.ToUpper() == "FUNCTION")
            {
                // A FUNCTION restriction selects the function listing alone. Any other type value
                // prepares no query in this method.
                CommonCollectionQuery query = CreateSingleQuery();
                PsqlCommand command = (PsqlCommand) query.Command;
                command.IsLNASP = false;
                command.CommandText = c_sql_udf;
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("procQualifier", PsqlDbType.VarChar).Value = procQualifier;
                command.Parameters.Add("procName"     , PsqlDbType.VarChar).Value = procName;
            }
        }

        /// <summary>
        /// Row shape is decided by position: when column 3 reads "1", the row is read through the
        /// UDF column names, otherwise through the procedure column names.
        /// </summary>
        protected override void MapRowValues(object[] readerValues, 
                                             object[] mappedValues, 
                                             CommonCollectionQuery query)
        {
            if (readerValues[3].ToString() == "1")
            {
                // The qualifier is trimmed in both branches, while owner and name are copied as
                // they are.
                mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ProcedureCatalog)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.UDFQualifier)].ToString().Trim();
                mappedValues[m_schemaTable.Columns.IndexOf(PsqlMetaDataColumnNames.ProcedureOwner)]     = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.UDFOwner)];
                mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ProcedureName)]    = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.UDFName)];
                // ProcedureType is set to FUNCTION only when UDFType reads "1"; otherwise the slot
                // keeps its previous value.
                if (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.UDFType)].ToString() == "1")
                mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ProcedureType)]    = "FUNCTION";
            }
            else
            {
                mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ProcedureCatalog)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.ProcedureQualifier)].ToString().Trim();
                mappedValues[m_schemaTable.Columns.IndexOf(PsqlMetaDataColumnNames.ProcedureOwner)]     = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.ProcedureOwner)];
                mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ProcedureName)]    = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.ProcedureName)];
                // A trimmed type of "STORED PROCEDURE" becomes "PROCEDURE"; any other value leaves
                // the slot unset.
                if (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.ProcedureType)].ToString().Trim() == "STORED PROCEDURE")
                    mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ProcedureType)] = "PROCEDURE";
            }

            // This costs one extra call per row. psp_help_sp gets row positions 0 and 2 as
            // qualifier and name, and column 1 of its first result row goes into the last mapped
            // slot, the definition column added last.
            if (Session.Options.IsSchemaOptionOn(CommonSchemaOptions.ShowProcedureDefinitions))
            {
                PsqlCommand command = (PsqlCommand) query.Command.Connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "psp_help_sp";
                command.Parameters.Add("procQualifier", PsqlDbType.VarChar).Value = readerValues[0];
                command.Parameters.Add("procName", PsqlDbType.VarChar).Value = readerValues[2];
                System.Data.Common.DbDataReader dataReader = command.ExecuteReader();
                if (dataReader.Read())
                    mappedValues[mappedValues.Length - 1] = dataReader.GetValue(1);
                // With no result row, the definition slot is left as it was; the reader is closed
                // in both cases.
                dataReader.Close();
            }
        }
    }
}
