using System;
using System.Data;
using System.IO;
using System.Text;

using MiviTra.Common;

using Caldevan.Data.SqlClient.Lna;

namespace Caldevan.Data.SqlClient
{
  /// <summary>
  /// <para>
  /// Provider-specific implementation of the Command object.
  /// </para>
  /// </summary>
  internal class PsqlCommandImpl : CommonCommandImpl
  {
    internal const string footprint= "$Revision:   1.35  $";

    /// <summary>
    /// The owning command. Its CommandText is swapped for a split piece, a "select * from" form or
    /// a "call" form during execute, and put back at the end.
    /// </summary>
    private PsqlCommand m_command= null;

		//Added for array binding functionality
		private PsqlRowStatus[] rowStatus = null;
    //stateless mode
    private String[] multstate=null;
    //count of parameters in each state
    private int [] eatparms = null;
    //state counter
    private int numstat=0;

    private int m_rowsAffected= 0;
    private PsqlPreparedInfo m_preparedInfo= null;
    //for server side prepared statements
    private int nosplit=0;

    //for server side prepared statements - number of parameters consumed (only increments up to point of marker)
    private int eatnum=0;

    /// <summary>
    /// Constructor
    /// </summary>
    internal PsqlCommandImpl(PsqlCommand command)
    {
      m_command= command;
      m_useBatchEmulation= true;
    }

    /// <summary>
    /// Get the PsqlCommand
    /// </summary>
    internal PsqlCommand Command { get { return m_command; } }

    /// <summary>
    /// Dropping the prepared info makes the next execute close the connection's cached result and
    /// statement, then allocate a new statement and prepare again.
    /// </summary>
    internal  void clearsavedstatment()
    {
        m_preparedInfo =null;
    }


    /// <summary>
    /// <para>
    /// This method will free any results immediately that are currently
    /// active, and disable any sort of listening or parsing of results.
    /// </para>
    /// </summary>
    protected override void doCancel()
    {
      // The open reader is flagged before the connection-level cancel so that it stops consuming
      // results.
      PsqlDataReaderImpl drImpl= (PsqlDataReaderImpl)OpenReader;
      if (null != drImpl)
        drImpl.UserRequestCancel= true;
      ConnectionImpl.CancelExecute();
    }

    /// <summary>
    /// <para>
    /// This method creates a new instance of a PsqlParameter object.
    /// </para>
    /// </summary>
    protected override IDbDataParameter doCreateParameter()
    {
      return new PsqlParameter();
    }

