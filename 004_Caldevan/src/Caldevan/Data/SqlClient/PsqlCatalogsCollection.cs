/*
 * Defines the catalog collection: its schema table holds catalog, name and type columns, plus a
 * description column only while the ShowViewDefinitions option is on, and its single query runs
 * the c_sql text with four VarChar parameters added in a fixed order.
 */
using MiviTra.Common;

namespace Caldevan.Data.SqlClient
{
  internal sealed class PsqlCatalogsCollection : PsqlMetaDataCollection
  {
    private const string c_sql =
"internalLNAsp#RPC_TablesSP1#{0}#{1}#{2}#{3}";

    protected override void AddSchemaTableColumns()
    {
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.TableCatalog, typeof(string));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.TableName, typeof(string));
      m_schemaTable.Columns.Add(CommonMetaDataColumnNames.TableType, typeof(string));

      if (Session.Options.IsSchemaOptionOn(CommonSchemaOptions.ShowViewDefinitions))
      {
        m_schemaTable.Columns.Add(CommonMetaDataColumnNames.Description, typeof(string));
      }
    }

    internal override void InitializeCommand()
    {
      // The qualifier is the wildcard "%" and the other three values are null; no caller
      // restriction is read, so each call binds the same four values.
      string tableQualifier = "%";
      string tableOwner = null;
      string tableName = (null);
      string tableType = null;

      CommonCollectionQuery query = CreateSingleQuery();
      PsqlCommand command = (PsqlCommand)query.Command;

      command.ParameterMode = CommonParameterMode.ANSI;
      command.IsLNASP = true;

      command.CommandText = c_sql;

      command.Parameters.Add("tableQualifier", PsqlDbType.VarChar).Value = tableQualifier;
      command.Parameters.Add("tableOwner", PsqlDbType.VarChar).Value = tableOwner;
      command.Parameters.Add("tableName", PsqlDbType.VarChar).Value = tableName;
      command.Parameters.Add("tableType", PsqlDbType.VarChar).Value = tableType;
    }

  }
}
