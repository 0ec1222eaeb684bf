using Caldevan.Data.SqlClient;
using System;
using System.Data;
using System.Data.Common;

using MiviTra.Common;

namespace Caldevan.Data.SqlClient
{
  /// <summary>
  /// Class for commandbuilder use in generating insert, update, and delete
  /// commands from dynamic SQL statements.  Using a dataset as a wrapper for
  /// a select or index request (get*Where) commands.
  /// </summary>
  internal class PsqlCommandBuilderImpl : CommonCommandBuilderImpl
  {
    internal const string footprint= "$Revision:   1.0  $";
    #region .ctor's
    /// <summary>
    /// Default constructor.
    /// </summary>
    internal PsqlCommandBuilderImpl()
    {

    }

    /// <summary>
    /// Constructor that takes a PsqlDataAdapter.
    /// </summary>
    /// <param name="adapter">data adapter containing a select statement</param>
    internal PsqlCommandBuilderImpl(PsqlDataAdapter adapter)
    {
      m_adapter= adapter;
      addEventHandlers();
    }
    #endregion

    #region properties
    internal new PsqlDataAdapter DataAdapter
    {
      get
      {
        return (PsqlDataAdapter)m_adapter;
      }
      set
      {
        base.DataAdapter= value;
      }
    }
    #endregion // properties

    #region reusable methods

    protected override IDbDataParameter createParameter(int paramNumber, DataRow schemaRow, DataRowVersion version)
    {
      PsqlParameter p;
      string paramName;
      PsqlDbType providerType;
      // Parameters are named "P" plus the number, for example "P3".
      paramName= "P" + paramNumber;
      providerType= getProviderType(schemaRow);
      int size;
      string BaseColumnName;

      {
        // ColumnSize is unboxed as int, so the schema row must hold an Int32 there.
        size= ((int)schemaRow["ColumnSize"]);
        BaseColumnName= schemaRow["BaseColumnName"].ToString();
        p= new PsqlParameter(paramName, providerType, size, BaseColumnName);
      }
      p.SourceVersion= version;
      return p;
    }

    protected override void addEventHandlers()
    {
      if (DataAdapter == null)
        return;

      // The adapter is pointed at this builder because the static handlers find the builder
      // through the sender's CommandBuilder.
      DataAdapter.RowUpdating+= new PsqlRowUpdatingEventHandler(OnRowUpdating);
      DataAdapter.RowUpdated+= new PsqlRowUpdatedEventHandler(OnRowUpdated);

      // MDAC 52545 - set our commandbuilder as the builder for the Adapter
      DataAdapter.CommandBuilder= this;
    }

    protected override void removeEventHandlers()
    {
      if (DataAdapter == null)
        return;

      // MDAC 52545 - un-set our commandbuilder as the builder for the Adapter
      DataAdapter.CommandBuilder= null;

      DataAdapter.RowUpdating-= new PsqlRowUpdatingEventHandler(OnRowUpdating);
      DataAdapter.RowUpdated-= new PsqlRowUpdatedEventHandler(OnRowUpdated);
    }

    internal static void OnRowUpdating(
      object sender,
      PsqlRowUpdatingEventArgs args)
    {
      // MDAC 62728
      if (args == null)
      {
        throw CEM.createGeneric(typeof(ArgumentNullException));
      }
      PsqlCommandBuilderImpl thisPointer;
      PsqlDataAdapter adapter= (PsqlDataAdapter)sender;
      // The sender must be a PsqlDataAdapter whose CommandBuilder is set. Otherwise the cast or
      // call fails.
      thisPointer= adapter.CommandBuilder;
      thisPointer.updateRow(args);
    }

    internal static void OnRowUpdated(
      Object sender,
      PsqlRowUpdatedEventArgs args)
    {
      // MDAC 62728
      if (args == null)
      {
        throw CEM.createGeneric(typeof(ArgumentNullException));
      }
      PsqlCommandBuilderImpl thisPointer;
      PsqlDataAdapter adapter= (PsqlDataAdapter)sender;
      thisPointer= adapter.CommandBuilder;
      thisPointer.updatedRow(args);
    }

