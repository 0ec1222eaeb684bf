/*
 * Wraps one server-side connection handle in the Lna request/response protocol. ReadFrom loads the
 * handle, the connection info, the type and table-type sets and the two option blocks from one
 * response. The request methods each build an LnaRequest with a function code followed by the
 * handle, send it through m_session.Request and read the reply. The catalog queries return a new
 * LnaStatement and also fill a ColumnInfoSet supplied by the caller from the same response. A zero
 * handle means closed, so ReadFrom has to run before requests carry a real handle, and an
 * IOException from any exchange is turned into the exception built by
 * PsqlException.createLnaServerException.
 */
using System.IO;

namespace Caldevan.Data.SqlClient.Lna
{
	internal class LnaConnection : LnaObject
	{
		/// <summary>
		/// Server-side connection handle: zero means closed. ReadFrom sets it, and a Disconnect
		/// that succeeds clears it.
		/// </summary>
		private int m_handle;

		private ConnectionInfo m_connInfo;

		private TypeInfoSet m_typeInfoSet;

		private TableTypeSet m_tableTypeSet;

		internal virtual ConnectionInfo ConnInfo 
		{
			get 
			{
				return m_connInfo;
			}
		}

		internal virtual TypeInfoSet TypeInfoSet 
		{
			get 
			{
				return m_typeInfoSet;
			}
		}

		internal virtual TableTypeSet TableTypeSet 
		{
			get 
			{
				return m_tableTypeSet;
			}
		}

		private ConnectionOptions m_connOpts;

		private StatementOptions m_stmtOpts;

		internal virtual ConnectionOptions ConnOpts 
		{
			get 
			{
				return m_connOpts;
			}
		}

		internal virtual StatementOptions StmtOpts 
		{
			get 
			{
				return m_stmtOpts;
			}
		}

		internal LnaConnection(LnaEnvironment env) : 
				base(env)
		{
			
			m_connInfo = new ConnectionInfo();
			m_typeInfoSet = new TypeInfoSet();
			m_tableTypeSet = new TableTypeSet();
			
			// ConnectionOptions gets this connection, unlike the other parts, which are built with
			// no arguments.
			m_connOpts = new ConnectionOptions(this);
			m_stmtOpts = new StatementOptions();

			// Starting at zero makes a new connection report closed until ReadFrom stores a real
			// handle.
			m_handle = 0;
		}

		internal virtual bool ScrollCapable()
		{
			// Returns true when any one of three tests fails: concurrency is not 1, bit 1 of the
			// scroll options is clear, or bit 16 is clear. For example, concurrency 1 with options
			// 17 (1|16) passes all three and gives false, while options 1 has bit 16 clear and
			// gives true.
			if ((m_connInfo.m_scrollConcurrency != 1)||
				((m_connInfo.m_scrollOptions & 1)==0)||
				((m_connInfo.m_scrollOptions & 16)==0))
			{
				return true;
			} 
			else 
			{
				return false;
			}
		}

		internal virtual bool UpdateCapable()
		{
			return false;
		}

		internal override void Close()
		{
			// The check skips closing twice. base.Close runs first, then Disconnect sends the
			// disconnect request while m_handle still holds the handle.
			if (IsClosed() == false)
			{
				base.Close();
				Disconnect();
			}
		}

		internal override bool IsClosed()
		{
			// Any nonzero handle counts as open, including one left behind when Disconnect
			// swallowed an LnaException.
			return m_handle == 0;
		}

		/* LNA_CONNECTION */
		public virtual void ReadFrom(LnaResponse res)
		{
			// The fields are read one after another from the same stream, so this order must match
			// the server's layout exactly; moving any read would misalign every read after it.
			m_handle= res.ReadInt32();
			m_connInfo.ReadFrom(res);
			m_typeInfoSet.ReadFrom(res);
			m_tableTypeSet.ReadFrom(res);
			// Skips 200 bytes that sit between the table-type set and the connection options; the
			// bytes are not kept.
			res.ReadBytes(200);
			m_connOpts.ReadFrom(res);
			m_stmtOpts.ReadFrom(res);
		}