    /// <summary>
    /// <para>
    /// Executes a statement that does not return results, typcially an
    /// INSERT, UPDATE, or DELETE.
    /// </para>
    /// </summary>
    /// <returns>the number of rows affected</returns>
    protected override int doExecuteNonQuery()
    {
      try
      {
        // A prepared statement is reused only for the same text and command type. Otherwise the
        // parameter info and description sets are replaced with empty ones, so bindings from the
        // earlier statement are not sent.
        if (m_preparedInfo != null && !m_preparedInfo.IsSameCommand(m_commandText, m_commandType))
        {
          m_preparedInfo = null;
          Parameters.pis = null;
          Parameters.pis = new Lna.ParamInfoSet();
          Parameters.pds = null;
          Parameters.pds = new Lna.ParamDescSet();
        }

	    // The cached result and the statement belong to the connection, not this command.
	    // Replacing them here discards pending results of any other command on the same
	    // connection.
	    if ( m_preparedInfo == null )
	    {
            if (m_command.Connection.ConnectionImpl.m_cache != null)
            {
                m_command.Connection.ConnectionImpl.m_cache.Close();
                m_command.Connection.ConnectionImpl.m_cache = null;
            }
            if (m_command.Connection.ConnectionImpl.m_stmt != null)
            {
                m_command.Connection.ConnectionImpl.m_stmt.Close();
                m_command.Connection.ConnectionImpl.m_stmt = null;
            }
            // If allocation fails, one reconnect is tried and allocation is repeated once. If the
            // reconnect fails, the original exception is rethrown.
            try
            {
                m_command.Connection.ConnectionImpl.m_stmt = m_command.Connection.ConnectionImpl.m_conn.AllocStmt();
            }
            catch (Exception)
            {
                if (ConnectionImpl.Reconnect())
                    m_command.Connection.ConnectionImpl.m_stmt = m_command.Connection.ConnectionImpl.m_conn.AllocStmt();
                else
                    throw;
            }
        }

        // This first pass only splits the text and counts markers. It sets nosplit and returns
        // without contacting the server.
        this.execute(true , 0, false);

        if (nosplit == 1)
        {
            this.execute(false,  0, false);
        }
        else
        {
            // Each piece runs as its own statement. Clearing the prepared info and parameter sets
            // after each one forces the next piece to be prepared anew. Example: "insert into t
            // values(?);update t set a=? where b=?" runs as two statements.
            for (numstat = 0; numstat < multstate.Length; numstat++)
            {
                this.execute(false,  0, false);

                m_preparedInfo = null;

                Parameters.pis = null;
                Parameters.pis = new Lna.ParamInfoSet();
                Parameters.pds = null;
                Parameters.pds = new Lna.ParamDescSet();
            }
        }
        // Reset so that a later execute starts at the first piece.
        numstat = 0;
      }
      catch (PsqlException)
      {
        throw;
      }
      catch (LnaException lnae)
      {
        // Lower-layer exceptions are rethrown as the public exception type, with the message kept.
        // A PsqlException passes through unchanged.
        throw PsqlException.createLnaServerException(lnae.Message);
      }
      catch (IOException)
      {
          // After an IO failure and a successful reconnect, a single execute is retried once.
          if (ConnectionImpl.Reconnect())
              this.execute(false, 0, false);
          else
              throw;
      }

      // execute resets m_rowsAffected on each call. For a split batch, the count returned is
      // therefore that of the last piece.
      return m_rowsAffected;
    }

    /// <summary>
    /// <para>
    /// This method executes a sql statement and returns a PsqlDataReader
    /// object.
    /// </para>
    /// </summary>
    /// <param name="behavior">command behavior indicator</param>
    protected override IDataReader doExecuteReader(CommandBehavior behavior)
    {
        IDataReader dr;

        try
        {
            if (m_preparedInfo != null && !m_preparedInfo.IsSameCommand(m_commandText, m_commandType))
            {
                m_preparedInfo = null;
                Parameters.pis = null;
                Parameters.pis = new Lna.ParamInfoSet();
                Parameters.pds = null;
                Parameters.pds = new Lna.ParamDescSet();
            }

            if (m_preparedInfo == null)
            {
                if (m_command.Connection.ConnectionImpl.m_cache != null)
                {
                    m_command.Connection.ConnectionImpl.m_cache.Close();
                    m_command.Connection.ConnectionImpl.m_cache = null;
                }
                if (m_command.Connection.ConnectionImpl.m_stmt != null)
                {
                    m_command.Connection.ConnectionImpl.m_stmt.Close();
                    m_command.Connection.ConnectionImpl.m_stmt = null;
                }
                try
                {
                    m_command.Connection.ConnectionImpl.m_stmt = m_command.Connection.ConnectionImpl.m_conn.AllocStmt();
                }
                catch (Exception)
                {
                    if (ConnectionImpl.Reconnect())
                        m_command.Connection.ConnectionImpl.m_stmt = m_command.Connection.ConnectionImpl.m_conn.AllocStmt();
                    else
                        throw;
                }
            }
            // Readers never split on ';'. The whole text is sent as one statement.
            nosplit = 1;
            dr = this.execute(false,  behavior,  true);
            return dr;
        }
        catch (IOException)
        {
            if (ConnectionImpl.Reconnect())
                dr = this.execute(false, behavior, true);
            else
                throw;
        }
        return dr;
    }

