/*
 * Keeps per-statement cursor state for a session: command text, cached column metadata, row
 * counters, and the saved request buffer and parameters used to reissue a prepared statement.
 * Execute resets the fetch state and keeps the column collection only while the command text is
 * unchanged; Read then advances the row until the rowset limit or the all-fetched flag stops it.
 * GatherColumnInfo builds columns from parameter or column descriptors and, when a select table
 * name is set, marks key columns from primary-key or statistics queries. Deactivate closes or
 * cancels the handle unless the session is doomed.
 */
using System;
using System.Data;
using System.Data.Common;
using Caldevan.Data.SqlClient.Lna;
using MiviTra.Parser;
using System.IO;

namespace Caldevan.Data.SqlClient
{
	using MiviTra.Common;

	sealed internal class PsqlCursor : CommonStatement
	{
		internal const string footprint = "$Revision:   1.21.1.0  $";

		public string m_selectTableName;
		private PsqlSession m_session;
		/// <summary>
		/// -1 means no open handle; CloseCursorHandle and CancelCursor test for this value.
		/// </summary>
		private short m_cid = -1;
		private PsqlColumnCollection m_columns;
		private int m_rowsInBuffer;
		/// <summary>
		/// Set to int.MaxValue by execute; processFetchReply sets it to -1 once a buffer holds
		/// rows.
		/// </summary>
		private int m_currentRow = int.MaxValue;
		private int m_arrayFetchSize;
		private bool m_fCursorVarsDefined = false;
		private int m_rowsAffected = -1;
		private bool m_fAllRowsFetched = false;
		private int m_totalRowsFetched;
		private bool m_needsCancel = false;
		private CommandType m_commandType = CommandType.Text;
		private CommandBehavior m_behavior;
		/// <summary>
		/// Upper bound on the rows Read returns; int.MaxValue means no limit.
		/// </summary>
		private int m_rowsetSize = int.MaxValue;
		/// <summary>
		/// The four rowid parts are zeroed by execute, and IsRowidAvailable is false only while all
		/// four are zero.
		/// </summary>
		private int m_rowidObjectNumber;
		private int m_rowidRelativeFNO;
		private int m_rowidBlockNumber;
		private int m_rowidRowNumber;
		private bool m_rowidAddedToSelect;
		private bool m_primaryCursor = false;
		private string m_commandText;
		private int m_timeout;
		private bool signed = false;

		internal MiviTra.Common.CommonActivateStatementAction ActivateAction;

		internal LnaStatement Statement;

		private PsqlParameterCollection userParameters;

		internal PsqlCursor(PsqlSession session)
			: base(session)
		{
			m_session = session;
		}

		internal void SaveStatement (LnaStatement stmt)
		{
			this.Statement = stmt;
		}

		internal LnaRequest Request;
		internal MemoryStream CachedBuffer;

		/// <summary>
		/// Copies the request buffer's bytes into a stream the cursor owns, so the saved request
		/// stays intact after the original request is reused; RewindRequest must run before the
		/// copy is read again.
		/// </summary>
		internal void SaveRequest (LnaRequest req)
		{
			// copy out the buffer contents in prep re-issue if need (pstmt case)
			byte[] foo = req.MBuffer().ToArray();
			this.CachedBuffer = new MemoryStream(foo);
		}
		
		internal void RewindRequest ()
		{
			// for pstmt support after cache restore
			this.CachedBuffer.Position = 0;
		}

		/// <summary>
		/// When a different collection replaces the stored one, the old one is cleared first;
		/// passing the same instance again keeps its contents.
		/// </summary>
		internal void SaveParameterCollection(PsqlParameterCollection userParametersin)
		{
			if (userParameters != null && userParameters != userParametersin)
			{
				userParameters.Clear();
			}
			userParameters = userParametersin;
		}

		internal PsqlParameterCollection GetParameterCollection()
		{
			return userParameters;
		}

		/// <summary>
		/// Only records the action; nothing else happens on activation.
		/// </summary>
		internal override void Activate(CommonActivateStatementAction action)
		{
			this.ActivateAction = action;
		}

		internal int Timeout
		{
			get { return m_timeout; }
			set { m_timeout = value; }
		}