		/* LnaDbcDisconnect */
		public virtual void Disconnect()
		{
			// Each request method resets m_errorsCleared before it talks to the server.
			m_errorsCleared = false;
			try
			{
				LnaRequest req = new LnaRequest(this);
				req.Function = 10;
				req.Write(m_handle);
				
				m_session.Request(req);
				// The handle is cleared only after the request returns. If an LnaException is
				// thrown, this line is skipped and the handle stays nonzero.
				m_handle = 0;
			}
			catch (LnaException) 
			{
				//---- close connection does not return errors
			}
			catch (System.IO.IOException e)
			{
				// Only IO failures escape Disconnect. Protocol errors reported as LnaException are
				// ignored here, as the catch above notes.
				throw PsqlException.createLnaServerException(e.ToString());		
			}
		}
		/* LnaDbcGetConnAttr */
		internal virtual int GetConnOpt(short optionNumber)
		{
			m_errorsCleared = false;
			int optionValue = -1;
			try
			{
				LnaRequest req = new LnaRequest(this);
				req.Function = 19;
				req.Write(m_handle);
				req.Write(optionNumber);
				
				LnaResponse resp = m_session.Request(req);
				// The option value comes first in the response and is read before CheckError
				// inspects the rest of the reply.
				optionValue = resp.ReadInt32();

				CheckError(resp);
			}
			catch (System.IO.IOException e)
			{
				throw PsqlException.createLnaServerException(e.ToString());		
			}
			return optionValue;
		}

		/* LnaDbcSetConnAttr */
		internal virtual void SetConnOpt(short optionNumber, int value)
		{
			m_errorsCleared = false;
			try
			{
				LnaRequest req = new LnaRequest(this);
				req.Function = 33;
				req.Write(m_handle);
				req.Write(optionNumber);
				// Both SetConnOpt overloads send function 33 with the handle and the option
				// number; only the encoding of the value differs. This one writes an integer
				// through VarData.
				VarData.WriteIntTo(req, value);
				LnaResponse resp = m_session.Request(req);
				CheckError(resp);
			}
			catch (System.IO.IOException e)
			{
				throw PsqlException.createLnaServerException(e.ToString());		
			}
		}

		internal virtual void SetConnOpt(short optionNumber, string value)
		{
			m_errorsCleared = false;
			try
			{
				LnaRequest req = new LnaRequest(this);
				req.Function = 33;
				req.Write(m_handle);
				req.Write(optionNumber);
				// The string overload writes the value as a null-terminated string through
				// VarData.
				VarData.WriteNullTermStringTo(req, value);
				LnaResponse resp = m_session.Request(req);
				CheckError(resp);
			}
			catch (System.IO.IOException e)
			{
				throw PsqlException.createLnaServerException(e.ToString());		
			}
		}

		/* LnaDbcAllocStmt */
		internal virtual LnaStatement AllocStmt()
		{
			m_errorsCleared = false;
			try
			{
				LnaRequest req = new LnaRequest(this);
				req.Function = 1;
				req.Write(m_handle);
				
				LnaResponse resp = m_session.Request(req);
				// The new statement reads its own state from the response before CheckError looks
				// at the reply. The statement is returned only if CheckError returns normally.
				LnaStatement stmt = new LnaStatement(this);
				stmt.ReadFrom(resp);

				CheckError(resp);

				return stmt;
			}
			catch (System.IO.IOException e)
			{
				throw PsqlException.createLnaServerException(e.ToString());		
			}
		}

		/* LnaDbcTransact */
		internal virtual void Transact(short type)
		{
			m_errorsCleared = false;
			try
			{
				LnaRequest req = new LnaRequest(this);
				req.Function = 46;
				req.Write(m_handle);
				req.Write(type);
				
				LnaResponse resp = m_session.Request(req);
				CheckError(resp);
			}
			catch (System.IO.IOException e)
			{
				throw PsqlException.createLnaServerException(e.ToString());		
			}
		}

