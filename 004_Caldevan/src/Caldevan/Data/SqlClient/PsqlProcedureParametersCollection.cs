/*
 * Builds the procedure parameter metadata collection from a single procedure-columns call filtered
 * by procedure qualifier and name. Two schema options shape the output: FixParameterDirections
 * adds a parameter type column and ShowParameterDefaults adds a definition column. MapRowValues
 * checks the same options before writing those columns, so the table layout and the mapping stay
 * in step. Besides copying reader values by name, MapRowValues derives the provider type,
 * framework type and generic DbType from each parameter's native type name.
 */
using System;
using System.Data;
using MiviTra.Common;
using System.Transactions;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Summary description for PsqlProcedureParametersCollection.
    /// </summary>
    internal sealed class PsqlProcedureParametersCollection : PsqlMetaDataCollection
    {
        private const string c_sql = "RPC_ProcedureColumnsSP1";

        protected override void AddSchemaTableColumns()
        {
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ProcedureCatalog, typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ProcedureName, typeof(string));
            m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.ProcedureColumnName, typeof(string));
            // Added only with FixParameterDirections on. MapRowValues fills this column under the
            // same check, since IndexOf would not find it otherwise.
            if (Session.Options.IsSchemaOptionOn(CommonSchemaOptions.FixParameterDirections))
                m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.ProcedureColumnType, typeof(string));

            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.NumericPrecision, typeof(int));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.CharacterMaximumLength, typeof(int));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.NumericScale, typeof(int));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.NumericPrecisionRadix, typeof(int));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.IsNullable, typeof(bool));
            // Added only with ShowParameterDefaults on, and written by MapRowValues under the same
            // test.
            if (Session.Options.IsSchemaOptionOn(CommonSchemaOptions.ShowParameterDefaults))
                m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.ProcedureColumnDefinition, typeof(string));

            // DateTimeSub and DataType are typed object, so they hold whatever the mapping puts
            // there, including a Type instance for DataType.
            m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.DateTimeSub, typeof(object));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.CharacterOctetLength, typeof(int));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.OrdinalPosition, typeof(int));
            m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.Nullable, typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.DataType, typeof(object));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.NativeDataType, typeof(string));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ProviderGenericType, typeof(int));
            m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ProviderDefinedType, typeof(int));
        }

        /// <summary>
        /// Restriction 0 is the procedure qualifier and restriction 1 the procedure name; owner and
        /// column name are always sent as null.
        /// </summary>
        internal override void InitializeCommand()
        {
            string procQualifier = GetDefaultRestriction(0, CommonMetaDataColumnNames.ProcedureCatalog);
            string procOwner     = null;
            string procName      = GetDefaultRestriction(1, CommonMetaDataColumnNames.ProcedureName);
            string colName       = null;


            CommonCollectionQuery query = CreateSingleQuery();
            PsqlCommand command = (PsqlCommand) query.Command;
            command.IsLNASP = true;
            command.CommandText = c_sql;
            command.Parameters.Add("procQualifier", PsqlDbType.VarChar).Value = procQualifier;
            command.Parameters.Add("procOwner"    , PsqlDbType.VarChar).Value = procOwner;
            command.Parameters.Add("procName"     , PsqlDbType.VarChar).Value = procName;
            command.Parameters.Add("colName"      , PsqlDbType.VarChar).Value      = colName;
        }

        protected override void MapRowValues(object[] readerValues, 
                                             object[] mappedValues, 
                                             CommonCollectionQuery query)
        {
            // Targets are found by schema column name and sources by reader column name. The
            // catalog comes from the reader's procedure qualifier and the parameter name from its
            // column name.
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ProcedureCatalog)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.ProcedureQualifier)];
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ProcedureName)]    = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.ProcedureName)];
            mappedValues[m_schemaTable.Columns.IndexOf(PsqlMetaDataColumnNames.ProcedureColumnName)] = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.ColumnName)];
            // ColumnType is read only when the matching output column was added.
            if (Session.Options.IsSchemaOptionOn(CommonSchemaOptions.FixParameterDirections))
                mappedValues[m_schemaTable.Columns.IndexOf(PsqlMetaDataColumnNames.ProcedureColumnType)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.ColumnType)];

            // Precision, length, scale and radix are renamed into the common numeric and character
            // columns.
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.NumericPrecision)]           = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Precision)];
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.CharacterMaximumLength)]      = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Length)];
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.NumericScale)]                = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Scale)];
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.NumericPrecisionRadix)]        = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Radix)];
            // The two nullability columns are crossed: IsNullable takes the reader's Nullable
            // value, and Nullable takes the reader's IsNullable value.
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.IsNullable)]                  = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Nullable)];
            if (Session.Options.IsSchemaOptionOn(CommonSchemaOptions.ShowParameterDefaults))
                mappedValues[m_schemaTable.Columns.IndexOf(PsqlMetaDataColumnNames.ProcedureColumnDefinition)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.ColumnDef)];

            mappedValues[m_schemaTable.Columns.IndexOf(PsqlMetaDataColumnNames.DateTimeSub)]                   = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.DateTimeSub)];
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.CharacterOctetLength)]        = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.CharOctetLength)];
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.OrdinalPosition)]             = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.OrdinalPosition)];
            mappedValues[m_schemaTable.Columns.IndexOf(PsqlMetaDataColumnNames.Nullable)]                      = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.IsNullable)];
            // The native type name is kept as text in NativeDataType and drives the three derived
            // values that follow.
            String dataType = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TypeName)].ToString();
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.NativeDataType)]              = dataType;;
            // The chain runs from native name to PsqlDbType, stored in ProviderDefinedType. That
            // PsqlDbType then gives a framework Type for DataType and a PsqlMetaType whose DbType
            // fills ProviderGenericType.
            PsqlDbType dbType                                                                  = GetPsqlTypeFromNativeType(dataType);
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ProviderDefinedType)]         = dbType;
            Type frameworkType                                                                 = GetFrameworkTypeFromNativeType(dbType);
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.DataType)]                    = frameworkType;
            PsqlMetaType metaType                                                              = PsqlMetaType.GetMetaTypeForType(dbType);
            mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ProviderGenericType)]         = metaType.DbType;;
        }
    }
}