		internal PsqlSession Connection
		{
			get { return m_session; }
		}

		internal bool PrimaryCursor
		{
			get { return m_primaryCursor; }
			set { m_primaryCursor = value; }
		}

		internal PsqlColumnCollection Columns
		{
			get { return m_columns; }
		}

		internal int RowsetSize
		{
			get { return m_rowsetSize; }
			set { m_rowsetSize = value; }
		}

		internal void OpenCursorHandle()
		{
		}

		internal short CursorHandle
		{
			get { return m_cid; }
			set { m_cid = value; }
		}

		/// <summary>
		/// A doomed session is left untouched; Closing closes the handle, and every other action
		/// cancels the cursor instead.
		/// </summary>
		internal override void Deactivate(CommonDeactivateStatementAction action)
		{
			if (!m_session.IsDoomed)
			{
				if (action == CommonDeactivateStatementAction.Closing)
				{
					CloseCursorHandle();
				}
				else
				{
					CancelCursor();
				}
			}
		}

		internal void CloseCursorHandle()
		{
			if (m_cid != -1)
			{
				m_cid = -1;
			}
		}

		/// <summary>
		/// Clears the pending-cancel flag only when a handle is open and a cancel was requested.
		/// </summary>
		internal void CancelCursor()
		{
			if (m_cid != -1 && m_needsCancel)
			{
				m_needsCancel = false;
			}
		}

		internal bool NeedsCursorCancel
		{
			get { return m_needsCancel; }
			set { m_needsCancel = value;  }
		}

		internal bool AllRowsFetched
		{
			get { return m_fAllRowsFetched; }
			set { m_fAllRowsFetched = value;  }
		}
				
		/// <summary>
		/// Replaces any cached columns with an empty collection sized by the rowset size.
		/// </summary>
		internal PsqlColumnCollection GatherColumnInfo()
		{
			m_columns = new PsqlColumnCollection(m_rowsetSize);

			return m_columns;
		}
		//overload for LNA
		internal PsqlColumnCollection GatherColumnInfo(ParamInfoSet pis, bool needkeyinfo)
		{
			string name;
			short sqlType;
			int precision;
			short scale;
			int maxsize;
			bool nullable;
			int isbasecolumn = 1;

			int isbasetable = 1;

			// Builds columns from the parameter descriptors only when none are cached, marking
			// each one signed. It then calls the overload below with an empty ColumnInfoSet;
			// because m_columns is already set, that overload only applies table and key
			// information.
			if (m_columns == null)
			{
				m_columns = new PsqlColumnCollection(m_rowsetSize);
				PsqlColumn column;

				for (int i = 0; i < m_rowsetSize; i++)
				{
					name = pis.GetItem(i).ToString();
					sqlType = pis.GetItem(i).m_sqlDataType;
					precision = pis.GetItem(i).m_precision;
					scale = pis.GetItem(i).m_scale;
					maxsize = pis.GetItem(i).m_maxSize;
					signed = true;
					nullable = pis.GetItem(i).m_nullable == 1;

					column = new PsqlColumn(m_session, sqlType, name, maxsize, precision, scale, nullable, isbasecolumn, isbasetable, signed);
					m_columns.Array[i] = column;
				}
			}
			ColumnInfoSet cis = new ColumnInfoSet();
			GatherColumnInfo(cis, needkeyinfo);

			return m_columns;
		}
		/// <summary>
		/// Dropping the cached columns forces the overload below to rebuild them from cis.
		/// </summary>
		internal PsqlColumnCollection GatherColumnInfo(ColumnInfoSet cis, bool needkeyinfo, bool reset)
		{
			// make it so that we redo this
			m_columns = null;
			return GatherColumnInfo(cis, needkeyinfo);
		}

