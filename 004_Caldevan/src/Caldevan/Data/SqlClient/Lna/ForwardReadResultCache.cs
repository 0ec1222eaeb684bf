using System;
using System.IO;
using System.Threading;
using System.Globalization;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary>
	///  Implementation for a forward only result set cache
	/// </summary>
	internal class ForwardReadResultCache : ResultCache, FetchReader
	{
        /// <summary>
        /// maximum fetch size
        /// </summary>
        protected internal const int MAX_FETCH_SIZE = 1000;
        /// <summary>
        /// default fetch size
        /// </summary>
        protected internal const int DEFAULT_FETCH_SIZE = 100;

        /// <summary>
        /// move to the beginning of the buffer
        /// </summary>
        protected internal const int BUF_START = 0;

		/// <summary>
		/// associated lna statement
		/// </summary>
		protected internal LnaStatement m_lnaStmt;
		
		/// <summary>
		/// result column info
		/// </summary>
		protected internal ColumnInfoSet m_cis;
		
		/// <summary>
		/// flag indicating whether this instance has been opened
		/// </summary>
		protected internal bool m_isClosed;
		
		/// <summary>
		/// current fetch size
		/// </summary>
		protected internal int m_fetchSize;
		
		/// <summary>
		/// fetch size being buffered for the next fetch
		/// </summary>
		protected internal int m_nextFetchSize;
		
		/// <summary>
		/// fetch buffer containing result in row major format
		/// </summary>
		protected internal object[][] m_fetchBuf;
		
		/// <summary>
		/// status for each row in the fetch
		/// </summary>
		protected internal short[] m_rowStats;
		
		/// <summary>
		/// index to the current buffer position
		/// </summary>
		protected internal int m_bufPos;
		
		/// <summary>
		/// number of rows in the fetch buffer
		/// </summary>
		protected internal int m_bufCount;
		
		/// <summary>
		/// zero-based current row number in the fetch
		/// </summary>
		protected internal int m_curRow;
		
		/// <summary>
		/// flag to indicate whether we have read all rows
		/// </summary>
		protected internal bool m_isLast;
		
		/// <summary>
		/// long data reader associated with this instance
		/// </summary>
		protected internal LongDataReader m_curStream;
		
		/// <summary>
		/// decimal separator from current culture
		/// </summary>
		protected string sep;
		
		/// <summary>
		/// currency symbol from current culture
		/// </summary>
		protected string cur;
		
		public virtual int FetchDirection
		{
			get
			{
				return MAX_FETCH_SIZE;
			}
			set
			{
				throw PsqlException.create(PsqlExceptionReason.ERR_SQL_INCORRECT_CURSOR_TYPE);
			}
		}
		
		public virtual int FetchSize
		{
			get
			{
				return m_nextFetchSize;
			}
			set
			{
				lock (this)
				{
					if (value <= 0)
					{
						value = DEFAULT_FETCH_SIZE;
					}
					else if (value > MAX_FETCH_SIZE)
					{
						value = MAX_FETCH_SIZE;
					}
					m_lnaStmt.StmtOpts.RowSetSize = value;
					m_nextFetchSize = value;
				}
			}
		}

        public virtual int Row
        {
            get
            {
                return m_lnaStmt.StmtOpts.RowNumber;
            }
        }
		
		public virtual short RowStatus
		{
			get
			{
				if (!ValidRow())
				{
					return ResultCacheConst.ROW_STATUS_NONE;
				}
				// only status for unchanged row is currently returned
				return ResultCacheConst.ROW_STATUS_UNCHANGED;
			}
			
		}
		
		public virtual ColumnInfoSet ColInfoSet
		{
			get
			{
				return m_cis;
			}
		}
		
		public virtual LnaStatement Statement
		{
			get
			{
				return m_lnaStmt;
			}
		}
		
		protected internal virtual int Position
		{
			set
			{
				m_lnaStmt.SetPos((short)value, PsqlConstants.SQL_POSITION, 0, m_cis, null, m_rowStats, null, null);
			}
			
		}
		internal ForwardReadResultCache(LnaStatement lnaStmt, ColumnInfoSet cis)
		{
			m_lnaStmt = lnaStmt;
			m_cis = cis;
			m_isClosed = true;
			m_fetchSize = m_lnaStmt.StmtOpts.RowSetSize;
			m_nextFetchSize = m_fetchSize;
			
			sep = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
			cur = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencySymbol;
		}
		
		~ForwardReadResultCache()
		{
			try
			{
				Close();
			}
			catch
			{
			}
		}
		
		public virtual void  Open()
		{
			lock (this)
			{
				if (m_isClosed)
				{
					m_isClosed = false;
					DoFetch();
					m_isLast = false;
					m_curRow = (m_bufCount > 0) ? ResultCacheConst.ROW_BEFORE_FIRST : 0;
				}
			}
		}
		
		public virtual void  Close()
		{
			lock (this)
			{
				if (!m_isClosed)
				{
					m_isClosed = true;
					FreeBuffers();
					m_curRow = 0;
                    m_lnaStmt.FreeStmt(PsqlConstants.SQL_CLOSE);
                }
			}
		}
		
		public bool IsClosed()
		{
			return m_isClosed;
		}
		
		public virtual bool IsRow(int row)
		{
			throw PsqlException.create(PsqlExceptionReason.ERR_SQL_INCORRECT_CURSOR_TYPE);
		}
		
		public virtual bool Absolute(int row)
		{
			throw PsqlException.create(PsqlExceptionReason.ERR_SQL_INCORRECT_CURSOR_TYPE);
		}
		
		public virtual bool HasRows()
		{
			if (m_bufCount > 0)
			{
				return true;
			}
			return false;
		}

        public virtual bool Relative(int rows, bool adjacent)
		{
            lock (this)
            {
                if (rows != 1 || !adjacent)
                {
                    throw PsqlException.create(PsqlExceptionReason.ERR_SQL_INCORRECT_CURSOR_TYPE);
                }
                if (m_curRow == ResultCacheConst.ROW_AFTER_LAST)
                {
                    // already after the last row: no data
                    return false;
                }
                else if (m_curRow == 0)
                {
                    // not opened yet
                    return false;
                }
                else if (m_bufCount == 0)
                {
                    // no rows available
                    return false;
                }
                else if (m_curRow == ResultCacheConst.ROW_BEFORE_FIRST)
                {
                    //this time get the first row
                    m_curRow = 1;
                    m_bufPos = 0;
                    return true;
                }
                else if (m_bufPos + 1 < m_bufCount)
                {
                    m_bufPos++;
                    m_curRow++;
                    return true;
                }
                else if (m_bufPos + 1 == m_bufCount)
                {
                    if (m_bufCount == m_fetchSize)
                    {
                        DoFetch();
                        if (m_bufCount == 0)
                        {
                            m_curRow = ResultCacheConst.ROW_AFTER_LAST;
                            return false;
                        }
                        m_curRow++;
                        return true;
                    }
                    else
                    {
                        m_curRow = ResultCacheConst.ROW_AFTER_LAST;
                        m_bufCount = 0;
                        m_bufPos = 0;
                        return false;
                    }
                }
            }
            return false;
        }
		
		public virtual void  MoveToCurrentRow()
		{
			throw PsqlException.create(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
		}
		
		public virtual void  MoveToInsertRow()
		{
			throw PsqlException.create(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
		}
		
		public virtual void  InsertRow()
		{
			throw PsqlException.create(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
		}
		
		public virtual void  UpdateRow()
		{
			throw PsqlException.create(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
		}
		
		public virtual void  DeleteRow()
		{
			throw PsqlException.create(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
		}
		
		public virtual void  RefreshRow()
		{
			throw PsqlException.create(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
		}
		
		public virtual void  CancelRowUpdates()
		{
			throw PsqlException.create(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
		}
		
		public virtual object GetObject(int columnIndex)
		{
			if (columnIndex < 0 || columnIndex >= m_cis.Count)
			{
				throw MiviTra.Common.CEM.ColumnIndexOutOfRange();
			}
			
			object obj;
			if (ValidRow())
			{
				CloseStream();
				obj = m_fetchBuf[m_bufPos][columnIndex];
				ColumnInfo ci = m_cis.GetItem(columnIndex);
				if (obj == null)
				{
					if (ci.HasLongData())
					{
						// long data must be read from the database
						Position = m_bufPos + 1;
						
						obj = m_curStream = new LongDataReader(m_lnaStmt, (short)columnIndex, ci.BindType);
						try
						{
							if (m_curStream == null)
							{
								obj = null;
							}
						}
						catch (System.IO.IOException ex)
						{
                            throw PsqlException.createLnaServerException(ex.Message);
                        }
					}
				}
				// for the following, we want to take care of conversion here because
				// when a Long data is NULL, its buffer is set to an empty string ""
				// and will cause conversion error and also we have to deal with decimals here
				// we bind decimals, float, etc. as character data with formatter locale specific! 
				else if (ci.sqlDataType == PsqlNativeConstants.SQL_DECIMAL || ci.sqlDataType == PsqlNativeConstants.SQL_NUMERIC)
				{
					if (ci.Length != 0)
					{
						if (ci.m_scale != 0)
						{
							obj = Convert.ToDecimal(m_fetchBuf[m_bufPos][columnIndex], s_usCultureInfo);
						}
						else if (ci.IsSigned())
						{
							obj = Convert.ToInt64(m_fetchBuf[m_bufPos][columnIndex]);
						}
						else
						{
							obj = Convert.ToUInt64(m_fetchBuf[m_bufPos][columnIndex]);
						}
					}
					else
					{
						obj = null;
					}
				}
				else if (ci.sqlDataType == PsqlNativeConstants.SQL_INTEGER && !ci.IsSigned())
				{
					obj = Convert.ToUInt32(m_fetchBuf[m_bufPos][columnIndex]);
				}
				else if (ci.sqlDataType == PsqlNativeConstants.SQL_BIT)
				{
					obj = Convert.ToBoolean(m_fetchBuf[m_bufPos][columnIndex]);
				}
				else if (ci.sqlDataType == PsqlNativeConstants.SQL_TINYINT)
				{
					if (ci.Length != 0)
					{
						if (ci.IsSigned())
						{
							obj = Convert.ToSByte(m_fetchBuf[m_bufPos][columnIndex]);
						}
						else
						{
							obj = Convert.ToByte(m_fetchBuf[m_bufPos][columnIndex]);
						}
					}
					else
					{
						obj = null;
					}
				}
			}
			else
			{
				obj = null;
			}
			
			return obj;
		}
		
		public virtual void  UpdateObject(int columnIndex, object value_Renamed)
		{
			throw PsqlException.create(PsqlExceptionReason.ERR_SQL_RESULTSET_NOT_UPDATABLE);
		}
		
		/// <summary>
		/// Read the response from a fetch. Forward-only cursor version.
		/// </summary>
		public virtual void ReadFrom(LnaResponse res)
		{
			m_bufCount = 0;
			m_bufPos = 0;
			// get number of columns returned by the latest fetch
            int cc = m_cis.Count;
            int nrows = res.ReadInt32 ();
			res.ReadInt32 ();
			res.ReadInt32 ();

            if (nrows == 0 || cc == 0)
            {
                return;
            }
            // check if we need to resize the buffer
            if (m_rowStats == null || m_rowStats.Length != m_nextFetchSize)
            {
                m_rowStats = new short [m_nextFetchSize];
            }
            if ((m_fetchBuf == null) || (m_fetchBuf.Length != nrows) || (m_fetchBuf[0].Length != cc))
            {
                m_fetchBuf = new object [nrows][];
                for (int i = 0; i < nrows; i++)
                {
                    m_fetchBuf[i] = new object [m_cis.Count];
                }
            }
            m_fetchBuf = new object [nrows][];
            for (int i = 0; i < nrows; i++)
            {
                m_fetchBuf[i] = new object [cc];
            }
            // read row stat buffer
            for (int i = 0; i < m_nextFetchSize; i++)
            {
                m_rowStats[i] = res.ReadInt16();
            }

            if (nrows > 0)
            {
                for (int i = 0; i < nrows; i++)
                {
                    if (m_rowStats[i] != SQL_ROW_NOROW)
                    {
                        for (int j = 0; j < cc; j++)
                        {
                            m_fetchBuf[i][j] = m_cis.GetItem(j).ReadValueFrom(res);
                        }
                        m_bufCount++;
                    }
                    else
                    {
                        for (int j = 0; j < cc; j++)
                        {
                            // fill up the data with null
                            m_fetchBuf[i][j] = null;
                        }
                    }
                }
            }
			// store the fetch size obtained in this fetch - shouldn't change unless the user
			// set the fetch size to a row set size value
			m_fetchSize = m_nextFetchSize;
		}
		
		public virtual void  ReadFrom(LnaResponse res, ColumnInfoSet cis)
		{
			throw PsqlException.create(PsqlExceptionReason.ERR_NOT_IMPL);
		}
		
		private bool ValidRow()
		{
			// fit classical result set, but we also support the
			// values below in the .NET
			if ((m_curRow >= 1 && m_curRow < ResultCacheConst.ROW_AFTER_LAST) || (m_curRow <= -1 && m_curRow > ResultCacheConst.ROW_BEFORE_FIRST))
			{
				return true;
			}
			return false;
		}
		
		private void  DoFetch()
		{
			// doing a forward fetch by passing 1
			m_lnaStmt.ExtendedFetch(PsqlConstants.SQL_FETCH_NEXT, BUF_START, m_cis, this);
		}
		
		private void  CloseStream()
		{
			if (m_curStream != null)
			{
				try
				{
					m_curStream.Close();
				}
				catch
				{
				}
				m_curStream = null;
			}
		}
		
		private void  CheckBuffers()
		{
			int fetchSize = m_fetchSize;
			if (m_fetchBuf == null || m_fetchBuf.Length != fetchSize)
			{
				object[] tmp = (m_fetchBuf != null)?m_fetchBuf[BUF_START]:null;
				m_fetchBuf = new object[fetchSize][] ;
				for (int i = 0; i < fetchSize; i++)
				{
					m_fetchBuf[i] = new object[m_cis.Count];
				}
				if (tmp != null)
				{
					m_fetchBuf[BUF_START] = tmp;
				}
			}
		}
		
		private void  FreeBuffers()
		{
			m_fetchBuf = null;
		}

		/// <summary>
		/// row status of a row that holds no data
		/// </summary>
		private const short SQL_ROW_NOROW = 3;
		
		private static System.Globalization.CultureInfo s_usCultureInfo = new System.Globalization.CultureInfo("en-US");
    }
}
