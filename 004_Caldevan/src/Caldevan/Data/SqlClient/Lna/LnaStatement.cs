/*
 * Runs SQL statements on a server statement handle by building numbered function requests, sending
 * them through the session and decoding the replies into column, parameter and row objects. The
 * handle comes from a response via ReadFrom, and a zero handle means closed. One request object
 * and one response object are reused by most calls, so each call must finish before the next
 * starts. Execute, ExecDirect and the catalog calls pass into SendParams when the server returns
 * LNA_NeedData. SendParams then loops on StartParamData and uses PutLongData to stream long values
 * in chunks until the server stops asking.
 */
namespace Caldevan.Data.SqlClient.Lna
{
    using System;
    using System.Text;
    using System.Data.OleDb;
    using System.IO;

    /// <summary>
    /// Wraps one server-side statement that belongs to an LnaConnection. Each operation writes a
    /// function code and the handle into m_req, sends it with m_session.Request and then reads
    /// m_res in the fixed order the server returns fields. Failures that arrive as IOException come
    /// back out as PsqlException built from the exception text.
    /// </summary>
    internal class LnaStatement : LnaObject
    {
        /// <summary>
        /// Used as a char count for StreamReader buffers and as a byte count for Stream buffers in
        /// PutLongData. A block that fills exactly this many units tells the loop that more data
        /// may follow.
        /// </summary>
        protected internal const int CHUNK_SIZE = 8192;

        /// <summary>
        /// Server statement handle, written right after the function code in most requests. It
        /// stays zero until ReadFrom sets it. FreeStmt(1) resets it to zero, and IsClosed treats
        /// zero as closed.
        /// </summary>
        private int m_handle;
        /// <summary>
        /// Changed only after the server accepts the name in the CursorName setter, so a rejected
        /// name leaves the old value in place.
        /// </summary>
        private String m_cursorName;
        /// <summary>
        /// Built from the connection's statement options when the statement is created.
        /// ExtendedFetch reads UseBookmarks from it to choose the bookmark binding it sends.
        /// </summary>
        private StatementOptions m_stmtOpts;
        /// <summary>
        /// Shared request buffer. Each method clears it with ReInit before writing its own fields,
        /// so its contents only last until the next call. Get_Request hands out this same live
        /// object.
        /// </summary>
        private LnaRequest m_req;
        /// <summary>
        /// Set only by Use_Request. Only the reuse branch of ExecDirect sends it.
        /// </summary>
        private LnaRequest m_req_cached;
        /// <summary>
        /// Shared response buffer. It holds the last reply until the next Request call overwrites
        /// it.
        /// </summary>
        private LnaResponse m_res;

        /// <summary>
        /// The handle starts at zero, so the statement reports itself closed until ReadFrom reads a
        /// real handle from a server response.
        /// </summary>
        internal LnaStatement(LnaConnection conn) : base(conn)
        {
            m_handle = 0;
            m_stmtOpts = new StatementOptions(this, conn.StmtOpts);
            m_req = new LnaRequest(this);
            m_res = new LnaResponse();
        }

        /// <summary>
        /// Gives back the parent object cast to LnaConnection. The cast fails if the parent is any
        /// other type.
        /// </summary>
        internal virtual LnaConnection LnaConnection
        {
            get { return (LnaConnection)m_parent; }
        }

        internal virtual StatementOptions StmtOpts
        {
            get { return m_stmtOpts; }
        }

        /// <summary>
        /// Reading returns the last accepted name. Setting sends function 34 with the handle and
        /// the name in LNA_STR_ENCODING, and stores the name only after CheckError passes.
        /// </summary>
        internal virtual String CursorName
        {
            get
            {
                return this.m_cursorName;
            }

            set
            {
                // Reset before the round trip, the same way the other request methods do it.
                m_errorsCleared = false;
                try
                {
                    m_req.ReInit();
                    m_req.Function = 34;
                    m_req.Write(m_handle);
                    m_req.WriteString(value, LnaConstants.LNA_STR_ENCODING);
                    m_session.Request(m_req, m_res);
                    CheckError(m_res);
                    m_cursorName = value;
                }
                catch (System.IO.IOException e)
                {
                    // Transport failures are turned into a server exception that carries the
                    // IOException text, so callers see one exception type for every function call
                    // in this class.
                    throw PsqlException.createLnaServerException(e.ToString());
                }
            }
        }

        /// <summary>
        /// Wraps the caller's stream as a second request object. ExecDirect with reuse set to true
        /// sends it in place of rebuilding m_req.
        /// </summary>
        internal void Use_Request(MemoryStream memstream)
        {
            m_req_cached = new LnaRequest(memstream);
        }

        /// <summary>
        /// Returns the shared request itself, not a snapshot. The next ReInit in any method here
        /// replaces whatever a caller reads from it.
        /// </summary>
        internal LnaRequest Get_Request()
        {
            return m_req;
        }

        /// <summary>
        /// Scrolling support is a connection property, so this asks the parent connection.
        /// </summary>
        internal virtual bool ScrollCapable()
        {
            LnaConnection conn = (LnaConnection)m_parent;
            return conn.ScrollCapable();
        }

        /// <summary>
        /// Acts only on an open handle, which makes a second Close a no-op. The base close runs
        /// first, then FreeStmt(1) frees the server statement and zeroes the handle.
        /// </summary>
        internal override void Close()
        {
            if (!IsClosed())
            {
                base.Close();
                FreeStmt(1);
            }
        }

        /// <summary>
        /// Zero is the closed state, set by the constructor and by FreeStmt with option 1.
        /// </summary>
        internal override bool IsClosed()
        {
            return m_handle == 0;
        }

        /// <summary>
        /// Reads the next 32-bit integer from the response as the server statement handle. This is
        /// what moves the statement from closed to open.
        /// </summary>
        public virtual void ReadFrom(LnaResponse res)
        {
            m_handle = res.ReadInt32();
        }

        /// <summary>
        /// The name is the literal prefix followed by the handle in lowercase hex. For example,
        /// handle 255 gives the prefix plus "ff". It is assigned through the property so the server
        /// registers it before the field changes.
        /// </summary>
        internal virtual void GenerateCursorName()
        {
            string cursorName = "JDBC_CUR" +
                            Convert.ToString(m_handle, 16);
            this.CursorName = cursorName;
        }