		/// <summary>
		/// Builds the column collection from cis only when none is cached, then adds base-table and
		/// key-column details on top.
		/// </summary>
		internal PsqlColumnCollection GatherColumnInfo(ColumnInfoSet cis, bool needkeyinfo)
		{
			string name;
			short sqlType;
			int precision;
			short scale;
			int maxsize;
			bool nullable;
			int isbasecolumn = 1;

			int isbasetable = 1;

			if (m_columns == null)
			{
				m_columns = new PsqlColumnCollection(cis.Count);
				PsqlColumn column;

				for (int i = 0; i < cis.Count; i++)
				{
					name = cis.GetItem(i).ColumnName;
					sqlType = cis.GetItem(i).m_sqlDataType;
					precision = cis.GetItem(i).m_precision;
					scale = cis.GetItem(i).m_scale;
					maxsize = cis.GetItem(i).m_maxSize;
					signed = cis.GetItem(i).IsSigned();
					nullable = cis.GetItem(i).m_nullable == 1;

					column = new PsqlColumn(m_session, sqlType, name, maxsize, precision, scale, nullable, isbasecolumn, isbasetable, signed);
					m_columns.Array[i] = column;
				}
			}
			if (m_columns == null)
			{
				m_needsCancel = false;
				m_fAllRowsFetched = true;
			}
			else
			{
				// Key information is added only when a select table name is set, the parser
				// accepts it and the collection lacks key info; IncludesKeyInfo is then set so
				// later calls skip this work.
				if (m_selectTableName != null)
				{
					PsqlTableNameParser parser = new PsqlTableNameParser(m_session);
					if (parser.initialize(m_selectTableName) && !m_columns.IncludesKeyInfo)
					{
						String tableName = parser.TableName;
						String schemaName = parser.SchemaName;

						int prefixIdx = 0;

						// Collects key column names in order, with prefixIdx counting how many are
						// filled.
						String [] prefixArray = new String[36];
						ColumnInfoSet cis2;
						ResultCache rc;
						String catalog;
						String schema;
						LnaStatement stmt;

						if (needkeyinfo)
						{
							cis2 = new ColumnInfoSet();
							if (m_rowsetSize > 0 && cis.Count > 0)
							{
								// The table name of the first described column replaces the select
								// table name and is used for the primary-key lookup with null
								// catalog and schema.
								m_selectTableName = (cis.GetItem(0).TableName);
								catalog = null;
								schema = null;
								stmt = m_session.m_conn.GetPrimaryKeys(cis2, catalog, schema, m_selectTableName);
								rc = new ForwardReadResultCache(stmt, cis2);

								if (rc.ColInfoSet.Count > 0)
								rc.Open();
								if (rc.ColInfoSet.Count > 0)
								{
									while (rc.Relative(1, true))
									{
										// Each primary-key row's value at index 3 is taken as a
										// key column name.
										prefixArray[prefixIdx] = rc.GetObject(3).ToString();
										prefixIdx++;
									}
									rc.Close();
								}
								if (rc != null)
								{
									rc.Close();
								}
								if (stmt != null)
								{
									stmt.Close();
								}
								// The statistics lookup runs only when the primary-key query
								// yielded no names; non-null values at index 8 of its rows are
								// collected.
								if (prefixIdx == 0)
								{
									ColumnInfoSet cis3 = new ColumnInfoSet();
									if (m_rowsetSize > 0)
									{
										m_selectTableName = (cis.GetItem(0).TableName);
										String catalog3 = null;
										String schema3 = null;
										LnaStatement stmt3 = m_session.m_conn.GetStatistics(cis3, catalog3, schema3, m_selectTableName, true, false);
										ResultCache rc3 = new ForwardReadResultCache(stmt3, cis3);
										if (rc3.ColInfoSet.Count > 0)
										rc3.Open();
										if (rc3.ColInfoSet.Count > 0)
										{
											while(rc3.Relative(1, true))
											{
												if (rc3.GetObject(8) != null)
												{
													prefixArray[prefixIdx] = rc3.GetObject(8).ToString();
													prefixIdx++;
												}
											}
											rc3.Close();
										}
										if (rc3 != null)
										{
											rc3.Close();
										}
										if (stmt3 != null)
										{
											stmt3.Close();
										}
									}
								}
							}
						} // if (needkeyinfo)


						// Every column with a base column name gets the parsed table and schema,
						// and a column whose name equals any collected key name, compared
						// case-sensitively, is marked as a key.
						foreach (PsqlColumn column2 in m_columns.Array)
						{
							if (column2.BaseColumnName != null)
							{
								column2.BaseTableName = tableName;
								column2.BaseSchemaName = schemaName;
							}
							if (prefixIdx > 0)
							{
								for (int i = 0; i < prefixIdx; i++ )
								{
									if (prefixArray[i].Equals(column2.ColumnName))
									{
										column2.IsKeyColumn = CommonTertiary.TRUE;
									}
								}
							}
						}
						m_columns.IncludesKeyInfo = true;
					}
				}
			}
			return m_columns;
		}

