/*
 * Builds the foreign-keys schema collection from one call to the c_sql procedure.
 * InitializeCommand binds four caller restrictions: the primary-key catalog and table, then the
 * foreign-key catalog and table, with both owners null. MapRowValues copies each returned row into
 * the fourteen schema columns by name. Values pass through unconverted, so the schema table's
 * column types must accept what the procedure returns.
 */
using System;
using System.Data.Common;
using MiviTra.Common;

namespace Caldevan.Data.SqlClient
{
  internal sealed class PsqlForeignKeysCollection : PsqlMetaDataCollection
  {
    private const string c_sql =
"RPC_ForeignKeysSP1";

    protected override void AddSchemaTableColumns()
    {
      // MapRowValues locates each slot by name rather than by position, so each column added here
      // needs its own assignment there.
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.PkTableCatalog, typeof(string));
      m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.PkTableOwner, typeof(string));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.PkTableName, typeof(string));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.PkColumnName, typeof(string));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.FkTableCatalog, typeof(string));
      m_schemaTable.Columns.Add(PsqlMetaDataColumnNames.FkTableOwner, typeof(string));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.FkTableName, typeof(string));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.FkColumnName, typeof(string));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.Ordinal, typeof(Int32));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.UpdateRule, typeof(string));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.DeleteRule, typeof(string));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.PkName, typeof(string));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.FkName, typeof(string));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.Deferrability, typeof(String));
    }

    internal override void InitializeCommand()
    {
      // Restriction 1 is a primary-key table name and restriction 3 is a foreign-key table name;
      // with only index 1 set, the other three values are bound as null.
      string pkTableQualifier = GetDefaultRestriction(0, CommonMetaDataColumnNames.PkTableCatalog);
      string pkTableOwner = null;
      string pkTableName = GetDefaultRestriction(1, CommonMetaDataColumnNames.PkTableName);

      string fkTableQualifier = GetDefaultRestriction(2, CommonMetaDataColumnNames.FkTableCatalog);
      string fkTableOwner = null;
      string fkTableName = GetDefaultRestriction(3, CommonMetaDataColumnNames.FkTableName);

      CommonCollectionQuery query = CreateSingleQuery();
      PsqlCommand command = (PsqlCommand)query.Command;

      command.IsLNASP = true;

      command.CommandText = c_sql;

      // The parameter names differ from the schema column names, for example primaryTableName and
      // foreignTableOwnerName. These are the names bound on the command, so renaming a schema
      // column does not affect them.
      command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = pkTableQualifier;
      command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = pkTableOwner;
      command.Parameters.Add("primaryTableName", PsqlDbType.VarChar).Value = pkTableName;
      command.Parameters.Add("foreignTableQualifier", PsqlDbType.VarChar).Value = fkTableQualifier;
      command.Parameters.Add("foreignTableOwnerName", PsqlDbType.VarChar).Value = fkTableOwner;
      command.Parameters.Add("foreignTableName", PsqlDbType.VarChar).Value = fkTableName;
    }

    // Maps A Row Returned By The Catalog Procedure To
    // The Matching Collection Result Column Format
    protected override void MapRowValues(object[] readerValues, object[] mappedValues, CommonCollectionQuery query)
    {
      // Primary-key values come from reader columns named by PsqlMetaDataColumnNames in the PK
      // spelling, while the schema slots use CommonMetaDataColumnNames. The two owner slots are
      // the only schema columns named from PsqlMetaDataColumnNames.
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.PkTableCatalog)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.PKTableQualifier)];
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.PkTableName)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.PKTableName)];
      mappedValues[m_schemaTable.Columns.IndexOf(PsqlMetaDataColumnNames.PkTableOwner)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.PKTableOwner)];
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.PkColumnName)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.PKColumnName)];

      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.FkTableCatalog)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.FKTableQualifier)];
      mappedValues[m_schemaTable.Columns.IndexOf(PsqlMetaDataColumnNames.FkTableOwner)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.FKTableOwner)];
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.FkTableName)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.FKTableName)];
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.FkColumnName)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.FKColumnName)];
      // The reader's KeySeq value fills the Int32 Ordinal slot unchanged.
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.Ordinal)] = readerValues[m_dataReader.GetOrdinal(PsqlMetaDataColumnNames.KeySeq)];

      // From here on, the reader and schema names are the same CommonMetaDataColumnNames
      // constants, so these five columns must come back from the procedure under exactly those
      // names.
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.UpdateRule)] = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.UpdateRule)];
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.DeleteRule)] = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.DeleteRule)];

      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.PkName)] = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.PkName)];
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.FkName)] = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.FkName)];
      mappedValues[m_schemaTable.Columns.IndexOf(CommonMetaDataColumnNames.Deferrability)] = readerValues[m_dataReader.GetOrdinal(CommonMetaDataColumnNames.Deferrability)];
    }

  }
}
