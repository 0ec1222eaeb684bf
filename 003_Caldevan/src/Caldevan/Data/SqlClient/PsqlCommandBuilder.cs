/*
 * Adapts the framework's DbCommandBuilder, which generates insert, update and delete commands for
 * a PsqlDataAdapter, to this provider. It quotes identifiers with double quotes, writes every
 * parameter marker as a positional "?", names generated parameters "P" plus the ordinal, and
 * narrows the generated commands to PsqlCommand. Assigning DataAdapter makes the base class call
 * SetRowUpdatingHandler, which subscribes to or unsubscribes from the adapter's RowUpdating event.
 * Each event is then forwarded to the base handler that supplies the generated commands.
 * GetSchemaTable keeps the most recent schema table so IsSchemaFlagSet can read its columns.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;

namespace Caldevan.Data.SqlClient
{
/// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/class[@name="PsqlCommandBuilder"]/overview/*'/>
public sealed class PsqlCommandBuilder : DbCommandBuilder
  {
  internal const string RevisionTag = "$Revision$";

  private bool           allowUpdateWithoutKey;
  private DataTable      schemaTable;

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/class[@name="PsqlCommandBuilder"]/construct[@name="1"]/*'/>
  public PsqlCommandBuilder() 
    : base() 
    {
    // The quote characters match what QuoteIdentifier and UnquoteIdentifier below produce and
    // accept.
    QuotePrefix = QuoteSuffix = "\"";
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/class[@name="PsqlCommandBuilder"]/construct[@name="2"]/*'/>
  public PsqlCommandBuilder(PsqlDataAdapter adapter) 
    : base() 
    {
    QuotePrefix = QuoteSuffix = "\"";
    // This is set after the quote characters. The base setter calls SetRowUpdatingHandler, which
    // subscribes this builder to the adapter's RowUpdating event.
    DataAdapter = adapter;
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/prop[@name="DataAdapter"]/*'/>
  new public PsqlDataAdapter DataAdapter 
    {
    get { 
      // The as cast yields null if the base holds an adapter of another type.
      return base.DataAdapter as PsqlDataAdapter; 
      }

    set { 
      base.DataAdapter = value; 
      }
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/method[@name="QuoteIdentifier"]/*'/>
  override public string QuoteIdentifier(string unquotedIdentifier)
    {
    if (unquotedIdentifier == null)
      throw DataAccess.Common.ErrorFactory.ArgumentNull();

    StringBuilder builder = new StringBuilder();
    builder.Append("\"");
    // Embedded quotes are doubled, so a"b becomes "a""b". An empty name becomes two quote
    // characters.
    builder.Append(unquotedIdentifier.Replace("\"", "\"\""));
    builder.Append("\"");
    return builder.ToString();
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/method[@name="UnquoteIdentifier"]/*'/>
  override public string UnquoteIdentifier(string quotedIdentifier)
    {
    if (quotedIdentifier == null)
      throw DataAccess.Common.ErrorFactory.ArgumentNull();

    // The identifier needs at least its two surrounding quotes. For example, "a""b" becomes a"b,
    // the inverse of QuoteIdentifier. A lone quote character or an unquoted name throws
    // ArgumentInvalid.
    if (quotedIdentifier.Length < 2 || quotedIdentifier[0] != '\"' ||
        quotedIdentifier[quotedIdentifier.Length - 1] != '\"')
      throw DataAccess.Common.ErrorFactory.ArgumentInvalid();

    return quotedIdentifier.Substring(1, quotedIdentifier.Length - 2).Replace("\"\"", "\"");
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/method[@name="GetDeleteCommand"]/*'/>
  new public PsqlCommand GetDeleteCommand()
    {
    return (PsqlCommand) base.GetDeleteCommand();
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/method[@name="GetDeleteCommand"]/*'/>
  new public PsqlCommand GetDeleteCommand(bool useColumnsForParameterNames)
    {
    return (PsqlCommand) base.GetDeleteCommand(useColumnsForParameterNames);
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/method[@name="GetInsertCommand"]/*'/>
  new public PsqlCommand GetInsertCommand()
    {
    return (PsqlCommand) base.GetInsertCommand();
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/method[@name="GetInsertCommand"]/*'/>
  new public PsqlCommand GetInsertCommand(bool useColumnsForParameterNames)
    {
    return (PsqlCommand) base.GetInsertCommand(useColumnsForParameterNames);
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/method[@name="GetUpdateCommand"]/*'/>
  new public PsqlCommand GetUpdateCommand()
    {
    return (PsqlCommand) base.GetUpdateCommand();
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/method[@name="GetUpdateCommand"]/*'/>
  new public PsqlCommand GetUpdateCommand(bool useColumnsForParameterNames)
    {
    return (PsqlCommand) base.GetUpdateCommand(useColumnsForParameterNames);
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/prop[@name="AllowUpdateWithoutKey"]/*'/>
  [Obsolete("Key column is required")]
  public bool AllowUpdateWithoutKey 
    {
    get {
      return allowUpdateWithoutKey; 
      }

    set {
      allowUpdateWithoutKey = value;
      }
    }
    
  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/method[@name="GetParameterName2"]/*'/>
  override protected string GetParameterName(int parameterOrdinal)
    {
    // Ordinal 3 gives "P3". The number is formatted with the current culture.
    return "P" + parameterOrdinal.ToString(CultureInfo.CurrentCulture);
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/method[@name="GetParameterName1"]/*'/>
  override protected string GetParameterName(string parameterName)
    {
    return parameterName;
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/method[@name="GetParameterPlaceholder"]/*'/>
  override protected string GetParameterPlaceholder(int parameterOrdinal)
    {
    // Every marker is the same "?", carrying no name or ordinal, so only their position ties
    // markers to parameters.
    return "?";
    }

  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/method[@name="SetRowUpdatingHandler"]/*'/>
  override protected  void SetRowUpdatingHandler(DbDataAdapter adapter)
    {
    // The base DataAdapter setter calls this for the outgoing adapter while it is still current,
    // and for the incoming one before it becomes current. Comparing with base.DataAdapter tells
    // the two apart, so the handler is removed from the old adapter and added to the new one. The
    // cast throws if the adapter is not a PsqlDataAdapter.
    if (adapter == base.DataAdapter) 
      ((PsqlDataAdapter) adapter).RowUpdating -= new PsqlRowUpdatingEventHandler(PsqlRowUpdatingHandler);
    else 
      ((PsqlDataAdapter) adapter).RowUpdating += new PsqlRowUpdatingEventHandler(PsqlRowUpdatingHandler);
    }


  /// <include file='Common/TalraRa/DataAccess/Client/CsPsqlCommandBuilder.xml' path='docs/method[@name="GetSchemaTable"]/*'/>
  override protected DataTable GetSchemaTable(DbCommand srcCommand)
    {
    // The table is cached for IsSchemaFlagSet, which reads columns from the most recent schema
    // table.
    this.schemaTable = base.GetSchemaTable(srcCommand);
    return schemaTable;
    }

  private void PsqlRowUpdatingHandler(object sender, PsqlRowUpdatingEventArgs rowUpdatingEvent)
    {
    // This is a typed wrapper; the base handler does the work for each row.
    base.RowUpdatingHandler(rowUpdatingEvent);
    }
 
  override protected DbCommand InitializeCommand(DbCommand command)
    {
    DbCommand baseCommand = base.InitializeCommand(command);
    // A reused command may still hold parameters from an earlier build. Clearing them leaves it
    // empty for the parameters the base adds next.
    baseCommand.Parameters.Clear();
    return baseCommand;
    }

  private bool IsSchemaFlagSet(DataRow dataRow, string keyName)
    {
    // schemaTable stays null until GetSchemaTable has run. A DBNull flag counts as false, just as
    // a stored false does.
    DataColumn dataColumn = schemaTable.Columns[keyName];
    if (!dataRow.IsNull(dataColumn))
      {
      bool keyValue = (bool) dataRow[dataColumn];
      if (keyValue == true)
        return true;
      }

    return false;
    }

  private void UpdateReturningParameters(IDataParameterCollection parameters, PsqlRowUpdatedEventArgs rowEvent) 
    {
    DataRow dataRow = rowEvent.Row;
    DataTableMapping mapping = rowEvent.TableMapping;
    // Passthrough is kept as is, while Ignore and Error both become Error, so an unmapped source
    // column throws.
    MissingMappingAction missMapping = (DataAdapter.MissingMappingAction == MissingMappingAction.Passthrough) ? MissingMappingAction.Passthrough : MissingMappingAction.Error;
    int count = parameters.Count;
    for (int i = 0; i < count; i++) 
      {
      IDataParameter currentParameter = (IDataParameter) parameters[i];
      // Only ReturnValue parameters are copied back into the row. Each one goes through the table
      // mapping to its DataColumn, and a missing column throws because of
      // MissingSchemaAction.Error.
      if (ParameterDirection.ReturnValue == currentParameter.Direction) 
        {
        DataColumnMapping columnMapping = null;
        DataColumn dataColumn = null;

        columnMapping = mapping.GetColumnMappingBySchemaAction(currentParameter.SourceColumn, missMapping);
        if (columnMapping != null)
          {
          dataColumn = columnMapping.GetDataColumnBySchemaAction(dataRow.Table, null, MissingSchemaAction.Error);
          if (dataColumn != null) 
            dataRow[dataColumn] = currentParameter.Value;
          }
        }
      }
    }
  } // class PsqlCommandBuilder
} // namespace Caldevan.Data.SqlClient