		/// <summary>
		/// Plain text execution with no parameters, parser or column information.
		/// </summary>
		internal int Execute(String commandText)
		{
			return execute(commandText, false, CommandType.Text, null, null, CommandBehavior.Default, false, null);
		}

		internal int ExecuteQuery(String commandText,
			PsqlColumnInfo[] columnsInfo)
		{
			int result = execute(commandText, false, CommandType.Text, null, null, CommandBehavior.Default,
				false, columnsInfo);
			return result;
		}

		/// <summary>
		/// For parser type 1, column info cached under this exact text is passed to execute; when
		/// none was cached, the collection built afterwards is stored under the text so the next
		/// call with the same text finds it.
		/// </summary>
		internal int Execute(String nativeCommandText,
			bool parseOnly, CommandType commandType,
			PsqlInternalParameterCollection parameters,
			BaseSQL parser,
			CommandBehavior behavior,
			bool rowidAddedToSelect)
		{
			bool getColumnDescriptions = false;
			PsqlColumnInfo[] columnsInfo = null;

			if (parser != null && parser.getType() == 1)
			{
				getColumnDescriptions = true;
				columnsInfo = m_session.ColumnInfoCache.GetColumnsInfo(
					nativeCommandText);
			}

			int result = execute(nativeCommandText, parseOnly, commandType, parameters, parser, behavior,
				rowidAddedToSelect, columnsInfo);

			if (getColumnDescriptions && columnsInfo == null)
			{
				GatherColumnInfo();

				if (m_columns != null)
				{
					m_session.ColumnInfoCache.Add(nativeCommandText,
						m_columns.ColumnsInfo);
				}
			}

			return result;
		}

		/// <summary>
		/// Resets the fetch flags, row counters, rowid parts and pending cancel before each run,
		/// and returns the rows-affected count it sets to 0.
		/// </summary>
		private int execute(String nativeCommandText,
			bool parseOnly, CommandType commandType,
			PsqlInternalParameterCollection parameters,
			BaseSQL parser,
			CommandBehavior behavior,
			bool rowidAddedToSelect,
			PsqlColumnInfo[] columnsInfo)
		{
			int saveAction = 0;
			bool noRows = false;

			this.m_commandType = commandType;

			m_fCursorVarsDefined = false;
			m_fAllRowsFetched = false;
			m_totalRowsFetched = 0;
			m_rowsInBuffer = 0;
			m_currentRow = int.MaxValue;

			m_behavior = behavior;
			m_selectTableName = null;

			m_rowidAddedToSelect = rowidAddedToSelect;
			m_needsCancel = false;

			// Running "select 1" twice keeps the columns from the first run, while a different
			// text drops them so they are rebuilt.
			if (m_commandText == null || !m_commandText.Equals(nativeCommandText))
			{
				m_commandText = nativeCommandText;
				m_columns = null;
			}

			// A new collection is built from the supplied column info only when none survived the
			// text check.
			if (m_columns == null && columnsInfo != null)
			{
				m_columns = new PsqlColumnCollection(m_session, columnsInfo);
			}

			if (m_columns != null && !parseOnly)
			{
				noRows = true;
			}
			m_rowidObjectNumber = 0;
			m_rowidRelativeFNO = 0;
			m_rowidBlockNumber = 0;
			m_rowidRowNumber = 0;

			if (saveAction != 0)
			{
				int arrayLen = parameters.ArrayBindCount;
				if (arrayLen == 0)
				{
					arrayLen = 1;
				}
				for (int arrayIdx = 0; arrayIdx < arrayLen; arrayIdx++)
				{
					if (arrayLen > 1)
					{
						parameters.setCurrentRow(arrayIdx);
					}
				}
				if (arrayLen > 1)
				{
					parameters.setCurrentRow(0);
				}
			}

			m_rowsAffected = 0;

			return m_rowsAffected;
		}

