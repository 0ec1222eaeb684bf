namespace Caldevan.Data.SqlClient.Connector
{
    #region using

    using System;
    using System.Globalization;

    #endregion

    /// <summary>
    /// Forward-only, read-only result set cursor.
    /// </summary>
    internal partial class ResultSetCursor : ILnaStatement, ILnaSender
    {
        #region Initialization
        /// <summary>
        /// FetchSize always reports this same 1000.
        /// </summary>
        protected internal const int DefaultFetchSize = 1000;
        protected internal const int BatchSize = 100;
        protected internal const int NoRow = 0;

        protected internal Cursor DriverLink;

        protected internal DeletionSet Context;

        protected internal bool IsClosed;

        /// <summary>
        /// Fetch compares this against RowCount. A batch that filled it means more rows may
        /// remain on the server.
        /// </summary>
        protected internal int Limit;

        protected internal int RowIndex;

        /// <summary>
        /// Row buffer with column data.
        /// </summary>
        protected internal object[][] Buffer;

        protected internal short[] Lengths;

        /// <summary>
        /// Current row.
        /// </summary>
        protected internal int CurrentIndex;

        /// <summary>
        /// Number of rows.
        /// </summary>
        protected internal int RowCount;

        /// <summary>
        /// 0 means closed or empty, StatusCodes.MinInt means before the first row, and
        /// StatusCodes.MaxInt means past the end. Values in between mark a current row.
        /// </summary>
        protected internal int State;

        protected internal bool HasPending;

        protected internal LongDataReader Closer;

        protected string CursorName;

        protected string SqlText;
        #endregion

        #region Property accessors
        /// <summary>
        /// 
        /// </summary>
        public virtual int FetchSize
        {
            get
            {
                // The size is fixed, and the setter always throws.
                return 1000;
            }
            set
            {
                throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_INCORRECT_CURSOR_TYPE); // Not supported.
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual short RowStatus
        {
            get
            {
                // KindZero only while a row is current, otherwise DefaultKind.
                return IsValid() ? StatusCodes.KindZero : StatusCodes.DefaultKind;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual DeletionSet ContextInfo
        {
            get
            {
                return Context;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual Cursor Link
        {
            get
            {
                return DriverLink;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        protected internal virtual int RequestCode
        {
            set
            {
                // The value is truncated to short before it is sent.
                DriverLink.SendRequest((short)value, 0, 0, Context, null, Lengths, null, null);
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Destructor, which is called by the GC.
        /// </summary>
        ~ResultSetCursor()
        {
            // The finalizer calls Close, which sends a request over DriverLink. It runs on the
            // finalizer thread and only if the cursor is still open; a failure there is ignored.
            try
            {
                Close();
            }
            catch
            {
            }
        }
        #endregion

        #region Method member

        /// <summary>
        /// 
        /// </summary>
        public virtual void Open()
        {
            ResultSetCursor ina = this;
            // Open, Close and Fetch lock on the cursor itself, so they serialize against each
            // other.
            lock (ina)
            {
                // Open only acts on a closed cursor, so calling it twice does not fetch twice.
                if (IsClosed)
                {
                    IsClosed = false;
                    FetchRows();
                    HasPending = false;
                    // With no rows, State becomes 0, and Fetch then returns false at once.
                    State = (RowCount > 0) ? StatusCodes.MinInt : 0;
                }
            }
        }

        /// <summary>
        /// Closes the cursor.
        /// </summary>
        public virtual void Close()
        {
            ResultSetCursor ina = this;
            lock (ina)
            {
                if (!IsClosed)
                {
                    // The flag is set before the request is sent, so a nested or repeated Close
                    // does nothing.
                    IsClosed = true;
                    ClearBuffer();
                    State = 0;

                    DriverLink.SendRequest(0);
                }
            }
        }

        public bool IsOpen()
        {
            return IsClosed;
        }

        public virtual bool IsNullAt(int index)
        {
            throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_INCORRECT_CURSOR_TYPE);
        }

        public virtual bool HasValueAt(int index)
        {
            throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_INCORRECT_CURSOR_TYPE);
        }

        public virtual bool HasRows()
        {
            // This only reports whether buffered rows exist. It does not move the cursor.
            return RowCount > 0;
        }

        /// <summary>
        /// Moves the cursor forward by one row.
        /// </summary>
        /// <param name="functionCode"></param>
        /// <param name="moveToFirstRow"></param>
        /// <returns>boolean, <c>true</c> if succeeded, otherwise <c>false</c>.</returns>
        public virtual bool Fetch(int functionCode, bool moveToFirstRow)
        {
            ResultSetCursor ina = this;
            lock (ina)
            {
                // Only a forward step, given as function code 1 with moveToFirstRow true, is
                // supported. Anything else throws.
                if ((functionCode != 1)
                    || (moveToFirstRow != true))
                {
                    throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_INCORRECT_CURSOR_TYPE);
                }

                if (State == StatusCodes.MaxInt)
                {
                    return false;
                }
                if (State == 0)
                {
                    return false;
                }
                if (RowCount == 0)
                {
                    return false;
                }

                //
                // Before the first row to the first row.
                if (State == StatusCodes.MinInt)
                {
                    State = 1;
                    CurrentIndex = 0;
                    return true;
                }

                //
                // From in-range to in-range.
                if ((CurrentIndex + 1) < RowCount)
                {
                    CurrentIndex++;
                    State++;
                    return true;
                }

                //
                // From the last row to the next or cursor end.
                if ((CurrentIndex + 1) == RowCount)
                {
                    // A full batch means the server may have more rows, so another batch is
                    // fetched. An empty batch marks the end.
                    if (RowCount == Limit)
                    {
                        FetchRows();
                        if (RowCount == 0)
                        {
                            State = StatusCodes.MaxInt;
                            return false;
                        }
                        State++;
                        return true;
                    }
                    // A short batch was the last one, so the cursor moves past the end and drops
                    // its row count.
                    State = StatusCodes.MaxInt;
                    RowCount = 0;
                    CurrentIndex = 0;
                    return false;
                }
                return false;
            }
        }

        public virtual void Reset()
        {
            throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
        }

        public virtual void Begin()
        {
            throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
        }

        public virtual void Commit()
        {
            throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
        }

        public virtual void Rollback()
        {
            throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
        }

        public virtual void Prepare()
        {
            throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
        }

        public virtual void Cancel()
        {
            throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
        }

        public virtual void Release()
        {
            throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
        }

        /// <summary>
        /// Reads a column value of the current row.
        /// </summary>
        /// <param name="ColumnIndex">index of the column.</param>
        /// <returns>System.Object, value retrieved, or null if no row is current.</returns>
        public virtual object GetColumnValue(int ColumnIndex)
        {
            object o;
            // Past the end, before the first row, or when closed, null is returned without
            // touching the buffer.
            if (IsValid())
            {
                o = ReadColumn(ColumnIndex);
            }
            else
            {
                o = null;
            }

            return o;
        }


        public virtual void SetValue(int ColumnIndex, object value)
        {
            throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
        }

        public virtual void SendWithReply(PacketReader reader, DeletionSet context)
        {
            throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_NOT_IMPL);
        }

        /// <summary>
        /// Determines if the current row is valid.
        /// </summary>
        /// <returns>boolean, <c>true</c> is valid, otherwise <c>false</c>.</returns>
        private bool IsValid()
        {
            // Positive values below MaxInt and negative values above MinInt both count as
            // positioned on a row. 0 and both extremes do not.
            return ((State >= 1) && (State < StatusCodes.MaxInt)) ||
                   ((State <= -1) && (State > StatusCodes.MinInt));
        }

        private void FetchRows()
        {
            DriverLink.SendRequest(1, 0, Context, this);
        }

        private void CleanUp()
        {
            if (Closer != null)
            {
                // Errors from Reset are ignored so that the reference is always dropped.
                try
                {
                    Closer.Reset();
                }
                catch
                {
                }

                Closer = null;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void ClearBuffer()
        {
            Buffer = null;
        }
        private static CultureInfo culture = new CultureInfo("en-US");
        
        #endregion Method Member


    }
}
