/*
 * Implements a forward-only, read-only cursor over rows supplied through EngineRef: Open fetches a
 * first batch, SetFlag advances one row per call and fetches again when a full batch is used up,
 * GetValue reads the current row, and Close drops the rows and notifies the engine. Position
 * indexes the buffered batch while State counts rows since opening, with StatusCodes.MinimumValue
 * meaning before the first row and MaximumValue past the end. Open, Close and SetFlag lock the
 * instance, so they do not interleave. Other calls such as Seek or Commit only throw.
 */
namespace Caldevan.Data.SqlClient.Protocol
{
    using System.Globalization;

    internal partial class CursorBase : ILnaSession, ILnaHandler
    {
        /// <summary>
        /// 0x3e8 is 1000, the same value RowLimit reports.
        /// </summary>
        protected internal const int DefaultRowLimit = 0x3e8;
        protected internal const int DefaultBatch = 100;
        protected internal const int NoRows = 0;
        protected internal CursorRequest EngineRef;
        protected internal ChangeLog SourceHolder;
        protected internal bool ClosedFlag;
        protected internal int TotalRows;
        protected internal int FetchCount;
        protected internal object[][] RowData;
        protected internal short[] ColumnTypes;
        protected internal int Position;
        protected internal int RowCount;
        protected internal int State;
        protected internal bool Dirty;
        protected internal ChunkReader Reader;
        protected string CursorName;
        protected string CursorText;
        private static CultureInfo englishCulture = new CultureInfo("en-US");