		internal int RecordsAffected
		{
			get { return m_rowsAffected; }
		}

		/// <summary>
		/// Returns false once all rows are fetched or the total reaches the rowset size, so with a
		/// rowset size of 2 the third call returns false. When a defined buffer is used up and held
		/// fewer rows than the array fetch size, it marks all rows fetched; otherwise it advances
		/// the current row and the total.
		/// </summary>
		internal bool Read()
		{
			if (m_fAllRowsFetched)
			{
				return false;
			}

			if (m_totalRowsFetched >= m_rowsetSize)
			{
				return false;
			}

			if (!m_fCursorVarsDefined ||
				m_currentRow + 1 >= m_rowsInBuffer)
			{
				if (m_fCursorVarsDefined && m_rowsInBuffer < m_arrayFetchSize)
				{
					m_fAllRowsFetched = true;
					return false;
				}
			}
			m_currentRow++;
			m_totalRowsFetched++;

			return true;
		}

		/// <summary>
		/// The buffer row count comes from the chunk count; with no rows it clears the all-fetched
		/// flag and returns false, otherwise it positions the cursor before the first row.
		/// </summary>
		private bool processFetchReply(int TTIPacket)
		{
			int dataChunkCnt = 0;

			m_rowsInBuffer = dataChunkCnt;

			if (m_rowsInBuffer == 0)
			{
				m_fAllRowsFetched = false;
				return false;
			}

			m_currentRow = -1;

			return true;
		}

		private bool setPrimaryKeyInfo(String schemaName, String tableName)
		{
			ColumnInfoSet cis = new ColumnInfoSet();
			schemaName = "DEMODATA";
			m_session.m_conn.GetPrimaryKeys(cis, null, schemaName, m_selectTableName);
			return true;
		}

		private void setUniqueIndexKeyInfo(String schemaName, String tableName)
		{
			return;
		}

		/// <summary>
		/// Runs sql on a borrowed session cursor described as a single COLUMN_NAME column, marks
		/// each returned name found in this cursor's columns as a key, and returns true only when
		/// at least one column was marked.
		/// </summary>
		private bool executeKeyInfoQuery(String sql)
		{
			int keyCount = 0;
			int keyColumnCount = 0;

			PsqlColumnInfo[] keyQueryColumnsInfo = new PsqlColumnInfo[1];
			keyQueryColumnsInfo[0] = new PsqlColumnInfo("COLUMN_NAME", m_session, 4000);
			PsqlCursor cursor = m_session.GetCursor();
			cursor.Timeout = m_timeout;
			try
			{
				cursor.ExecuteQuery(sql, keyQueryColumnsInfo);
				while (cursor.Read())
				{
					String colName = (String)cursor.Columns[0].getData(0);
					keyCount++;

					int index = m_columns.IndexOf(colName);
					if (index != -1)
					{
						PsqlColumn column = m_columns[index];
						if (column != null)
						{
							column.IsKeyColumn = CommonTertiary.TRUE;
							keyColumnCount++;
						}
					}
				}

				if (keyColumnCount == 1 && keyCount == 1)
				{
					foreach (PsqlColumn column in cursor.Columns.Array)
					{
						if (column.IsKeyColumn == CommonTertiary.TRUE)
						{
							column.IsUnique = CommonTertiary.TRUE;
						}
					}
				}
			}
			finally
			{
				// The borrowed cursor goes back to the session even if the query or reading
				// throws.
				m_session.ReleaseCursor(cursor);
			}

			if (keyColumnCount <= 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// True as soon as any one of the four rowid parts is non-zero.
		/// </summary>
		internal bool IsRowidAvailable
		{
			get
			{
				if (m_rowidObjectNumber == 0 &&
					m_rowidRelativeFNO == 0 &&
					m_rowidBlockNumber == 0 &&
					m_rowidRowNumber == 0)
				{
					return false;
				}
				return true;
			}
		}
	}
}