    /// <summary>
    /// <para>
    /// This method executes a sql statement and returns only the first
    /// returned value of the first returned row.
    /// </para>
    /// <para>
    /// This method will internally create a call to the ExecuteReader method
    /// with a single row behavior.
    /// </para>
    /// </summary>
    protected override object doExecuteScalar()
    {
      PsqlDataReader pdr=null;

      // The first column of the first row is returned. The result is null (not DBNull) when no row
      // comes back.
      CommandBehavior behavior= CommandBehavior.SingleRow;
      // finish setting up the command
      try
      {
        pdr= (PsqlDataReader)this.doExecuteReader(behavior);
      }
      catch (IOException)
      {
          if (ConnectionImpl.Reconnect())
              pdr = (PsqlDataReader)this.doExecuteReader(behavior);
          else
              throw;
      }


      try
      {
        object temp;
        if (pdr.Read())
          temp= pdr[0];
        else
         temp= null;
        return temp;
      }
      finally
      {
        // Closing the reader releases its cursor, even when Read throws.
        pdr.Close();
      }
    }

    /// <summary>
    /// <para>
    /// Statements are prepared when the command is executed; nothing is done here.
    /// </para>
    /// </summary>
    protected override void doPrepare()
    {

    }

    /// <summary>
    /// <para>
    /// A parameter collection is a group of parameters for this command.
    /// </para>
    /// <para>
    /// Implementing datasets allow us to return the name of a parameter
    /// based on an integer offset (corresponding to the supplied row position).
    /// </para>
    /// <para>
    /// These parameters can also be used to set data values from a .NET
    /// DataSet.
    /// </para>
    /// </summary>
    protected override IDataParameterCollection createParameterCollection()
    {
      return new PsqlParameterCollection();
    }

    protected override CommonCommandImpl doClone()
    {
      // Only the connection and transaction carry over. The text, type and parameters start empty
      // in the clone.
      PsqlCommand nc= new PsqlCommand();
      nc.Connection= m_command.Connection;
      nc.Transaction= m_command.Transaction;
      return nc.CommandImpl;
    }

    internal override string getParameterNativeDbType(IDbDataParameter parameter)
    {
      return ((PsqlParameter)parameter).NativeDbTypeAsString;
    }

    internal override string getParameterDbType(IDbDataParameter parameter)
    {
      return ((PsqlParameter)parameter).DbTypeAsString;
    }

    #region implementation::