		/* LnaDbcGetTables */
		internal virtual LnaStatement GetTables(
			ColumnInfoSet cis,
			string catalog,
			string schema,
			string pattern,
			string[] types)
		{
			m_errorsCleared = false;
			
			System.Text.StringBuilder sb=null;
			
			// Joins the table types with a comma after each one, so {"TABLE","VIEW"} becomes
			// "TABLE,VIEW,". A null or empty array leaves sb null, and a null string is sent in
			// its place.
			if ((types!=null)&&(types.Length!=0))
			{
				sb = new System.Text.StringBuilder(128);
			
				for(int i=0; i<types.Length; i++)
				{
					sb.Append(types[i]);
					sb.Append(',');
				}
			}
			
			try
			{
				LnaRequest req = new LnaRequest(this);
				req.Function = 44;
				req.Write(m_handle);
				
				req.WriteString(catalog, req.Encoding);
				req.WriteString(schema, req.Encoding);
				req.WriteString(pattern, req.Encoding);
				// The strings are written in a fixed order: catalog, schema, pattern, then the
				// joined types, all with the request's own encoding.
				req.WriteString((sb==null)?null:sb.ToString(), req.Encoding);
				((BinaryWriter)req).Write(false);
				
				// This is the pattern shared by every catalog query: the statement is read from
				// the response, then the ColumnInfoSet from the same response, then CheckError
				// runs. The two ReadFrom calls must keep this order.
				LnaResponse resp = m_session.Request(req);
				LnaStatement stmt = new LnaStatement(this);
				stmt.ReadFrom(resp);
				cis.ReadFrom(resp);

				CheckError(resp);

				return stmt;
			}
			catch (System.IO.IOException e)
			{
				throw PsqlException.createLnaServerException(e.ToString());		
			}
		}

		/* LnaDbcGetColumns */
		internal virtual LnaStatement GetColumns(
			ColumnInfoSet cis,
			string catalog,
			string schema,
			string table,
			string column)
		{
			m_errorsCleared = false;
			try
			{
				LnaRequest req = new LnaRequest(this);
				req.Function = 7;
				req.Write(m_handle);
				
				req.WriteString(catalog, req.Encoding);
				req.WriteString(schema, req.Encoding);
				req.WriteString(table, req.Encoding);
				req.WriteString(column, req.Encoding);
				((BinaryWriter)req).Write(false);
				
				LnaResponse resp = m_session.Request(req);
				LnaStatement stmt = new LnaStatement(this);
				stmt.ReadFrom(resp);
				cis.ReadFrom(resp);

				CheckError(resp);

				return stmt;
			}
			catch (System.IO.IOException e)
			{
				throw PsqlException.createLnaServerException(e.ToString());		
			}
		}

		/* LnaDbcGetSpecialColumns */
		internal virtual LnaStatement GetSpecialColumns(
			ColumnInfoSet cis,
			string catalog,
			string schema,
			string table,
			int scope,
			bool nullable,
			int colType)
		{
			m_errorsCleared = false;
			try
			{
				LnaRequest req = new LnaRequest(this);
				req.Function = 37;
				req.Write(m_handle);
				
				// Unlike the other catalog requests, GetSpecialColumns writes the column type
				// first, as a short, before the catalog strings. scope is then written as a short
				// and nullable as 1 or 0.
				req.Write((short)colType);
				req.WriteString(catalog, req.Encoding);
				req.WriteString(schema, req.Encoding);
				req.WriteString(table, req.Encoding);
				req.Write((short)scope);
				// The bool becomes a 16-bit value: true is 1 and false is 0.
				req.Write(nullable ? (short)1 : (short)0);
				((BinaryWriter)req).Write(false);
				
				LnaResponse resp = m_session.Request(req);
				LnaStatement stmt = new LnaStatement(this);
				stmt.ReadFrom(resp);
				cis.ReadFrom(resp);

				CheckError(resp);

				return stmt;
			}
			catch (System.IO.IOException e)
			{
				throw PsqlException.createLnaServerException(e.ToString());		
			}
		}
		
		/* LnaDbcGetProcedures */
		internal virtual LnaStatement GetProcedures(
			ColumnInfoSet cis,
			string catalog,
			string schema,
			string procedure)
		{
			m_errorsCleared = false;
			try
			{
				LnaRequest req = new LnaRequest(this);
				req.Function = 30;
				req.Write(m_handle);
				
				req.WriteString(catalog, req.Encoding);
				req.WriteString(schema, req.Encoding);
				req.WriteString(procedure, req.Encoding);
				((BinaryWriter)req).Write(false);
				
				LnaResponse resp = m_session.Request(req);
				LnaStatement stmt = new LnaStatement(this);
				stmt.ReadFrom(resp);
				cis.ReadFrom(resp);

				CheckError(resp);

				return stmt;
			}
			catch (System.IO.IOException e)
			{
				throw PsqlException.createLnaServerException(e.ToString());		
			}
		}

