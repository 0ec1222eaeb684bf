/*
 * Builds the column list for a schema request from RPC_ColumnsSP1, one output row per procedure
 * row, and fills in type details the procedure does not give directly. InitializeCommand sends
 * catalog, table and column restrictions. MapRowValues then finds each target slot by schema
 * column name and each source value by reader column name, so column order on either side does not
 * matter. From the native type name it derives, in this order, the provider type, the framework
 * type and the DB type, and the framework type then decides how precision is filled.
 */
using MiviTra.Common;
using Caldevan.Data.Common;
using System;


namespace Caldevan.Data.SqlClient
{
    internal sealed class PsqlVSColumnsCollection: PsqlMetaDataCollection
    {
        #region Configuration
        private const string c_sql = "RPC_ColumnsSP1";
        #endregion

        #region PsqlMetaDataCollection Implementation
        protected override void AddSchemaTableColumns()
        {
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Catalog, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Table, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Name, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Ordinal, typeof(int));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Nullable, typeof(bool));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.NativeDataType, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Length, typeof(int));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Precision, typeof(int));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.Scale, typeof(int));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.UserDataType, typeof(string));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.ProviderDataType, typeof(int));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.ProviderDbType, typeof(int));
            m_schemaTable.Columns.Add(CommonVSMetaDataColumnNames.FrameworkDataType, typeof(string));
        }

        internal override void InitializeCommand()
        {
            // Restriction positions are 0 for catalog, 1 for table name and 2 for column name.
            // Owner is always sent as null.
            string catalog = GetDefaultRestriction(0, PsqlMetaDataColumnNames.TableQualifier);
            string owner = null;
            string name = GetDefaultRestriction(1, CommonMetaDataColumnNames.TableName);
            string column = GetDefaultRestriction(2, CommonMetaDataColumnNames.ColumnName);

            // create and configure command
            CommonCollectionQuery query = CreateSingleQuery();
            PsqlCommand cmd = (PsqlCommand) query.Command;
            cmd.IsLNASP = true;
            cmd.CommandText = c_sql;
            cmd.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = catalog;
            cmd.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = owner;
            cmd.Parameters.Add("tableName", PsqlDbType.VarChar).Value = name;
            cmd.Parameters.Add("columnName", PsqlDbType.VarChar).Value = column;
        }

        protected override void MapRowValues(object[] readerValues, object[] mappedValues, CommonCollectionQuery query)
        {
            // Name fields are converted with ToString and trimmed, so a DBNull becomes an empty
            // string and padding from the procedure is removed. Ordinal, nullable and length below
            // are copied raw.
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Catalog)]      = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableQualifier)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Table)]        = (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.TableName)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Name)]         = (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.ColumnName)]).ToString().Trim();
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Ordinal)]      = (readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.OrdinalPosition)]);
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Nullable)]     = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Nullable)]);
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Length)]       = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Length)]);

            // The untrimmed type name feeds both output type-name columns and the type lookups
            // below.
            string nativeDataType = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TypeName)]).ToString();
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.NativeDataType)] = nativeDataType;
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.UserDataType)]   = nativeDataType;  // no concept of UDT exposed to us, so we'll just repeat the native type name

            // Get the PsqlDbType
            PsqlDbType providerDataType = PsqlMetaDataCollection.GetPsqlTypeFromNativeType(nativeDataType);
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.ProviderDataType)] = providerDataType;
            // Get the field type
            Type frameworkType = PsqlMetaDataCollection.GetFrameworkTypeFromNativeType(providerDataType);
            // The framework type is computed from the provider type, not from the name directly,
            // and it must be known before the precision decision below.
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.FrameworkDataType)] = frameworkType;
            // Get the Db type
            PsqlMetaType metaType = PsqlMetaType.GetMetaTypeForType(providerDataType);
            // DbType comes from the meta type looked up for the same provider type, so the three
            // derived type columns all follow from the one native type name.
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.ProviderDbType)] = metaType.DbType;

            // If the type is a string, precision is undefined, not 0
            object prec = null;
            // The procedure's precision is ignored for string-mapped types and for LONGVARBINARY,
            // and 0 is written instead. For example, a native type of LONGVARBINARY gets precision
            // 0 whatever the procedure returned.
            if (frameworkType == typeof(string) || nativeDataType == "LONGVARBINARY")
            {
                prec = 0;
            }
            else
            {
                // Other types take the procedure's precision, with DBNull replaced by 0 so that
                // DBNull is not written to the int column.
                prec = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Precision)];
                // If the field is null then assume 0 as the precision
                if (prec == DBNull.Value) { prec = 0; }
            }
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Precision)]    = prec;

            // Scale is taken for every type, including strings, and a DBNull scale is written as
            // 0.
            object scale = (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Scale)]);
            if (scale == System.DBNull.Value) { scale = 0; }
            mappedValues[m_schemaTable.Columns.IndexOf(CommonVSMetaDataColumnNames.Scale)]        = scale;
        }
        #endregion
    }
}