        /// <summary>
        /// Sends function 4 with only the handle. PutLongDataChunk calls this when a chunk send
        /// raises OleDbException, before it rethrows.
        /// </summary>
        internal virtual void CancelStmt()
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 4;
                m_req.Write(m_handle);
                m_session.Request(m_req, m_res);
                CheckError(m_res);
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Sends function 18 with the handle and the option, and does not call CheckError. With
        /// option 1 the handle is zeroed both on success and when an LnaException is raised, so the
        /// statement counts as closed even if the server refused. For other options an LnaException
        /// is swallowed and the handle is kept.
        /// </summary>
        internal virtual void FreeStmt(short option)
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 18;
                m_req.Write(m_handle);
                m_req.Write(option);
                m_session.Request(m_req, m_res);
                if (option == 1)
                {
                    m_handle = 0;
                }
            }
            catch (LnaException)
            {
                if (option == 1)
                {
                    m_handle = 0;
                }
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Sends function 22 with the handle and the option number.
        /// </summary>
        internal virtual int GetStmtOpt(short optionNumber)
        {
            m_errorsCleared = false;
            int optionValue = -1;
            try
            {
                m_req.ReInit();
                m_req.Function = 22;
                m_req.Write(m_handle);
                m_req.Write(optionNumber);
                m_session.Request(m_req, m_res);
                while (m_res.Read() != -1);
                // The loop above reads the response until Read returns -1, so the error check runs
                // on a fully consumed reply.
                CheckError(m_res);
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
            return optionValue;
        }

        /// <summary>
        /// Sends function 35 with the handle and the option number. The value goes through
        /// VarData.WriteIntTo rather than a plain Write, so it is encoded in the variable-data
        /// format.
        /// </summary>
        internal virtual void SetStmtOpt(short optionNumber,
                        int value_Renamed)
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 35;
                m_req.Write(m_handle);
                m_req.Write(optionNumber);
                VarData.WriteIntTo(m_req, value_Renamed);
                m_session.Request(m_req, m_res);
                CheckError(m_res);
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Sends function 25 with the SQL in the connection's Encoding, not LNA_STR_ENCODING,
        /// followed by a false flag. The reply carries column info first and then parameter
        /// descriptions, and both are read before the return code is acted on.
        /// </summary>
        internal virtual void Prepare(String sql,
                    ColumnInfoSet cis, ParamDescSet pds)
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 25;
                m_req.Write(m_handle);
                m_req.WriteString(sql, this.Encoding);
                m_req.Write(false); //SchemaOnly
                m_session.Request(m_req, m_res);
                // The return code is captured before the body is read, so both result sets are
                // loaded even when the prepare failed.
                short returnCode = m_res.ReturnCode;
                cis.ReadFrom(m_res);
                pds.ReadFrom(m_res);
                // For return code -19 the statement's errors are fetched and SQLState is parsed as
                // an integer. For example, "42000" becomes 42000, and a non-numeric state throws
                // inside the empty catch and leaves 0. Both numbers go into the thrown exception.
                if (returnCode == -19)
                {
                    LnaException lex = GetErrors();
                    int dbErrCodeExt = 0;
                    try
                    {
                        dbErrCodeExt = Convert.ToInt32(lex.SQLState);
                    }
                    catch
                    {
                        // could not parse value into dbErrCodeExt; ignore and continue
                    }
                    throw PsqlException.createLnaServerException(lex.errno, dbErrCodeExt, lex.ToString());
                }
                // Any other return code goes through the standard error check.
                CheckError(m_res);
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        // Sends a prepare operation to the server to get the columns of a query computed
        internal virtual void Columns(String sql, ColumnInfoSet cis)
        {
            // Builds the same function 25 request as Prepare but reads only the column info.
            // Parameter descriptions and the return code are left unread and CheckError is not
            // called, so a server error does not throw here.
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 25;
                m_req.Write(m_handle);
                m_req.WriteString(sql, this.Encoding);
                m_req.Write(false); //SchemaOnly
                m_session.Request(m_req, m_res);
                cis.ReadFrom(m_res);
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Sends function 14 with the handle, the parameter values and a false flag. The reply
        /// gives output parameter values, which pis.ReadFrom loads, and then a 32-bit row count.
        /// </summary>
        internal virtual int Execute(ParamInfoSet pis)
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 14;
                m_req.Write(m_handle);
                pis.WriteTo(m_req);
                m_req.Write(false);  //Return Extended Error
                m_session.Request(m_req, m_res);
                short returnCode = m_res.ReturnCode;
                pis.ReadFrom(m_res);
                int rowsAffected = m_res.ReadInt32();
                // LNA_NeedData means the server wants long parameter data. SendParams streams it,
                // and the count from the final StartParamData reply replaces the first count.
                // Without this branch, long parameters would never reach the server.
                if (returnCode == LnaConstants.LNA_NeedData)
                {
                    rowsAffected = SendParams(pis);
                }
                else
                {
                    CheckError(m_res);
                }
                return rowsAffected;
            }
            catch (IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Runs SQL in one step and reads column info, parameter descriptions, output parameters
        /// and the row count, in that order, from the reply. The reuse flag chooses between the
        /// cached request and a freshly built m_req.
        /// </summary>
        internal virtual int ExecDirect(String sql, ParamInfoSet pis, ColumnInfoSet cis, ParamDescSet pds, bool reuse)
        {
            m_errorsCleared = false;
            try
            {
                // The reuse branch does not call ReInit and does not write the handle, SQL or
                // parameters. It sets the function code, appends a false flag and sends whatever
                // the stream passed to Use_Request already holds.
                if (reuse)
                {
                    m_req_cached.Function = 13;
                    m_req_cached.Write(false);
                    m_session.Request(m_req_cached, m_res);
                }
                else
                {
                    // This branch writes the handle, the SQL in the connection encoding, the
                    // parameter values and a trailing false flag.
                    m_req.ReInit();
                    m_req.Function = 13;
                    m_req.Write(m_handle);
                    m_req.WriteString(sql, this.Encoding);
                    pis.WriteTo(m_req);
                    m_req.Write(false); //Return Extended Error
                    m_session.Request(m_req, m_res);
                }

                short returnCode = m_res.ReturnCode;
                cis.ReadFrom(m_res);
                pds.ReadFrom(m_res);
                pis.ReadFrom(m_res);
                int rowsAffected = m_res.ReadInt32();

                // Return codes are handled in this order: LNA_NeedData streams long parameters,
                // -19 throws with errno and the parsed SQLState, 1 throws with the error text
                // only, and anything else goes to CheckError.
                if (returnCode == LnaConstants.LNA_NeedData)
                {
                    rowsAffected = SendParams(pis);
                }
                else if (returnCode == -19)
                {
                    LnaException lex = GetErrors();
                    int dbErrCodeExt = 0;
                    try
                    {
                        dbErrCodeExt = Convert.ToInt32(lex.SQLState);
                    }
                    catch
                    {
                        // could not parse value into dbErrCodeExt; ignore and continue
                    }
                    throw PsqlException.createLnaServerException(lex.errno, dbErrCodeExt, lex.ToString());
                }
                else if (returnCode == 1)
                {
                    LnaException lex = GetErrors();
                    throw PsqlException.createLnaServerException(lex.ToString());
                }
                else
                {
                    CheckError(m_res);
                }
                return rowsAffected;
            }
            catch (LnaException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        // Function for odbc schema support:
        // Function takes tableQualifier, tableOwner, tableName and tableType;
        // constructs request to stmt handler and calls request-response
        // Note: empty strings at the parameter stream are passed as Nulls

        internal virtual int ExecRPCTablesSP1(ColumnInfoSet cis, PsqlParameterCollection parms)
        {
            // Each name parameter is read with Convert.ToString, which also turns a null value
            // into an empty string, so a missing value goes out as null the same way an empty one
            // does.
            m_errorsCleared = false;
            try
            {
                string strTableQualifier;
                if (Convert.ToString(parms["tableQualifier"].Value) == "")
                {
                    strTableQualifier = null;
                }
                else
                {
                    strTableQualifier = Convert.ToString(parms["tableQualifier"].Value);
                }

                string strTableOwner;
                if (Convert.ToString(parms["tableOwner"].Value) == "")
                {
                    strTableOwner = null;
                }
                else
                {
                    strTableOwner = Convert.ToString(parms["tableOwner"].Value);
                }

                string strTableName;
                if (Convert.ToString(parms["tableName"].Value) == "")
                {
                    strTableName = null;
                }
                else
                {
                    strTableName = Convert.ToString(parms["tableName"].Value);
                }

                // Convert.ToInt32 turns null into 0 and "3" into 3. Text that cannot be parsed
                // throws FormatException, which neither catch block here wraps.
                int strTableType = Convert.ToInt32(parms["tableType"].Value);

                //construct request
                m_req.ReInit();
                // Function 64 takes the handle, the three names in LNA_STR_ENCODING, the 32-bit
                // table type and a trailing false flag, in that order.
                m_req.Function = 64;
                m_req.Write(m_handle);
                m_req.WriteString(strTableQualifier, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strTableOwner, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strTableName, LnaConstants.LNA_STR_ENCODING);

                m_req.Write(strTableType);
                m_req.Write(false);

                //send request
                m_session.Request(m_req, m_res);

                // Only column info is read from the reply. The result count stays -1 unless the
                // server asks for long data, in which case SendParams supplies it using the
                // collection's pis.
                short returnCode = m_res.ReturnCode;

                //Read Columns
                cis.ReadFrom(m_res);

                //Now for params
                int rowsAffected = -1;

                if (returnCode == LnaConstants.LNA_NeedData)
                {
                    rowsAffected = SendParams(parms.pis);
                }
                else if (returnCode == -19)
                {
                    LnaException lex = GetErrors();
                    int dbErrCodeExt = 0;
                    try
                    {
                        dbErrCodeExt = Convert.ToInt32(lex.SQLState);
                    }
                    catch
                    {
                        // could not parse value into dbErrCodeExt; ignore and continue
                    }
                    throw PsqlException.createLnaServerException(lex.errno, dbErrCodeExt, lex.ToString());
                }
                else if (returnCode == 1)
                {
                    LnaException lex = GetErrors();
                    throw PsqlException.createLnaServerException(lex.ToString());
                }
                else
                {
                    // Codes other than LNA_NeedData, -19 and 1 go through the standard error
                    // check. After that check passes, the method returns -1.
                    CheckError(m_res);
                }

                return rowsAffected;
            }
            catch (LnaException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }

        }

        internal virtual int ExecRPCColumnsSP1(ColumnInfoSet cis, PsqlParameterCollection parms)
        {
            // Four names are read, and each one becomes null when it converts to an empty string:
            // qualifier, owner, table and column.
            m_errorsCleared = false;
            try
            {
                string strTableQualifier;
                if (Convert.ToString(parms["tableQualifier"].Value) == "")
                {
                    strTableQualifier = null;
                }
                else
                {
                    strTableQualifier = Convert.ToString(parms["tableQualifier"].Value);
                }

                string strTableOwner;
                if (Convert.ToString(parms["tableOwner"].Value) == "")
                {
                    strTableOwner = null;
                }
                else
                {
                    strTableOwner = Convert.ToString(parms["tableOwner"].Value);
                }

                string strTableName;
                if (Convert.ToString(parms["tableName"].Value) == "")
                {
                    strTableName = null;
                }
                else
                {
                    strTableName = Convert.ToString(parms["tableName"].Value);
                }

                string strColumnName;
                if (Convert.ToString(parms["columnName"].Value) == "")
                {
                    strColumnName = null;
                }
                else
                {
                    strColumnName = Convert.ToString(parms["columnName"].Value);
                }

                //construct request
                m_req.ReInit();
                // Function 56 writes the four names in the same order they were read, followed by
                // the false flag.
                m_req.Function = 56;
                m_req.Write(m_handle);
                m_req.WriteString(strTableQualifier, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strTableOwner, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strTableName, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strColumnName, LnaConstants.LNA_STR_ENCODING);
                m_req.Write(false); //Return Extended Error

                //send request
                m_session.Request(m_req, m_res);

                // The return code is read before the column info, and the same four-way branch as
                // the other catalog calls decides between SendParams, the two error throws and
                // CheckError.
                short returnCode = m_res.ReturnCode;

                //Read Columns
                cis.ReadFrom(m_res);

                //Now for params
                int rowsAffected = -1;

                if (returnCode == LnaConstants.LNA_NeedData)
                {
                    rowsAffected = SendParams(parms.pis);
                }
                else if (returnCode == -19)
                {
                    LnaException lex = GetErrors();
                    int dbErrCodeExt = 0;
                    try
                    {
                        dbErrCodeExt = Convert.ToInt32(lex.SQLState);
                    }
                    catch
                    {
                        // could not parse value into dbErrCodeExt; ignore and continue
                    }
                    throw PsqlException.createLnaServerException(lex.errno, dbErrCodeExt, lex.ToString());
                }
                else if (returnCode == 1)
                {
                    LnaException lex = GetErrors();
                    throw PsqlException.createLnaServerException(lex.ToString());
                }
                else
                {
                    CheckError(m_res);
                }

                return rowsAffected;
            }
            catch (LnaException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }

        }

        internal virtual int ExecRPCForeignKeysSP1(ColumnInfoSet cis, PsqlParameterCollection parms)
        {
            // Six names are read, and an empty conversion becomes null for each. The keys used are
            // tableQualifier, tableOwner, primaryTableName and three foreign-table keys.
            m_errorsCleared = false;
            try
            {
                string strTableQualifier;
                if (Convert.ToString(parms["tableQualifier"].Value) == "")
                {
                    strTableQualifier = null;
                }
                else
                {
                    strTableQualifier = Convert.ToString(parms["tableQualifier"].Value);
                }

                string strTableOwner;
                if (Convert.ToString(parms["tableOwner"].Value) == "")
                {
                    strTableOwner = null;
                }
                else
                {
                    strTableOwner = Convert.ToString(parms["tableOwner"].Value);
                }

                string strPrimaryTableName;
                if (Convert.ToString(parms["primaryTableName"].Value) == "")
                {
                    strPrimaryTableName = null;
                }
                else
                {
                    strPrimaryTableName = Convert.ToString(parms["primaryTableName"].Value);
                }

                string strForeignTableQualifier;
                if (Convert.ToString(parms["foreignTableQualifier"].Value) == "")
                {
                    strForeignTableQualifier = null;
                }
                else
                {
                    strForeignTableQualifier = Convert.ToString(parms["foreignTableQualifier"].Value);
                }

                string strForeignTableOwnerName;
                if (Convert.ToString(parms["foreignTableOwnerName"].Value) == "")
                {
                    strForeignTableOwnerName = null;
                }
                else
                {
                    strForeignTableOwnerName = Convert.ToString(parms["foreignTableOwnerName"].Value);
                }

                string strForeignTableName;
                if (Convert.ToString(parms["foreignTableName"].Value) == "")
                {
                    strForeignTableName = null;
                }
                else
                {
                    strForeignTableName = Convert.ToString(parms["foreignTableName"].Value);
                }

                //construct request
                m_req.ReInit();
                // Function 57 expects the primary-side qualifier, owner and table first, then the
                // foreign-side qualifier, owner and table. Swapping the two groups changes which
                // side the server filters on.
                m_req.Function = 57;
                m_req.Write(m_handle);

                m_req.WriteString(strTableQualifier, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strTableOwner, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strPrimaryTableName, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strForeignTableQualifier, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strForeignTableOwnerName, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strForeignTableName, LnaConstants.LNA_STR_ENCODING);

                m_req.Write(false); //Return Extended Error

                //send request
                m_session.Request(m_req, m_res);

                // The return code is captured first. Column info is then read, and the branch
                // below decides whether long data is streamed or an error is raised.
                short returnCode = m_res.ReturnCode;

                //Read Columns
                cis.ReadFrom(m_res);

                //Now for params
                int rowsAffected = -1;

                if (returnCode == LnaConstants.LNA_NeedData)
                {
                    rowsAffected = SendParams(parms.pis);
                }
                else if (returnCode == -19)
                {
                    LnaException lex = GetErrors();
                    int dbErrCodeExt = 0;
                    try
                    {
                        dbErrCodeExt = Convert.ToInt32(lex.SQLState);
                    }
                    catch
                    {
                        // could not parse value into dbErrCodeExt; ignore and continue
                    }
                    throw PsqlException.createLnaServerException(lex.errno, dbErrCodeExt, lex.ToString());
                }
                else if (returnCode == 1)
                {
                    LnaException lex = GetErrors();
                    throw PsqlException.createLnaServerException(lex.ToString());
                }
                else
                {
                    CheckError(m_res);
                }

                return rowsAffected;
            }
            catch (LnaException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }

        }

        internal virtual int ExecRPCStatisticsSP1(ColumnInfoSet cis, PsqlParameterCollection parms)
        {
            // Qualifier, owner and table name follow the same empty-to-null rule. The index value
            // is converted as well but never written to the request.
            m_errorsCleared = false;
            try
            {
                string strTableQualifier;
                if (Convert.ToString(parms["tableQualifier"].Value) == "")
                {
                    strTableQualifier = null;
                }
                else
                {
                    strTableQualifier = Convert.ToString(parms["tableQualifier"].Value);
                }

                string strTableOwner;
                if (Convert.ToString(parms["tableOwner"].Value) == "")
                {
                    strTableOwner = null;
                }
                else
                {
                    strTableOwner = Convert.ToString(parms["tableOwner"].Value);
                }

                //not used for SP_Statistics
                string indexName;
                if (Convert.ToString(parms["index"].Value) == "")
                {
                    indexName = null;
                }
                else
                {
                    indexName = Convert.ToString(parms["index"].Value);
                }

                string strTableName;
                if (Convert.ToString(parms["tableName"].Value) == "")
                {
                    strTableName = null;
                }
                else
                {
                    strTableName = Convert.ToString(parms["tableName"].Value);
                }

                // Both flags are converted to short. For example, "1" becomes 1 and null becomes
                // 0, while values outside the short range throw OverflowException, which is not
                // wrapped here.
                short strUnique = Convert.ToInt16(parms["unique"].Value);

                short strAccuracy = Convert.ToInt16(parms["accuracy"].Value);

                //construct request
                m_req.ReInit();
                // Function 62 takes the handle, three names, the two short flags and a false flag,
                // in that order.
                m_req.Function = 62;
                m_req.Write(m_handle);

                m_req.WriteString(strTableQualifier, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strTableOwner, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strTableName, LnaConstants.LNA_STR_ENCODING);

                m_req.Write(strUnique);
                m_req.Write(strAccuracy);
                m_req.Write(false); //Return Extended Error

                //send request
                m_session.Request(m_req, m_res);

                // The handling after the send is the same as in the other catalog calls. The
                // result count is -1 unless SendParams runs.
                short returnCode = m_res.ReturnCode;

                //Read Columns
                cis.ReadFrom(m_res);

                //Now for params
                int rowsAffected = -1;

                if (returnCode == LnaConstants.LNA_NeedData)
                {
                    rowsAffected = SendParams(parms.pis);
                }
                else if (returnCode == -19)
                {
                    LnaException lex = GetErrors();
                    int dbErrCodeExt = 0;
                    try
                    {
                        dbErrCodeExt = Convert.ToInt32(lex.SQLState);
                    }
                    catch
                    {
                        // could not parse value into dbErrCodeExt; ignore and continue
                    }
                    throw PsqlException.createLnaServerException(lex.errno, dbErrCodeExt, lex.ToString());
                }
                else if (returnCode == 1)
                {
                    LnaException lex = GetErrors();
                    throw PsqlException.createLnaServerException(lex.ToString());
                }
                else
                {
                    CheckError(m_res);
                }

                return rowsAffected;
            }
            catch (LnaException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }

        }

        internal virtual int ExecRPCPrimaryKeysSP1(ColumnInfoSet cis, PsqlParameterCollection parms)
        {
            // Reads qualifier, owner and table from the keys tableQualifier, tableOwner and
            // primaryTableName, with empty conversions sent as null.
            m_errorsCleared = false;
            try
            {
                string strTableQualifier;
                if (Convert.ToString(parms["tableQualifier"].Value) == "")
                {
                    strTableQualifier = null;
                }
                else
                {
                    strTableQualifier = Convert.ToString(parms["tableQualifier"].Value);
                }

                string strTableOwner;
                if (Convert.ToString(parms["tableOwner"].Value) == "")
                {
                    strTableOwner = null;
                }
                else
                {
                    strTableOwner = Convert.ToString(parms["tableOwner"].Value);
                }

                string strPrimaryTableName;
                if (Convert.ToString(parms["primaryTableName"].Value) == "")
                {
                    strPrimaryTableName = null;
                }
                else
                {
                    strPrimaryTableName = Convert.ToString(parms["primaryTableName"].Value);
                }

                //construct request
                m_req.ReInit();
                // Function 58 takes exactly three names and the false flag.
                m_req.Function = 58;
                m_req.Write(m_handle);

                m_req.WriteString(strTableQualifier, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strTableOwner, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strPrimaryTableName, LnaConstants.LNA_STR_ENCODING);

                m_req.Write(false); //Return Extended Error

                //send request
                m_session.Request(m_req, m_res);

                // The return code is captured before the column info is read, which lets the error
                // branches run after cis is already filled.
                short returnCode = m_res.ReturnCode;

                //Read Columns
                cis.ReadFrom(m_res);

                //Now for params
                int rowsAffected = -1;

                if (returnCode == LnaConstants.LNA_NeedData)
                {
                    rowsAffected = SendParams(parms.pis);
                }
                else if (returnCode == -19)
                {
                    LnaException lex = GetErrors();
                    int dbErrCodeExt = 0;
                    try
                    {
                        dbErrCodeExt = Convert.ToInt32(lex.SQLState);
                    }
                    catch
                    {
                        // could not parse value into dbErrCodeExt; ignore and continue
                    }
                    throw PsqlException.createLnaServerException(lex.errno, dbErrCodeExt, lex.ToString());
                }
                else if (returnCode == 1)
                {
                    LnaException lex = GetErrors();
                    throw PsqlException.createLnaServerException(lex.ToString());
                }
                else
                {
                    CheckError(m_res);
                }

                return rowsAffected;
            }
            catch (LnaException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }

        }

        internal virtual int ExecRPCProceduresSP1(ColumnInfoSet cis, PsqlParameterCollection parms)
        {

            // Procedure qualifier, owner and name use the procQualifier, procOwner and procName
            // keys, with empty conversions sent as null.
            m_errorsCleared = false;
            try
            {
                string strProcQualifier;
                if (Convert.ToString(parms["procQualifier"].Value) == "")
                {
                    strProcQualifier = null;
                }
                else
                {
                    strProcQualifier = Convert.ToString(parms["procQualifier"].Value);
                }

                string strProcOwner;
                if (Convert.ToString(parms["procOwner"].Value) == "")
                {
                    strProcOwner = null;
                }
                else
                {
                    strProcOwner = Convert.ToString(parms["procOwner"].Value);
                }

                string strProcName;
                if (Convert.ToString(parms["procName"].Value) == "")
                {
                    strProcName = null;
                }
                else
                {
                    strProcName = Convert.ToString(parms["procName"].Value);
                }

                //construct request
                m_req.ReInit();
                // Function 60 takes the handle, three names in LNA_STR_ENCODING and a trailing
                // false flag.
                m_req.Function = 60;
                m_req.Write(m_handle);
                m_req.WriteString(strProcQualifier, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strProcOwner, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strProcName, LnaConstants.LNA_STR_ENCODING);
                m_req.Write(false);

                //send request
                m_session.Request(m_req, m_res);

                // The same return-code branch as the other catalog calls follows. LNA_NeedData
                // routes through SendParams with parms.pis.
                short returnCode = m_res.ReturnCode;

                //Read Columns
                cis.ReadFrom(m_res);

                //Now for params
                int rowsAffected = -1;

                if (returnCode == LnaConstants.LNA_NeedData)
                {
                    rowsAffected = SendParams(parms.pis);
                }
                else if (returnCode == -19)
                {
                    LnaException lex = GetErrors();
                    int dbErrCodeExt = 0;
                    try
                    {
                        dbErrCodeExt = Convert.ToInt32(lex.SQLState);
                    }
                    catch
                    {
                        // could not parse value into dbErrCodeExt; ignore and continue
                    }
                    throw PsqlException.createLnaServerException(lex.errno, dbErrCodeExt, lex.ToString());
                }
                else if (returnCode == 1)
                {
                    LnaException lex = GetErrors();
                    throw PsqlException.createLnaServerException(lex.ToString());
                }
                else
                {
                    CheckError(m_res);
                }

                return rowsAffected;
            }
            catch (LnaException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }

        }

        internal virtual int ExecRPCProcedureColumnsSP1(ColumnInfoSet cis, PsqlParameterCollection parms)
        {

            // Adds a fourth name from the colName key to the three procedure names. Each one
            // becomes null when empty.
            m_errorsCleared = false;
            try
            {
                string strProcQualifier;
                if (Convert.ToString(parms["procQualifier"].Value) == "")
                {
                    strProcQualifier = null;
                }
                else
                {
                    strProcQualifier = Convert.ToString(parms["procQualifier"].Value);
                }

                string strProcOwner;
                if (Convert.ToString(parms["procOwner"].Value) == "")
                {
                    strProcOwner = null;
                }
                else
                {
                    strProcOwner = Convert.ToString(parms["procOwner"].Value);
                }

                string strProcName;
                if (Convert.ToString(parms["procName"].Value) == "")
                {
                    strProcName = null;
                }
                else
                {
                    strProcName = Convert.ToString(parms["procName"].Value);
                }

                string strColName;
                if (Convert.ToString(parms["colName"].Value) == "")
                {
                    strColName = null;
                }
                else
                {
                    strColName = Convert.ToString(parms["colName"].Value);
                }

                //construct request
                m_req.ReInit();
                // Function 59 writes the four names in the order they were read, followed by the
                // false flag.
                m_req.Function = 59;
                m_req.Write(m_handle);
                m_req.WriteString(strProcQualifier, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strProcOwner, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strProcName, LnaConstants.LNA_STR_ENCODING);
                m_req.WriteString(strColName, LnaConstants.LNA_STR_ENCODING);
                m_req.Write(false);

                //send request
                m_session.Request(m_req, m_res);

                // The return code is taken before the column info, and the result count stays -1
                // unless the server asks for long data.
                short returnCode = m_res.ReturnCode;

                //Read Columns
                cis.ReadFrom(m_res);

                //Now for params
                int rowsAffected = -1;

                if (returnCode == LnaConstants.LNA_NeedData)
                {
                    rowsAffected = SendParams(parms.pis);
                }
                else if (returnCode == -19)
                {
                    LnaException lex = GetErrors();
                    int dbErrCodeExt = 0;
                    try
                    {
                        dbErrCodeExt = Convert.ToInt32(lex.SQLState);
                    }
                    catch
                    {
                        // could not parse value into dbErrCodeExt; ignore and continue
                    }
                    throw PsqlException.createLnaServerException(lex.errno, dbErrCodeExt, lex.ToString());
                }
                else if (returnCode == 1)
                {
                    LnaException lex = GetErrors();
                    throw PsqlException.createLnaServerException(lex.ToString());
                }
                else
                {
                    CheckError(m_res);
                }

                return rowsAffected;
            }
            catch (LnaException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }

        }

        /// <summary>
        /// Runs SQL and returns its first rows in one round trip with function 49. The reply is
        /// read as column info, parameter descriptions, output parameters, the row count and then
        /// rows, which fr decodes against the new cis. There is no LNA_NeedData branch, so this
        /// call does not stream long parameters.
        /// </summary>
        internal virtual int ExecDirFetch(String sql, ParamInfoSet pis, ColumnInfoSet cis, ParamDescSet pds, FetchReader fr)
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 49;
                m_req.Write(m_handle);
                m_req.WriteString(sql, this.Encoding);

                pis.WriteTo(m_req);
                m_req.Write(false);  // ErrorExtended
                m_session.Request(m_req, m_res);
                short status = m_res.ReturnCode;

                cis.ReadFrom(m_res);
                pds.ReadFrom(m_res);
                pis.ReadFrom(m_res);

                int rowsAffected = m_res.ReadInt32();
                fr.ReadFrom(m_res, cis);

                // LNA_NoDataFound skips the error check, so an empty result is a normal return and
                // not an exception.
                if (status != LnaConstants.LNA_NoDataFound)
                {
                    CheckError(m_res);
                }

                return rowsAffected;
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Function 23 asks for the next result. LNA_NoDataFound returns false without any error
        /// check, and any other code is checked and returns true.
        /// </summary>
        internal virtual bool MoreResults()
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 23;
                m_req.Write(m_handle);
                m_req.Write(false);  // ErrorExtended
                m_session.Request(m_req, m_res);
                bool no_more_results = (m_res.ReturnCode == LnaConstants.LNA_NoDataFound);
                if (!no_more_results)
                {
                    CheckError(m_res);
                }
                return !no_more_results;
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Function 15 sends the column bindings from cis. The rows are read into fr before the
        /// error check, so the response body is consumed even when the status is a failure. The raw
        /// status is returned so callers can detect LNA_NoDataFound.
        /// </summary>
        internal virtual short Fetch(ColumnInfoSet cis, FetchReader fr)
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 15;
                m_req.Write(m_handle);
                m_req.Write(false);  //ErrorExtended
                cis.WriteBindingTo(m_req);
                m_session.Request(m_req, m_res);
                short status = m_res.ReturnCode;
                fr.ReadFrom(m_res);
                if (status != LnaConstants.LNA_NoDataFound)
                {
                    CheckError(m_res);
                }
                return status;
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Same layout and status handling as Fetch, but sent as function 2.
        /// </summary>
        internal virtual short ArrayFetch(ColumnInfoSet cis, FetchReader fr)
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 2;
                m_req.Write(m_handle);
                m_req.Write(false);  //ErrorExtended
                cis.WriteBindingTo(m_req);
                m_session.Request(m_req, m_res);
                short status = m_res.ReturnCode;
                fr.ReadFrom(m_res);
                if (status != LnaConstants.LNA_NoDataFound)
                {
                    CheckError(m_res);
                }
                return status;
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Function 66 carries the fetch type, the target row number and two false flags ahead of
        /// the column bindings. Unlike Fetch, the error check runs before fr reads the rows.
        /// </summary>
        internal virtual short ExtendedFetch(short fetchType, int rowNumber, ColumnInfoSet cis, FetchReader fr)
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 66;
                m_req.Write(m_handle);
                m_req.Write(fetchType);
                m_req.Write(rowNumber);
                m_req.Write(false);  //NetPacketSize
                m_req.Write(false);  //ErrorExtended
                cis.WriteBindingTo(m_req);
                // Exactly one extra binding follows the column bindings. With UseBookmarks equal
                // to 1 it is type -18, size 4, key 0. Otherwise it is all zeros, so the request
                // layout stays the same either way.
                m_req.Write(1);   //1 binding for new style bookmarks
                if (m_stmtOpts.UseBookmarks == 1)
                {
                    m_req.Write((short)(-18)); //type
                    m_req.Write(4);            //size
                    m_req.Write((short)0);     //key number
                }
                else
                {
                    m_req.Write((short)0); // type
                    m_req.Write(0);        // size
                    m_req.Write((short)0); // key
                }
                m_session.Request(m_req, m_res);
                short status = m_res.ReturnCode;
                if (status != LnaConstants.LNA_NoDataFound)
                {
                    CheckError(m_res);
                }
                fr.ReadFrom(m_res);
                return status;
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Function 67 acts on one row of the current rowset. pos is used one-based, so
        /// rowStatusArray[pos-1] is that row's status, and a pos of 0 throws
        /// IndexOutOfRangeException. The request holds the header, parameter data or a placeholder,
        /// the column bindings, a fixed bookmark binding and then option-specific row data.
        /// </summary>
        internal virtual short SetPos(short pos, short option, short lock_Renamed, ColumnInfoSet cis, ParamInfoSet pis, short[] rowStatusArray, object[] row, bool[] colStats)
        {
            m_errorsCleared = false;
            short deletedRows;
            try
            {
                m_req.ReInit();
                m_req.Function = 67;
                m_req.Write(m_handle);
                m_req.Write(pos);
                m_req.Write(option);
                m_req.Write(lock_Renamed);
                m_req.Write(false);  //Return Extended Error
                // With no parameter set, a short 0 and an int -1 take the place of the
                // data-at-exec parameter block.
                if (pis == null) 
                {
                    m_req.Write((short)0);  // Not used
                    m_req.Write(-1);        // Not used
                }
                else
                {
                    pis.WriteDataAtExecParams(m_req);
                }
                cis.WriteBindingTo(m_req); // we could build a subset for (cursorUpdate && SetPos_op_Delete)
                // The bookmark binding is always type -18, size 4, key 0 here, whatever
                // UseBookmarks holds.
                m_req.Write((int)1); // num bindings ,
                m_req.Write((short)(-18));
                m_req.Write(4);
                m_req.Write((short)0);
                int numRows;
                short ret;
                // Options 0, 1 and 3 send the two ints 2 and 2 plus the row status. Option 2 sends
                // the row values along with colStats, and option 4 sends them with null colStats.
                // Any other option sends 0 and -1.
                switch(option) 
                {
                    case 0:
                        m_req.Write(2);
                        m_req.Write(2);
                        m_req.Write(rowStatusArray[pos-1]);
                        //skip client side binding...
                        break;
                    case 1:
                        m_req.Write(2); // N/A for delete...
                        m_req.Write(2);
                        m_req.Write(rowStatusArray[pos-1]);
                        //skip client side binding...
                        break;
                    case 2:
                        cis.WriteFixedColumns(m_req, row, rowStatusArray[pos-1], colStats);
                        break;
                    case 3:
                        m_req.Write(2); // N/A for add...
                        m_req.Write(2);
                        m_req.Write(rowStatusArray[pos-1]); 
                        //skip client side binding...
                        break;
                    case 4:
                        cis.WriteFixedColumns(m_req, row, rowStatusArray[pos-1], null);
                        break;
                    default:
                        m_req.Write(0);
                        m_req.Write(-1);
                        break;
                }
                // The reply starts with a 32-bit count and a second int that is skipped. A short
                // follows only when the count is non-zero, and it becomes the return value. For
                // example, a count of 0 returns 0 without reading further.
                m_session.Request(m_req, m_res);
                numRows = m_res.ReadInt32();
                m_res.ReadInt32();
                if(numRows != 0)
                    deletedRows = m_res.ReadInt16();  // if rows were deleted, return the rowStatusArray
                else
                    deletedRows = 0;
                // The return code is read after the leading ints. LNA_NeedData streams long column
                // values from pis, one per data request, and anything else goes to CheckError.
                ret = m_res.ReturnCode;
                if(ret == LnaConstants.LNA_NeedData) 
                {
                    SendLongCols(pis);
                }
                else 
                {
                    CheckError(m_res);
                }
            }
            catch (System.IO.IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
            return deletedRows;
        }
        
        /// <summary>
        /// Function 21 reads a long column value. columnIndex goes out unchanged, unlike in
        /// GetChunk, followed by the C type, the chunk size and a false flag. VarData.ReadBytesFrom
        /// fills the caller's buffer and its byte count is returned.
        /// </summary>
        internal virtual int GetLongData(short columnIndex, short cDataType, int maxSize, byte[] value_Renamed)
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 21;
                m_req.Write(m_handle);
                m_req.Write(columnIndex);  // BindingNumber != ColInfoNumber for Long Cols
                m_req.Write(cDataType);
                m_req.Write(maxSize);  // Chunk Size
                m_req.Write(false);
                m_session.Request(m_req, m_res);
                short status = m_res.ReturnCode;

                int ret = VarData.ReadBytesFrom(m_res, value_Renamed);
                // A status of LNA_NoDataFound skips the error check, so reading past the end
                // returns the count without throwing.
                if (status != LnaConstants.LNA_NoDataFound)
                {
                    CheckError(m_res);
                }
                return ret; // return bytesRead
            }
            catch (IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Function 71 reads part of a column value starting at offset, with the type fixed at -2
        /// and up to maxSize bytes. This method does not reset m_errorsCleared before the request,
        /// unlike its neighbours.
        /// </summary>
        internal virtual int GetChunk(int columnIndex, byte[] val, int offset, int maxSize)
        {
            try
            {
                m_req.ReInit();
                m_req.Function = 71;
                m_req.Write(m_handle);
                // The column index is converted from zero-based to one-based on the wire and
                // written as a short.
                m_req.Write((short)(columnIndex+1));
                m_req.Write(offset);  // offset
                m_req.Write((short)(-2));
                m_req.Write(maxSize);  // Chunk Size
                m_req.Write(false);
                m_session.Request(m_req, m_res);
                short status = m_res.ReturnCode;
                int ret = VarData.ReadBytesFrom(m_res, val);
                // LNA_NoDataFound is not treated as an error, so the caller can use it to end a
                // chunk loop.
                if (status != LnaConstants.LNA_NoDataFound)
                {
                    CheckError(m_res);
                }
                return ret; // return bytesRead
            }
            catch (IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Answers each data request from the server with the next parameter that reports long
        /// data. i keeps its value across rounds, so each such parameter is sent once, in order.
        /// For example, if items 1 and 2 have long data, the first request sends item 1, the second
        /// sends item 2, and a third gets PutLongData(1, null).
        /// </summary>
        private int SendParams(ParamInfoSet pis)
        {
            int i = 0;
            int size = pis.Count;
            int rowsAffected;
            // StartParamData returns -2 while the server still wants data. Any other value is the
            // final row count, and the method returns it.
            while ((rowsAffected = StartParamData()) == -2)
            {
                ParamInfo pi = null;
                for (; i < size; ++i)
                {
                    pi = pis.GetItem(i);
                    if (pi.HasLongData())
                    {
                        break;
                    }
                }
                // When the scan finds no more long parameters, a null value is sent so the server
                // still gets a reply to its data request.
                if (i < size)
                {
                    PutLongData(pi.BindType, pi.Value);
                    ++i;
                }
                else
                {
                    PutLongData(1, null);
                }
            }
            return rowsAffected;
        }

        /// <summary>
        /// Unlike SendParams, this does not filter on HasLongData. It sends items 0, 1, 2 and so
        /// on, one per data request, so it relies on pis holding one item for each value the server
        /// asks for.
        /// </summary>
        private int SendLongCols(ParamInfoSet pis)
        {
            int i = 0;
            int size = pis.Count;
            int rowsAffected;
            ParamInfo pi = null;
            while ((rowsAffected = StartParamData()) == -2) 
            {
                pi = pis.GetItem(i);
                PutLongData(pi.BindType, pi.Value);
                ++i;
            }
            return rowsAffected;
        }

        /// <summary>
        /// Function 76 asks for the next result set. LNA_NoDataFound returns false. Any other code
        /// is checked first and then its column info is read into cis, so cis describes the new
        /// result only when this returns true.
        /// </summary>
        internal virtual bool GetNextResult(ColumnInfoSet cis)
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 76;
                m_req.Write(m_handle);
                m_req.Write(false);  // Return Extended Error
                short returnCode = m_res.ReturnCode;
                m_session.Request(m_req, m_res);
                bool hasMoreResults = (m_res.ReturnCode == LnaConstants.LNA_NoDataFound);
                if (!hasMoreResults)
                {
                    CheckError(m_res);
                    cis.ReadFrom(m_res);
                }
                return !hasMoreResults;
            }
            catch (IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Function 24 polls the server during a data-at-exec exchange. A 32-bit count is always
        /// read from the reply. With LNA_NeedData the count is replaced by -2, the value SendParams
        /// and SendLongCols loop on. Otherwise the error check runs and the real count is returned.
        /// </summary>
        private int StartParamData()
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 24;
                m_req.Write(m_handle);
                m_session.Request(m_req, m_res);
                bool get_causality = (m_res.ReturnCode == LnaConstants.LNA_NeedData);
                int rowsAffected = m_res.ReadInt32();
                if (!get_causality)
                {
                    CheckError(m_res);
                }
                if (get_causality)
                {
                    rowsAffected = -2;
                }
                return rowsAffected;
            }
            catch (IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Sends one long value in as many function 32 requests as needed. StreamReader values are
        /// sent as encoded text chunks and Stream values as raw byte chunks. Anything else,
        /// including the null end marker from SendParams, goes out in one request through the
        /// object overload.
        /// </summary>
        private void PutLongData(short cDataType, object value_Renamed)
        {
            try
            {
                if (value_Renamed is StreamReader)
                {
                    StreamReader streamreader_value = (StreamReader)value_Renamed;
                    char[] charbuff = new char[CHUNK_SIZE];
                    int cOffset = 0;
                    int size = 4096;
                    // The byte buffer must hold the worst-case encoding of a full char block. For
                    // example, with UTF-8, GetMaxByteCount(8192) returns (8192+1)*3 = 24579 bytes.
                    byte[] bytebuff = new byte[m_encoding.GetMaxByteCount(CHUNK_SIZE)];
                    int num_chunks = 0;
                    int bytes_read = 0;

                    do
                    {
                        // The buffer holds CHUNK_SIZE chars, which are encoded into a byte buffer
                        // sized for the encoding's maximum. The count passed on to
                        // PutLongDataChunk is the number of bytes encoded.
                        bytes_read = streamreader_value.ReadBlock(charbuff, cOffset, charbuff.Length);

                        //encode char buffer into byte buffer
                        int bytes_encoded = m_encoding.GetBytes(charbuff, 0, bytes_read, bytebuff, 0);
                        // Only bytes_encoded bytes of the buffer are sent. For example, 20000
                        // chars go out as blocks of 8192, 8192 and 3616, and the short last block
                        // ends the loop. An exact multiple such as 16384 chars ends with an extra
                        // zero-length chunk.
                        PutLongDataChunk(cDataType, bytebuff, bytes_encoded);
                        num_chunks++;

                    } while (bytes_read == CHUNK_SIZE);

                    if (num_chunks == 0)
                    {
                        //Send Null PUT_DATA for Empty StreamReader
                        String sNull = "";
                        byte[] bNull = new byte[sNull.Length];
                        for (int i = 0; i < sNull.Length; i++) 
                        {
                            bNull[i] = (byte)sNull[i];
                        }

                        PutLongDataChunk(cDataType, bNull, 0);
                    }

                }
                else if (value_Renamed is Stream)
                {
                    Stream stream_value = (Stream)value_Renamed;
                    // Raw streams use CHUNK_SIZE bytes per chunk. For example, 10000 bytes go out
                    // as 8192 and then 1808, and the short chunk ends the loop.
                    byte[] bytebuff = new byte[CHUNK_SIZE];
                    int bytes_read;
                    int num_chunks = 0;
                    do
                    {
                        // Stream.Read may return fewer bytes than requested before the end of the
                        // stream, so reads repeat until the buffer is full or the stream ends.
                        bytes_read = 0;
                        int n;
                        while (bytes_read < CHUNK_SIZE &&
                               (n = stream_value.Read(bytebuff, bytes_read, CHUNK_SIZE - bytes_read)) > 0)
                        {
                            bytes_read += n;
                        }
                        PutLongDataChunk(cDataType, bytebuff, bytes_read);
                        num_chunks++;
                    } while (bytes_read == CHUNK_SIZE);

                    if (num_chunks == 0)
                    {
                        //Send Null PUT_DATA for Empty Stream
                        bytebuff = new byte[0];
                        PutLongDataChunk(cDataType, bytebuff, 0);
                    }

                }
                else
                {
                    // Values that are neither a StreamReader nor a Stream are written in one
                    // request using VarData's own type handling.
                    PutLongDataChunk(value_Renamed);
                }
            }
            catch (IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Function 32 sends one chunk. VarData.WriteBytesTo receives the C type and size, so only
        /// the first size bytes of the buffer go out, and a false flag follows.
        /// </summary>
        private void PutLongDataChunk(short cDataType, byte[] value_Renamed, int size)
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 32;
                m_req.Write(m_handle);
                VarData.WriteBytesTo(m_req, cDataType, value_Renamed, size);
                m_req.Write(false);
                m_session.Request(m_req, m_res);
                CheckError(m_res);
            }
            catch(OleDbException sqe)
            {
                // On OleDbException the statement is cancelled on the server before the exception
                // propagates, and the remaining chunks of this value are not sent because the loop
                // in PutLongData stops.
                CancelStmt();
                throw sqe;
            }
            catch (IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        /// <summary>
        /// Same function 32 request, but VarData.WriteTo chooses the encoding from the value
        /// itself. SendParams's null end marker and other non-stream values take this path.
        /// </summary>
        private void PutLongDataChunk(Object value_Renamed)
        {
            m_errorsCleared = false;
            try
            {
                m_req.ReInit();
                m_req.Function = 32;
                m_req.Write(m_handle);
                VarData.WriteTo(m_req, value_Renamed);
                m_req.Write(false);
                m_session.Request(m_req, m_res);
                CheckError(m_res);
            }
            catch (OleDbException sqe)
            {
                CancelStmt();
                throw sqe;
            }
            catch (IOException e)
            {
                throw PsqlException.createLnaServerException(e.ToString());
            }
        }

        internal override LnaException GetErrors()
        {
            // Fetches errors for this statement by passing 0 and the current handle to the base
            // overload.
            return GetErrors(0, m_handle);
        }

    }
}