		/* LnaDbcGetProcedureColumns */
		internal virtual LnaStatement GetProcedureColumns(
			ColumnInfoSet cis,
			string catalog,
			string schema,
			string procedure, 
			string column)
		{
			m_errorsCleared = false;
			try
			{
				LnaRequest req = new LnaRequest(this);
				req.Function = 28;
				req.Write(m_handle);
				
				req.WriteString(catalog, req.Encoding);
				req.WriteString(schema, req.Encoding);
				req.WriteString(procedure, req.Encoding);
				req.WriteString(column, req.Encoding);
				((BinaryWriter)req).Write(false);
				
				LnaResponse resp = m_session.Request(req);
				LnaStatement stmt = new LnaStatement(this);
				stmt.ReadFrom(resp);
				cis.ReadFrom(resp);

				CheckError(resp);

				return stmt;
			}
			catch (System.IO.IOException e)
			{
				throw PsqlException.createLnaServerException(e.ToString());		
			}
		}

		/* LnaDbcGetStatistics */
		internal virtual LnaStatement GetStatistics(
			ColumnInfoSet cis,
			string catalog,
			string schema,
			string table,
			bool unique,
			bool approx)
		{
			m_errorsCleared = false;
			try
			{
				LnaRequest req = new LnaRequest(this);
				req.Function = 40;
				req.Write(m_handle);
				
				req.WriteString(catalog, req.Encoding);
				req.WriteString(schema, req.Encoding);
				req.WriteString(table, req.Encoding);
				// These two flags use the reverse of nullable's mapping in GetSpecialColumns:
				// unique=true writes 0 and false writes 1, and approx works the same way.
				req.Write(unique ? (short)0 : (short)1);
				req.Write(approx ? (short)0 : (short)1);
				((BinaryWriter)req).Write(false);
				
				LnaResponse resp = m_session.Request(req);
				LnaStatement stmt = new LnaStatement(this);
				stmt.ReadFrom(resp);
				cis.ReadFrom(resp);

				CheckError(resp);

				return stmt;
			}
			catch (System.IO.IOException e)
			{
				throw PsqlException.createLnaServerException(e.ToString());		
			}
		}

		/* LnaDbcGetPrimaryKeys */
		internal virtual LnaStatement GetPrimaryKeys(
			ColumnInfoSet cis,
			string catalog,
			string schema,
			string table)
		{
			m_errorsCleared = false;
			try
			{
				LnaRequest req = new LnaRequest(this);
				req.Function = 26;
				req.Write(m_handle);
				
				req.WriteString(catalog, req.Encoding);
				req.WriteString(schema, req.Encoding);
				req.WriteString(table, req.Encoding);
				((BinaryWriter)req).Write(false);
				
				LnaResponse resp = m_session.Request(req);
				LnaStatement stmt = new LnaStatement(this);
				stmt.ReadFrom(resp);
				cis.ReadFrom(resp);

				CheckError(resp);

				return stmt;
			}
			catch (System.IO.IOException e)
			{
				throw PsqlException.createLnaServerException(e.ToString());		
			}
		}

		/* LnaDbcGetForeignKeys */
		internal virtual LnaStatement GetForeignKeys(
			ColumnInfoSet cis,
			string primaryCatalog,
			string primarySchema,
			string primaryTable,
			string foreignCatalog,
			string foreignSchema,
			string foreignTable)
		{
			m_errorsCleared = false;
			try
			{
				LnaRequest req = new LnaRequest(this);
				req.Function = 16;
				req.Write(m_handle);
				
				// The six names go out as the primary catalog, schema and table, then the foreign
				// catalog, schema and table; swapping the two groups changes which side of the key
				// the server matches.
				req.WriteString(primaryCatalog, req.Encoding);
				req.WriteString(primarySchema, req.Encoding);
				req.WriteString(primaryTable, req.Encoding);
				req.WriteString(foreignCatalog, req.Encoding);
				req.WriteString(foreignSchema, req.Encoding);
				req.WriteString(foreignTable, req.Encoding);
				((BinaryWriter)req).Write(false);
				
				LnaResponse resp = m_session.Request(req);
				LnaStatement stmt = new LnaStatement(this);
				stmt.ReadFrom(resp);
				cis.ReadFrom(resp);

				CheckError(resp);

				return stmt;
			}
			catch (System.IO.IOException e)
			{
				throw PsqlException.createLnaServerException(e.ToString());		
			}
		}

		internal override LnaException GetErrors()
		{
			// Errors are fetched for this connection's handle, with 0 as the second argument.
			return GetErrors(m_handle, 0);
		}
	}
}