    /// <summary>
    /// Method to copy values returned from the server back into the row
    /// after an insert performed by the generated InsertCommand.
    /// </summary>
    private void updatedRow(PsqlRowUpdatedEventArgs args)
    {
      // Only rows written by this builder's own InsertCommand are processed. Updates, deletes and
      // user-supplied commands are left alone.
      if (StatementType.Insert != args.StatementType)
      {
        // only support insert statements
        return;
      }
      try
      {
        // If there is an InsertCommand
        if ((0 == args.Status) && (null != args.Command))
        {
          IDbCommand icmd;
          icmd= m_insertCommand;
          if (icmd != args.Command)
          {
            // only support insert statements
            return;
          }
          IDataParameterCollection parameters= icmd.Parameters;
          parameterOutput(parameters, args);
        }
      }
      catch (Exception ex)
      {
        // Failures are recorded on the event args instead of thrown, leaving the adapter's
        // ContinueUpdateOnError handling to decide.
        args.Status= UpdateStatus.ErrorsOccurred;
        args.Errors= ex;
      }
    }

    /// <summary>
    /// Method to handle actually setting the parameter values
    /// in the original DataRow.
    /// </summary>
    private void parameterOutput(
      IDataParameterCollection parameters,
      PsqlRowUpdatedEventArgs args)
    {
      DataRow row= args.Row;
      DataTableMapping map= args.TableMapping;

      // Mapping these parameter from server back to DataRow in DataTable.

      MissingMappingAction missingMapping=
        (((IDataAdapter)m_adapter).MissingMappingAction == MissingMappingAction.Passthrough) ?
          MissingMappingAction.Passthrough : MissingMappingAction.Error;
      int count= parameters.Count; // ParameterCollection

      // For each parameter we got back from the server
      for (int i= 0; i < count; i++)
      {
        IDataParameter parameter= (IDataParameter)parameters[i];
        // Check for a return value parameter
        if (ParameterDirection.ReturnValue == parameter.Direction)
        {
          DataColumnMapping columnMapping= null; // column mapping
          DataColumn dataColumn= null; // data column

          columnMapping= map.GetColumnMappingBySchemaAction(parameter.SourceColumn, missingMapping);
          if (null != columnMapping)
          {
            // A mapped column that is absent from the table raises, because the schema action is
            // Error.
            dataColumn= columnMapping.GetDataColumnBySchemaAction(row.Table, null, MissingSchemaAction.Error);
            if (null != dataColumn)
              row[dataColumn]= parameter.Value;
          }
        }
      } // for each parameter
    }

    #endregion

    #region overrides

    /// <summary>
    /// Checks if a given column in the DataRow is Searchable.
    /// </summary>
    /// <param name="row">row to check for searchablitity</param>
    protected override bool isColumnSearchable(DataRow row)
    {
      PsqlDbType providerType= getProviderType(row);

      switch (providerType)
      {
        // Binary and long types are not searchable, so they are left out of generated WHERE
        // clauses.
        case PsqlDbType.Binary:
        case PsqlDbType.LongVarBinary:
        case PsqlDbType.LongVarChar:
          return false;
      }
      return true;
    }

    /// <summary>
    /// Generates an INSERT command based off the specified schema.
    /// </summary>
    /// <param name="closeConnection">whether the connection is closed afterwards</param>
    protected override void generateInsertCommand(bool closeConnection)
    {
      base.generateInsertCommand(closeConnection);

      foreach (DataRow row in m_schemaInfo.Rows)
      {
        if(isColumnIdentity(row))
        {
          break;
        }
      }
    }
    #endregion

    #region utility methods

    private static PsqlDbType getProviderType(DataRow row)
    {
      // ProviderType must hold a boxed value that unboxes to PsqlDbType.
      return (PsqlDbType)row["ProviderType"];
    }

    #endregion
  }
}
