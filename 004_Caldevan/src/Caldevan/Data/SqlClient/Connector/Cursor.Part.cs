namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Requests on a statement handle. Each call reuses the cursor's request writer and reply
	/// reader, so calls on one cursor must not overlap.
	/// </summary>
	internal partial class Cursor
	{
		/// <summary>
		/// A new cursor takes the session's statement options; its handle is 0 until
		/// ReadCursorId reads the one the server assigned.
		/// </summary>
		internal Cursor(Session session) : base(session)
		{
			cursorId = 0;
			state = new CursorState(this, session.State);
			response = new PacketWriter(this);
			reader = new PacketReader();
		}

		/// <summary>
		/// Frees the statement on the server.
		/// </summary>
		internal void Close()
		{
			Flush();
		}

		private void StartRequest(int function)
		{
			isDone = false;
			response.ResetToBodyStart();
			response.HeaderId = function;
			response.WriteInt32(cursorId);
		}

		private PacketReader Send()
		{
			return connection.ExecuteInto(response, reader);
		}

		/// <summary>
		/// Free statement (18): 0 closes the open result, 1 drops the handle, 2 unbinds, 3 resets
		/// the parameters. Option 1 clears the handle even when the server reports an error.
		/// </summary>
		internal void SendRequest(short option)
		{
			try
			{
				StartRequest(18);
				response.WriteInt16(option);
				Send();
				if (option == 1)
				{
					cursorId = 0;
				}
			}
			catch (ProtocolException)
			{
				if (option == 1)
				{
					cursorId = 0;
				}
			}
		}

		/// <summary>
		/// Set statement option (35).
		/// </summary>
		internal void SetOption(short option, int value)
		{
			StartRequest(35);
			response.WriteInt16(option);
			ParameterCodec.WriteInt(response, value);
			CheckError(Send());
		}

		/// <summary>
		/// Prepare (25): the reply describes the result columns and the parameter markers.
		/// </summary>
		internal void Prepare(string sql, DeletionSet columns, ParameterInfoList parameters)
		{
			StartRequest(25);
			response.WriteString(sql, encoding);
			response.WriteBoolean(false);
			PacketReader reply = Send();
			columns.Read(reply);
			parameters.ReadEntries(reply);
			CheckError(reply);
		}

		/// <summary>
		/// Execute (14) of the prepared statement; returns the rows affected.
		/// </summary>
		internal int Execute(ParameterValueList values)
		{
			StartRequest(14);
			values.WriteValues(response);
			response.WriteBoolean(false);
			PacketReader reply = Send();
			short status = reply.ReturnCode;
			values.ReadValues(reply);
			int rows = reply.ReadInt32();
			if (status == -15)
			{
				rows = SendParameters(values);
			}
			else
			{
				CheckError(reply);
			}
			return rows;
		}

		/// <summary>
		/// Execute direct (13); returns the rows affected. With reuse the request saved by
		/// WriteCursorHeader goes out again.
		/// </summary>
		internal int ExecuteDirect(string sql, ParameterValueList values, DeletionSet columns, ParameterInfoList parameters, bool reuse)
		{
			PacketReader reply;
			if (reuse)
			{
				isDone = false;
				request.HeaderId = 13;
				request.WriteBoolean(false);
				reply = connection.ExecuteInto(request, reader);
			}
			else
			{
				StartRequest(13);
				response.WriteString(sql, encoding);
				values.WriteValues(response);
				response.WriteBoolean(false);
				reply = Send();
			}
			short status = reply.ReturnCode;
			columns.Read(reply);
			parameters.ReadEntries(reply);
			values.ReadValues(reply);
			int rows = reply.ReadInt32();
			return FinishExecute(reply, status, values, rows);
		}

		/// <summary>
		/// The end of a reply to 13 or to a catalog call: -15 asks for the data-at-execution
		/// parameters (their count of rows is returned); 1 is an error only when GetErrors
		/// returns one.
		/// </summary>
		private int FinishExecute(PacketReader reply, short status, ParameterValueList values, int rows)
		{
			if (status == -15)
			{
				rows = SendParameters(values);
			}
			else if (status == 1)
			{
				// A warning counts as an error here.
				ProtocolException error = GetError();
				if (error != null)
				{
					throw ToPsqlException(error);
				}
			}
			else
			{
				CheckError(reply);
			}
			return rows;
		}

		/// <summary>
		/// Rows affected by the last Execute.
		/// </summary>
		internal int RowsAffected
		{
			get
			{
				return rowsAffected;
			}
		}

		private int rowsAffected;

		/// <summary>
		/// Runs sql by execute direct with the given parameters; columns receives the result's
		/// description. Returns the cursor over the rows, or null when the statement returns no
		/// columns (RowsAffected then holds its count).
		/// </summary>
		internal ResultSetCursor Execute(string sql, ParameterValueList values, DeletionSet columns)
		{
			rowsAffected = ExecuteDirect(sql, values, columns, new ParameterInfoList(), false);
			return (columns.Count > 0) ? new ResultSetCursor(this, columns) : null;
		}

		/// <summary>
		/// Next result (76), skipping results without columns; null when no result with columns
		/// is left.
		/// </summary>
		internal ResultSetCursor NextResult(DeletionSet columns)
		{
			do
			{
				StartRequest(76);
				response.WriteBoolean(false);
				PacketReader reply = Send();
				if (reply.ReturnCode == -16)
				{
					return null;
				}
				CheckError(reply);
				columns.Read(reply);
			} while (columns.Count == 0);
			return new ResultSetCursor(this, columns);
		}

		/// <summary>
		/// Extended fetch (66) of the next rowset; sender reads the rows. No data (-16) is not an
		/// error.
		/// </summary>
		internal short SendRequest(short fetchType, int row, DeletionSet columns, ILnaSender sender)
		{
			StartRequest(66);
			response.WriteInt16(fetchType);
			response.WriteInt32(row);
			response.WriteBoolean(false);
			response.WriteBoolean(false);
			columns.WriteBindings(response);
			// One bookmark binding is always announced; with bookmarks off it is all zeros.
			response.WriteInt32(1);
			if (state.UseBookmarks == 1)
			{
				response.WriteInt16((short)-18);
				response.WriteInt32(4);
				response.WriteInt16((short)0);
			}
			else
			{
				response.WriteInt16((short)0);
				response.WriteInt32(0);
				response.WriteInt16((short)0);
			}
			PacketReader reply = Send();
			short status = reply.ReturnCode;
			if (status != -16)
			{
				CheckError(reply);
			}
			sender.Send(reply);
			return status;
		}

		/// <summary>
		/// Set position (67) on a row of the last rowset (1-based), before its long columns are
		/// read. Options 0, 1 and 3 send the row's status; the cursor writes no row values.
		/// </summary>
		internal short SendRequest(short position, short option, short lockType, DeletionSet columns, ParameterValueList values, short[] rowStatus, object[] row, bool[] columnStatus)
		{
			StartRequest(67);
			response.WriteInt16(position);
			response.WriteInt16(option);
			response.WriteInt16(lockType);
			response.WriteBoolean(false);
			response.WriteInt16((short)0);
			response.WriteInt32(-1);
			columns.WriteBindings(response);
			response.WriteInt32(1);
			response.WriteInt16((short)-18);
			response.WriteInt32(4);
			response.WriteInt16((short)0);
			if (option == 0 || option == 1 || option == 3)
			{
				response.WriteInt32(2);
				response.WriteInt32(2);
				response.WriteInt16(rowStatus[position - 1]);
			}
			else
			{
				response.WriteInt32(0);
				response.WriteInt32(-1);
			}
			PacketReader reply = Send();
			// The row count comes first; a short follows only when it is not 0.
			int rows = reply.ReadInt32();
			reply.ReadInt32();
			short deleted = (rows != 0) ? reply.ReadInt16() : (short)0;
			if (reply.ReturnCode == -15)
			{
				SendParameters(values);
			}
			else
			{
				CheckError(reply);
			}
			return deleted;
		}

		/// <summary>
		/// Get long data (21): one chunk of a column (1-based) into buffer; returns the bytes
		/// read, -1 for NULL, 0 when nothing is left.
		/// </summary>
		internal int ReadChunk(short column, short type, int size, byte[] buffer)
		{
			StartRequest(21);
			response.WriteInt16(column);
			response.WriteInt16(type);
			response.WriteInt32(size);
			response.WriteBoolean(false);
			PacketReader reply = Send();
			short status = reply.ReturnCode;
			int read = ParameterCodec.ReadBinary(reply, buffer);
			if (status != -16)
			{
				CheckError(reply);
			}
			return read;
		}

		/// <summary>
		/// Put data (32) of one chunk of a streamed parameter.
		/// </summary>
		internal void WriteChunk(short type, byte[] data, int count)
		{
			StartRequest(32);
			ParameterCodec.WriteBytes(response, type, data, count);
			response.WriteBoolean(false);
			CheckError(Send());
		}

		/// <summary>
		/// Put data (32) of a whole value; its type code follows from the value.
		/// </summary>
		internal void WriteValue(short type, object value)
		{
			StartRequest(32);
			ParameterCodec.WriteValue(response, value);
			response.WriteBoolean(false);
			CheckError(Send());
		}

		/// <summary>
		/// Answers the server's requests for data at execution: each request (-15) gets the next
		/// streamed parameter, or a NULL when none is left. Returns the final rows affected.
		/// </summary>
		private int SendParameters(ParameterValueList values)
		{
			int index = 0;
			int count = values.Count;
			int rows;
			while ((rows = StartParameterData()) == -2)
			{
				ParameterValue value = null;
				for (; index < count; ++index)
				{
					value = values.GetValue(index);
					if (value.HasStream())
					{
						break;
					}
				}
				if (index < count)
				{
					WriteParameter(value.BindType, value.Value);
					++index;
				}
				else
				{
					WriteParameter((short)1, null);
				}
			}
			return rows;
		}

		/// <summary>
		/// Param data (24): -2 while the server needs more data, else the rows affected.
		/// </summary>
		private int StartParameterData()
		{
			StartRequest(24);
			PacketReader reply = Send();
			bool needData = reply.ReturnCode == -15;
			int rows = reply.ReadInt32();
			if (!needData)
			{
				CheckError(reply);
			}
			return needData ? -2 : rows;
		}
	}
}
