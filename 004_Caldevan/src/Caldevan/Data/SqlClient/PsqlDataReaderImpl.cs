using System;
using System.Data;
using MiviTra.Common;
using Caldevan.Data.SqlClient.Lna;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Data reader over the connection's shared statement and result cache. Closing it also closes
    /// those connection-level objects.
    /// </summary>
    internal class PsqlDataReaderImpl : CommonDataReaderImpl
    {
        internal const string footprint = "$Revision:   1.14  $";

        private const int CHUNK_SIZE = 8192;

		private PsqlCursor				m_cursor;

		/// <summary>
		/// let the user flag the “class level” request to cancel, SqlClient allows this, but has no reason to
		/// I will support it, for now, this can only support “single row” actions.
		/// </summary>
		private bool					m_userRequestCancel = false;

		/// <summary>
		/// Specifies the rows affected by the execution of the command.
		/// </summary>
		private int						m_rowsAffected = -1;

        /// <summary>
        /// Specifies the current row for single row retrievals
        /// </summary>
        public int current_row = -1;

        /// <summary>
        /// Constructor
        /// </summary>
		/// <param name="cursor">
		/// The primary cursor used by the data reader.
		/// </param>
        /// <param name="connection">
        /// The SQL Client <code>PsqlConnection</code> assoicated with
        /// this data reader.
        /// </param>
        /// <param name="behavior">
        /// <PRE> 
        /// 0 = CommandBehavior.Default
        /// 4 = CommandBehavior.KeyInfo
        /// </PRE>
        /// </param>
        /// <param name="cis"> 
		/// The <code>ColumnInfoSet</code> containing information about the columns
		/// in the result set from the execution.
        /// </param>
        internal PsqlDataReaderImpl(PsqlCursor cursor, PsqlConnectionImpl connection, PsqlCommandImpl command, CommandBehavior behavior, ColumnInfoSet cis, int rowsetSize)
            : base (connection, command, behavior)
        {
            current_row = -1;
            // we can have a rowsetSize of 0, and ratchet in forever and nowhere
            if (cis.Count > 0)
            {
                m_cursor = cursor;
                // A positive rowset size starts single-row tracking at row 0, and doRead then
                // limits reads to m_rowsAffected rows.
                if (rowsetSize > 0 && rowsetSize < Int32.MaxValue)
                {
                    // we have a rowset, we have a cursor, ([in theory,] we don't have a cache)
                    // the cursor *should* have bound the columns, or,
                    // it bound them implicitly when it created the result of the execution
                    // the columns are fixed length blocks, after each execution, their values
                    // and bindings should be stable...
                    m_rowsAffected = rowsetSize; // we have data, [possibly] this differs from record count
                    current_row = 0;
                }
                rowsetSize = cis.Count; // we have data, [possibly] this differs from record count
                m_cursor.RowsetSize = cis.Count;
                bool fKeyOnly = false;
                if ((behavior & CommandBehavior.KeyInfo) != 0)
                    fKeyOnly = true;

				/*
				 * Set the table name of the first position in the ColumnInfoSet
				 * cis so that PsqlCursor.GatherColumnInfo() can set the PsqlColumnInfo
				 * table name fields.
				 */
				m_cursor.m_selectTableName = cis.GetItem(0).TableName;

                // get info does the determination about whether it is single row if possible
                m_columns = m_cursor.GatherColumnInfo(cis, fKeyOnly);
				
                /*
				 * If there aren't any columns, then set the rows affected flag
				 * to the number of records affected by the execution.
				 */
				if (m_columns == null)
					m_rowsAffected = cursor.RecordsAffected;

				// m_rowsAffected may have been replaced by the record count just above, so the
				// cursor receives whichever value is current.
				rowsetSize = m_rowsAffected;

				// if we have a rowset, let the cursor know the count
				m_cursor.RowsetSize = m_rowsAffected;
            }
            else
            {
                m_columns = null;
				m_rowsAffected = rowsetSize;
            }


        }

        /// <summary>
        /// Reading this property also advances the shared cache by one row.
        /// </summary>
        private PsqlCursor CurrentCursor
        {
            get
            {
                ConnectionImpl.m_cache.Relative(1, true);
                return m_cursor;
            }
        }

        /// <summary>
        /// Closes this data reader.  The corresponding data file position is
        /// saved and the cursor, with its buffer, is closed.
        /// </summary>
        protected override void doClose()
        {
            if (ConnectionImpl.m_cache != null)
            {
                ConnectionImpl.m_cache.Close();
                ConnectionImpl.m_cache = null;
            }
            if (ConnectionImpl.m_stmt != null)
            {
                ConnectionImpl.m_stmt.Close();
                ConnectionImpl.m_stmt = null;
            }

            if (m_cursor != null)
            {
                try
                {
                    ConnectionImpl.ReleaseCursor(m_cursor);
                    m_cursor = null;
                }
                catch (PsqlException e)
                {
                    // For some reason we get a S1013 error occasionally during
                    // Dispose().  Unfortunately, we don't what causes it, or
                    // how to resolve it.  We have a couple of options, but
                    // need to be aware of how it will effect customers.

                    // Option #1
                    // We can wrap this error in a PsqlException or IOException,
                    // or create a new exception that extends SQLException but
                    // contains additional information in it.

                    // Option #2
                    // We could have Dispose() catch the PsqlException and
                    // discard it, as seems to be intended.

                    if (e.Number == 1013)
                        return;

                    throw e;
                }
            }
        }

        protected override bool doNextResult()
        {
			bool hasRows = false;
            m_columns = null;
            if (current_row > 0)
                current_row = 0;
            // Finishes the current result before moving on. Every result after the first gets a
            // new forward-only cache and fresh column info.
            if (m_cursor != null)
                m_cursor.AllRowsFetched = true;
            ColumnInfoSet cis = new ColumnInfoSet();
		    hasRows = ConnectionImpl.m_stmt.GetNextResult(cis);
			if (hasRows)
			{
				if (ConnectionImpl.m_cache != null)
					ConnectionImpl.m_cache.Close();
				ConnectionImpl.m_cache = new ForwardReadResultCache(ConnectionImpl.m_stmt, cis);
				if (ConnectionImpl.m_cache.ColInfoSet.Count > 0)
				{
					bool fKeyOnly = false;
					if (m_cursor == null)
						m_cursor = ConnectionImpl.GetCursor();
					ConnectionImpl.m_cache.Open();
					m_cursor.CloseCursorHandle();               // we need a new cursor, this one's done
					m_cursor.RowsetSize = cis.Count;
					m_cursor.m_selectTableName = cis.GetItem(0).TableName;  //  every one has the same tablename (assertion)
					// The third argument, true, marks this as a follow-on result. The key-only
					// flag is always off here.
					m_columns = m_cursor.GatherColumnInfo(cis, fKeyOnly, true);
					m_cursor.RowsetSize = m_rowsAffected;
				}
            }
			return hasRows;

        }

        protected override bool doRead()
        {
            // A pending user cancel is consumed once and surfaces as error 1013, the same code
            // that doClose ignores.
            if (m_userRequestCancel)
            {
                m_userRequestCancel = false;
                throw PsqlException.createFakeServerException(1013, PsqlExceptionReason.USER_CANCELED_OPERATION);
            }

            if (current_row < 0)        // is this row the row before the rowset? we can only get more?
            {
                if (ConnectionImpl.m_cache != null)
                    return ConnectionImpl.m_cache.Relative(1, true);
                else
                    return false;
            }
            else
            {
                // we know our t size matches the number of entries in record affected?
                if (current_row++ < m_rowsAffected)
                {
                    if (ConnectionImpl.m_cache != null)
                        return ConnectionImpl.m_cache.Relative(1, true);
                    else
                        return false;
                }
                else
                    return false;
            }
        }
        
        protected override bool getHasRows()
        {
            if (m_userRequestCancel)
            {
                m_userRequestCancel = false;
                throw PsqlException.createFakeServerException(1013, PsqlExceptionReason.USER_CANCELED_OPERATION);
            }

			if (ConnectionImpl.m_cache != null && ConnectionImpl.m_cache.HasRows())
				return true;

            return false;
        }

        protected override int getRecordsAffected()
        {
            return m_rowsAffected;
        }

        protected override void Dispose(bool disposing)
        {
            //	Dispose
            //
            //	Close the reader if disposing.
            if (!m_disposed)
            {
                try
                {
                    if (disposing)
                        doClose();
                }
                catch (PsqlException e)
                {
                    throw e;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        internal Boolean UserRequestCancel
        {
            get { return m_userRequestCancel; }
            set { m_userRequestCancel = value; }
        }

        internal new PsqlConnectionImpl ConnectionImpl
        {
            get { return (PsqlConnectionImpl)m_connectionImpl; }
        }

    }
}