    /// <summary>
    /// a big long method to do executes for doExecuteReader and doExecuteNonQuery
    /// since they're quite similar.
    /// </summary>
    private PsqlDataReader execute(bool parseOnly,  CommandBehavior behavior, bool needReader)
    {
      // declare variables for later
      PsqlParameterCollection psqlParameters= null;
      PsqlInternalParameterCollection internalParameters= null;
      PsqlConnectionImpl connection= this.ConnectionImpl;
      PsqlCursor cursor= null;
      PsqlDataReader dataReader = null;
      CommandType commandType= m_commandType;
      MiviTra.Parser.BaseSQL parser= null;
      bool isTableDirect= false;
      bool usePreparedStmt= false;


      // save original command
      string commandText= m_command.CommandText;
      if (parseOnly)
      {
        // Every ';' starts a new piece. eatparms has fixed room for 100 pieces.
        this.multstate=m_commandText.Split(';');
        this.eatparms= new int[100];
        nosplit=0;

        // No split happens when the text has no '?', starts with "BEGIN" or "create"
        // (case-sensitive, at position 0), or has only one piece.
        if((m_commandText.IndexOf("?",0)== -1)|| (m_commandText.IndexOf("BEGIN",0)== 0)|| (m_commandText.IndexOf("create",0)== 0)|| multstate.Length==1 )
        {
          nosplit=1;
          return dataReader;
        }

        for (int k=0 ; k < multstate.Length; k++)
        {
          string temp=multstate[k].ToString();
          // The marker count is the number of '?' pieces minus one. Example: "a=? and b=?" splits
          // into 3 pieces, giving 2.
          String [] temp2 = temp.Split('?');
          this.eatparms[k]= temp2.Length-1;
        }

        return dataReader;
      }
      m_rowsAffected= 0;





		  // Stored procedures are never run piecewise, even when split counts exist.
		  if (nosplit!=1 && commandType != CommandType.StoredProcedure)
		  {
        m_command.CommandText= multstate[numstat].ToString();

        // eatnum is passed to the statement before Execute, together with the parameter info set.
        eatnum=0;
        for(int k=0; k<numstat;k++)
          this.eatnum=this.eatnum+ this.eatparms[k];
		  }
      // set-up primary lists


      psqlParameters= this.Parameters;
      int parameterCount= psqlParameters.Count;

      // convert command and determine if prepared statements will be needed
      if (commandType== CommandType.TableDirect)
      {
        // The check is case-sensitive against lowercase "select". Any other text is taken as a
        // table name.
        if (!this.m_commandText.StartsWith("select"))
          m_command.CommandText= "select * from " + m_commandText;
        commandType= CommandType.Text;
      }
      else if (commandType == CommandType.StoredProcedure)
      {
        // This flag drives the copy of output parameters back and the fixed row count of 1 on
        // reuse.
        isTableDirect= true;
        if (!this.m_commandText.StartsWith("call") &&
            !this.m_commandText.StartsWith("{call"))
        {
          // Example: three parameters give "call name(?,?,?)". With none, the text is "call
          // name()".
          m_command.CommandText= "call " + m_commandText + "(";

          for (int i= 0; i < parameterCount; i++)
          {
            if (i == 0)
              m_command.CommandText= m_command.CommandText + "?";
            else
              m_command.CommandText= m_command.CommandText + ",?";
          }
          m_command.CommandText= m_command.CommandText + ")";
        }
        commandType= CommandType.Text;
      }

      // build internal parameter list
      if (parameterCount > 0)
        internalParameters= psqlParameters.createInternalParameterCollection(connection,  parameterCount,  4, this.ArrayBindCount);

      // SchemaOnly or SequentialAccess always get a fresh server statement, and any prepared info
      // is dropped.
      if ((((int)behavior) &
          (((int)CommandBehavior.SchemaOnly) |
           ((int)CommandBehavior.SequentialAccess))) != 0)
      {
        // see if previously created server statement needs to be freed
        if (m_command.Connection.ConnectionImpl.m_cache != null)
        {
            m_command.Connection.ConnectionImpl.m_cache.Close();
            m_command.Connection.ConnectionImpl.m_cache = null;
        }
        if (m_command.Connection.ConnectionImpl.m_stmt != null)
        {
            m_command.Connection.ConnectionImpl.m_stmt.Close();
            m_command.Connection.ConnectionImpl.m_stmt = null;
        }
        // create server statement
        m_command.Connection.ConnectionImpl.m_stmt = m_command.Connection.ConnectionImpl.m_conn.AllocStmt();
		    m_preparedInfo = null; // make sure this is clear, as we are going to need a new one
      }

	    if ( m_command.Connection.ConnectionImpl.m_stmt == null )
	    {
        // create server statement
        m_command.Connection.ConnectionImpl.m_stmt = m_command.Connection.ConnectionImpl.m_conn.AllocStmt();
		    m_preparedInfo = null; // make sure this is clear, as we are going to need a new one
	    }

      // has the command been prepared?
      try
      {
        if (m_preparedInfo == null)
        {
          ColumnInfoSet columnInfoSet= new ColumnInfoSet();
          int rowsetSize;


          if (needReader)
          {
            // Readers execute directly with no separate prepare, and are never kept as prepared.
            rowsetSize= m_command.Connection.ConnectionImpl.m_stmt.ExecDirect(m_command.CommandText, psqlParameters.pis, columnInfoSet, psqlParameters.pds);

	  // With ts_as_string set, columns reported with type code 11 are relabelled 13 before the
	  // reader sees them.
	  if (m_command.Connection.ConnectionImpl.ts_as_string == 1)
	  {
	    for (int ii = 0; ii < columnInfoSet.Count; ii ++)
	    {
              if (columnInfoSet.GetItem(ii).sqlDataType == 11)  {
		  columnInfoSet.GetItem(ii).sqlDataType = 13;
	      }
	    }
	  }

          }
          else
          {
             m_command.Connection.ConnectionImpl.m_stmt.Prepare(this.m_command.CommandText, columnInfoSet, psqlParameters.pds);
	     m_command.Connection.ConnectionImpl.m_stmt.eatnum=eatnum;
	     psqlParameters.pis.eatnums = eatnum;
	     rowsetSize= m_command.Connection.ConnectionImpl.m_stmt.Execute(psqlParameters.pis);
          }

          // prepare a cache for the results (if needed).


          if (needReader)
          {
              ResultCache rc= new ForwardReadResultCache(m_command.Connection.ConnectionImpl.m_stmt, columnInfoSet);
	      // Rows are fetched from the server 50 at a time.
	      rc.FetchSize= 50;
              // With no result columns, no cache is stored, and the statement's count is handed to
              // the reader as its row count.
              if (rc.ColInfoSet.Count > 0)
              {
                    m_command.Connection.ConnectionImpl.m_cache= rc;
                    // get the first record
                    m_command.Connection.ConnectionImpl.m_cache.Open();
              }
              else
              {
	        m_rowsetSize = rowsetSize;
              }
              // create a fresh cursor
              cursor= ConnectionImpl.GetCursor();

              // setup and Open reader here
              dataReader = new PsqlDataReader(cursor,  ConnectionImpl,  this,  behavior,  columnInfoSet,  m_rowsetSize);
              }

              // Prepared info is kept only for non-reader commands whose text does not start with
              // "select". A repeat of the same command then skips Prepare and only re-executes.
              if (!needReader && !usePreparedStmt && !m_commandText.StartsWith("select"))
              {
                if (parameterCount <= 0)
                  psqlParameters.Clear();

                m_preparedInfo= new PsqlPreparedInfo();
                m_preparedInfo.CommandBehavior= behavior;
                m_preparedInfo.CommandText= m_commandText;
                m_preparedInfo.CommandType= m_commandType;
                m_preparedInfo.Parser= parser;
              }

              // do a refresh if we're not reusing a prepared statement
		       if (m_preparedInfo == null && rowsetSize == -1 && !needReader)
		         {
                 if (m_command.Connection.ConnectionImpl.m_cache != null)
                 {
                      m_command.Connection.ConnectionImpl.m_cache.Close();
                      m_command.Connection.ConnectionImpl.m_cache= null;
                 }
                 if (m_command.Connection.ConnectionImpl.m_stmt != null)
                 {
                      m_command.Connection.ConnectionImpl.m_stmt.Close();
                      m_command.Connection.ConnectionImpl.m_stmt= null;
                 }
		         }
          m_rowsAffected = rowsetSize;
        }

        // with a prepared statement and parser already made.
        else
        {
          ColumnInfoSet columnInfoSet= new ColumnInfoSet();
          int numRowsAffected;

              numRowsAffected= m_command.Connection.ConnectionImpl.m_stmt.Execute(psqlParameters.pis);
          // A reused stored-procedure call always reports 1 row affected.
          if (isTableDirect)
            numRowsAffected = 1;

          if (needReader)
          {
            m_command.Connection.ConnectionImpl.m_cache = new ForwardReadResultCache(m_command.Connection.ConnectionImpl.m_stmt, columnInfoSet);
            if (m_command.Connection.ConnectionImpl.m_cache.ColInfoSet.Count > 0)
              m_command.Connection.ConnectionImpl.m_cache.Open();
            else
              m_rowsetSize= numRowsAffected;

            cursor= ConnectionImpl.GetCursor();
            dataReader = new PsqlDataReader(cursor,   ConnectionImpl,  this,  behavior,  columnInfoSet,  m_rowsetSize);
          }
          m_rowsAffected = numRowsAffected;
        }
      }
      catch (LnaException)
      {
        throw;
      }
      catch (PsqlException)
      {
        throw;
      }
      finally
      {
        // we want to release our cursor if we have an exception and no reader
        if (dataReader == null && cursor != null)
          ConnectionImpl.ReleaseCursor(cursor);
        m_command.CommandText=commandText;
      }

      // update server output parameters
      if (isTableDirect && parameterCount > 0)
      {
        // Output values are copied back by position: parameter z takes item z of the info set.
        for(int z=0; z<psqlParameters.pis.Count;z++)
          {
          if(psqlParameters[z].Direction!=ParameterDirection.Input)
              psqlParameters[z].Value= psqlParameters.pis.GetItem(z).Value;
              }

      }

        //replace the command back to the original so the many funcitons can be called properly
    	m_command.CommandText=commandText;
      return dataReader;
    }

