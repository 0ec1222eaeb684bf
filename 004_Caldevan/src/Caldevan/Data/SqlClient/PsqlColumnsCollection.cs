/*
 * Builds the columns schema collection from one call to the c_sql catalog procedure.
 * AddSchemaTableColumns fixes the result shape, InitializeCommand binds restrictions 0 to 2 as the
 * qualifier, table name and column name, and MapRowValues turns each reader row into that shape by
 * looking up both sides by column name. Native type text from the procedure is resolved through
 * the base-class helpers into a provider type, a framework type and a generic DbType. The
 * framework type decides whether the length values are kept.
 */
using System;
using System.Data;
using MiviTra.Common;

namespace Caldevan.Data.SqlClient
{
  internal sealed class PsqlColumnsCollection : PsqlMetaDataCollection
  {
    private const string c_sql =
"RPC_ColumnsSP1";

    protected override void AddSchemaTableColumns()
    {
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.TableCatalog, typeof(string));

      m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.TableOwner, typeof(string));

      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.TableName, typeof(string));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ColumnName, typeof(string));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.OrdinalPosition, typeof(Int32));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ColumnHasDefault, typeof(bool));
      // MapRowValues checks the same option before writing ColumnDefault, and the two checks must
      // agree: IndexOf returns -1 for a column that was not added, and writing at index -1 throws.
      if (Session.Options.IsSchemaOptionOn(CommonSchemaOptions.ShowColumnDefaults))
      {
        m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ColumnDefault, typeof(string));
      }
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.IsNullable, typeof(bool));

      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.CharacterMaximumLength, typeof(Int32));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.CharacterOctetLength, typeof(Int32));

      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.NumericPrecision, typeof(Int32));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.NumericPrecisionRadix, typeof(Int16));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.NumericScale, typeof(Int16));

      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.DataType, typeof(object));    // FrameworkType
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ProviderGenericType, typeof(Int32));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.ProviderDefinedType, typeof(Int32));   // ProviderType
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.NativeDataType, typeof(string));
    }

    internal override void InitializeCommand()
    {
      // An unset restriction comes back as null and is bound as a null parameter value. The owner
      // is always null, and the second argument to GetDefaultRestriction does not change the
      // result.
      string tableQualifier = GetDefaultRestriction(0, PsqlMetaDataColumnNames.TableQualifier);
      string tableOwner = null;
      string tableName = GetDefaultRestriction(1, CommonMetaDataColumnNames.TableName);
      string columnName = GetDefaultRestriction(2, CommonMetaDataColumnNames.ColumnName);

      CommonCollectionQuery query = CreateSingleQuery();
      PsqlCommand command = (PsqlCommand)query.Command;

      command.IsLNASP = true;

      command.CommandText = c_sql;

      command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = tableQualifier;
      command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = tableOwner;
      command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = tableName;
      command.Parameters.Add("columnName", PsqlDbType.VarChar).Value = columnName;
    }

    // Maps A Row Returned By The Catalog Procedure To
    // The Matching Collection Result Column Format
    protected override void MapRowValues(object[] readerValues, object[] mappedValues, CommonCollectionQuery query)
    {
      // Each target slot is found by name in the schema table and each source value by name in the
      // reader. The order of the procedure's columns therefore does not matter, but every name
      // used here must exist in its result.
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.TableCatalog)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TableQualifier)];
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.TableName)] = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.TableName)];
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ColumnName)] = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.ColumnName)];
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.OrdinalPosition)] = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.OrdinalPosition)];
      if (Session.Options.IsSchemaOptionOn(CommonSchemaOptions.ShowColumnDefaults))
      {
        mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ColumnDefault)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.ColumnDef)];
      }

      // A default counts only when the procedure returns a value other than null or the text
      // "NULL". A DBNull value counts as having no default. The strings "TRUE" and "FALSE" rely
      // on the column's bool type to convert them.
      if (readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.ColumnDef)] != null && !Convert.IsDBNull(readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.ColumnDef)]) && readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.ColumnDef)].ToString() != "NULL")
      {
        mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ColumnHasDefault)] = "TRUE";
      }
      else
      {
        mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ColumnHasDefault)] = "FALSE";
      }

      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.IsNullable)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Nullable)];

      // Precision, radix and scale are copied as returned, whatever the type; only the length pair
      // further down depends on the framework type.
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.NumericPrecision)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Precision)];
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.NumericPrecisionRadix)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Radix)];
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.NumericScale)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Scale)];

      // A DBNull type name becomes the empty string here. Enum.Parse rejects it, so
      // GetPsqlTypeFromNativeType falls back to VarChar and the row is treated as a string column.
      string nativeType = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.TypeName)].ToString();
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.NativeDataType)] = nativeType;
      PsqlDbType providerType = GetPsqlTypeFromNativeType(nativeType);
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ProviderDefinedType)] = providerType;
      // Example: "INTEGER" parses to PsqlDbType.Integer and maps to int. "UNIQUEIDENTIFIER" maps
      // to Guid and then to byte[]. An unknown name such as "XYZ" falls back to VarChar and
      // string.
      Type frameworkType = GetFrameworkTypeFromNativeType(providerType);
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.DataType)] = frameworkType;

      // The generic type is the DbType that PsqlMetaType reports for the provider type, and it is
      // stored in an Int32 column.
      PsqlMetaType psqlMetaType = PsqlMetaType.GetMetaTypeForType(providerType);
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.ProviderGenericType)] = psqlMetaType.DbType;

      // Only string and byte[] columns keep the procedure's length and octet-length values. A Guid
      // column, which maps to byte[], keeps them, while an INTEGER column gets null in both.
      if (frameworkType == typeof(string) || frameworkType == typeof(Byte[]))
      {
        mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.CharacterMaximumLength)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.Length)];
        mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.CharacterOctetLength)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.CharOctetLength)];
      }
      else
      {
        mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.CharacterMaximumLength)] = null;
        mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.CharacterOctetLength)] = null;
      }
    }

  }
}