        /// <summary>
        /// The finalizer calls Close, which locks this instance and calls EngineRef.a. That call
        /// throws if EngineRef is null; the finalizer ignores such a failure.
        /// </summary>
        ~CursorBase()
        {
            try
            {
                Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The limit is fixed: reading always gives 1000 and setting always throws.
        /// </summary>
        public virtual int RowLimit { get { return 1000; } set { throw PsqlException.a(PsqlFieldType.Bit22); } }

        public virtual short CursorStatus { get { return HasCurrentRow() ? StatusCodes.DefaultScale : StatusCodes.DefaultPrecision; } }
        public virtual ChangeLog Source { get { return SourceHolder; } }
        public virtual CursorRequest Engine { get { return EngineRef; } }

        protected internal virtual int RequestCode
        {
            set
            {
                // The value is truncated to short, and the call carries the source and the column
                // types, with zero or null for every other argument.
                EngineRef.a((short)value, (short)0, (short)0, SourceHolder, (BoundParameterList)null, ColumnTypes, (object[])null, (bool[])null);
            }
        }

        public virtual void Open()
        {
            lock (this)
            {
                // Opening an open cursor does nothing. After the fetch, State becomes MinimumValue
                // if rows arrived, so the first SetFlag moves onto row 0, or 0 if none did, so
                // SetFlag returns false at once.
                if (ClosedFlag)
                {
                    ClosedFlag = false;
                    FetchRows();
                    Dirty = false;
                    State = ((RowCount > 0) ? StatusCodes.MinimumValue : 0);
                }
            }
        }

        public virtual void Close()
        {
            lock (this)
            {
                // A second Close is harmless because the flag is checked first; EngineRef.a is
                // called with 0 only on the first close.
                if (!ClosedFlag)
                {
                    ClosedFlag = true;
                    ClearRows();
                    State = 0;
                    EngineRef.a((short)0);
                }
            }
        }

        public bool IsActive()
        {
            // Returns ClosedFlag, so the result is true after Close and false after Open.
            return ClosedFlag;
        }

        public virtual bool Seek(int offset)
        {
            throw PsqlException.a(PsqlFieldType.Bit22);
        }

        public virtual bool Skip(int count)
        {
            throw PsqlException.a(PsqlFieldType.Bit22);
        }

        public virtual bool IsEndOfData()
        {
            // True while any row is buffered; SetFlag sets RowCount to 0 when it runs past the
            // end, so this turns false then.
            if (RowCount > 0)
            {
                return true;
            }
            return false;
        }

        public virtual bool SetFlag(int step, bool forward)
        {
            lock (this)
            {
                // Only a single step forward is accepted; anything else throws before any state is
                // inspected.
                if (!(step == 1 && forward))
                {
                    throw PsqlException.a(PsqlFieldType.Bit22);
                }

                if (State == StatusCodes.MaximumValue)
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

                if (State == StatusCodes.MinimumValue)
                {
                    State = 1;
                    Position = 0;
                    return true;
                }
                // Example with RowCount 3 and TotalRows 100: successive calls move State from
                // MinimumValue to 1, 2 and 3 with Position 0, 1 and 2; the fourth call finds
                // Position + 1 equal to RowCount with a batch smaller than TotalRows, so it marks
                // the end.
                if (((Position + 1) < RowCount))
                {
                    Position++;
                    State++;
                    return true;
                }
                if (((Position + 1) == RowCount))
                {
                    // When the buffered count equals TotalRows another fetch is made; State keeps
                    // counting across batches and Position is left unchanged here.
                    if (RowCount == TotalRows)
                    {
                        FetchRows();
                        if (RowCount == 0)
                        {
                            State = StatusCodes.MaximumValue;
                            return false;
                        }
                        State++;
                        return true;
                    }
                    // With a batch of any other size no further fetch is made: State moves past
                    // the end and the buffered count and position are cleared.
                    State = StatusCodes.MaximumValue;
                    RowCount = 0;
                    Position = 0;
                    return false;
                }
                return false;
            }
        }

        public virtual void Reset()
        {
            throw PsqlException.a(PsqlFieldType.Bit23);
        }

        public virtual void Begin()
        {
            throw PsqlException.a(PsqlFieldType.Bit23);
        }

        public virtual void Commit()
        {
            throw PsqlException.a(PsqlFieldType.Bit23);
        }

        public virtual void Rollback()
        {
            throw PsqlException.a(PsqlFieldType.Bit23);
        }

        public virtual void Flush()
        {
            throw PsqlException.a(PsqlFieldType.Bit23);
        }

        public virtual void Prepare()
        {
            throw PsqlException.a(PsqlFieldType.Bit23);
        }

        public virtual void Unprepare()
        {
            throw PsqlException.a(PsqlFieldType.Bit23);
        }

        /// <summary>
        /// Gets the value of the specified column.
        /// </summary>
        /// <param name="ord">The zero-based column ordinal.</param>
        /// <returns>The value of the column.</returns>
        public virtual object GetValue(int ord)
        {
            object result;
            // Without a current row, whether before the first row, past the end or closed, the
            // result is null rather than an error.
            if (HasCurrentRow())
            {
                result = a(ord);
            }
            else
            {
                result = null;
            }
            return result;
        }

        public virtual void SetValue(int ord, object val)
        {
            throw PsqlException.a(PsqlFieldType.Bit23);
        }

        public virtual void SendWithOptions(PacketReader seg, ChangeLog un)
        {
            throw PsqlException.a(PsqlFieldType.Bit32);
        }

        private bool HasCurrentRow()
        {
            // A current row exists when State is from 1 up to but not including MaximumValue, or
            // from -1 down to but not including MinimumValue; 0, MinimumValue and MaximumValue
            // never count.
            return (State >= 1 && State < StatusCodes.MaximumValue) || (State <= -1 && State > StatusCodes.MinimumValue);
        }

        private void FetchRows()
        {
            // Passes this instance as the ILnaHandler argument of the fetch call.
            EngineRef.a((short)1, 0, SourceHolder, (ILnaHandler)this);
        }

        private void DisposeReader()
        {
            if (Reader != null)
            {
                // Reset failures are swallowed so the reference is always cleared.
                try
                {
                    Reader.Reset();
                }
                catch { }
                Reader = null;
            }
        }

        private void ClearRows()
        {
            RowData = null;
        }
    }
}