    internal PsqlConnectionImpl ConnectionImpl
    {
      get
      {
        return (PsqlConnectionImpl)base.ConnectionImpl;
      }
      set
      {
        base.ConnectionImpl= value;
      }
    }

    internal new PsqlParameterCollection Parameters
    {
      get
      {
        return (PsqlParameterCollection)base.Parameters;
      }
    }

    internal PsqlTransactionImpl TransactionImpl
    {
      get
      {
        return (PsqlTransactionImpl)base.TransactionImpl;
      }
      set
      {
        base.TransactionImpl= value;
      }
    }

		//Added for array binding functionality
		internal PsqlRowStatus[] ArrayBindStatus
		{
			get
			{
				return rowStatus;
			}
		}

    /// <summary>
    /// Get list of columns of a table.
    /// </summary>
    /// <param name="table">name of the table including owner name when used</param>
    /// <returns>delimited list of columns in the order in which they appear in the table</returns>
    private string getColumnList(string table)
    {
      StringBuilder colList= new StringBuilder();
      PsqlCursor cursor= this.ConnectionImpl.GetCursor();
      cursor.Timeout= m_commandTimeout;

      try
      {
        // "WHERE 0=1" returns no rows but still yields column metadata. The table text is inserted
        // as given. Example result: "id, name, price".
        string fileQuery= "SELECT * FROM " + table + " WHERE 0=1";
        cursor.Execute(fileQuery);
        cursor.GatherColumnInfo();
        PsqlColumnCollection columns= cursor.Columns;
        bool isFirst= true;
        foreach (PsqlColumn col in columns.Array)
        {
          if (!isFirst) colList.Append(", ");
          colList.Append(col.ColumnName);
          isFirst= false;
        }
      }
      finally
      {
        ConnectionImpl.ReleaseCursor(cursor);
      }
      return colList.ToString();
    }

    protected override bool getParameterStatus(
      IDataParameter par, int index)
    {
      PsqlParameter parm= (PsqlParameter)par;
      // With no status array, every row counts as OK.
      if (parm.ArrayBindStatus == null)
        return true;
      else
        return parm.ArrayBindStatus[index] == PsqlParameterStatus.OK;
    }

    protected override void setRowStatus(int index, bool isOK)
    {
      // The array is allocated on first use and sized to ArrayBindCount, so index must be below
      // that count.
      if (this.rowStatus == null)
        this.rowStatus= new PsqlRowStatus[this.ArrayBindCount];
      if (isOK)
        this.rowStatus[index]= PsqlRowStatus.OK;
      else
        this.rowStatus[index]= PsqlRowStatus.Failed;
    }



    #endregion

  }
}
