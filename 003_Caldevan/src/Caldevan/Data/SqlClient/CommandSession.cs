using System;
using System.Data;
using DataAccess.Common;
using Sql.Parser;
using Caldevan.Data.SqlClient.Protocol;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// This class is a private class for the PsqlCommand and PsqlCursor classes that abstracts out just
    /// enough functionality to be a base level for a Command object. It contains only a few methods for
    /// executing commands directly without explicitly using a Cursor.
    /// </summary>
    internal sealed partial class CommandSession : CursorBase {
        internal const string RevisionTag = "$Revision$";

        private ServerConnection m_conn;
        private ColumnCollection m_dr;
        internal PsqlCommand Command;

        private PsqlParameterCollection m_inParams = null;
        private PsqlParameterCollection m_outParams = null;
        private int m_batchPos;
        private bool m_bEOF = false;
        internal ExportFormat result;
        internal CursorRequest Source;
        internal PacketWriter Response;
        /// <summary>
        /// -1 means no recordset is open; ResetCursorId puts it back to this value.
        /// </summary>
        private short m_recordsetId = -1;
        internal int ResultLength;

        internal byte[] ResultData;

        public string Label = null;
        private int m_start = 0;            // Starting xrow number
        private string m_stmt = null;
        private int m_stop = int.MaxValue;  // Stopping xrow number
        private bool m_bDataFound = false;
        private int m_xrow = 0;             // xrow index
        private int m_xrows = -1;
        private CommandType m_cmdType = CommandType.Text;
        private int m_fetchLen = int.MaxValue;
        private CommandBehavior m_behavior = CommandBehavior.Default;

        /// <summary>
        /// Constructs a new cursor from a Psql connection.
        /// </summary>
        /// <param name="conn">The server connection object.</param>
        /// <param name="oCmd">The PsqlCommand that is being used to open the cursor.</param>
        internal CommandSession(ServerConnection conn, PsqlCommand oCmd) : base(conn) {
            m_conn = conn;
            Command = oCmd;
        }

        /// <summary>
        /// Assigning a new blank internal row buffer that will be used to abstract the serial block from the
        /// caller.
        /// </summary>
        /// <param name="rec">Record that serves as the template for the row buffer that is being used.</param>
        internal void SetSource(CursorRequest rec) {
            Source = rec;
        }

        /// <summary>
        /// Copies the contents of a packet buffer that will be used for buffer operations.
        /// </summary>
        /// <param name="rpb">Bound row buffer which contains data record.</param>
        internal void SetResponse(PacketWriter rpb) {
            // ResultData is sized to the whole packet buffer, but only the first ResultLength
            // bytes are copied, so any bytes past that stay zero. Because the bytes go into a new
            // array, later writes to the packet writer leave ResultData unchanged.
            ResultLength = rpb.h();
            ResultData = new byte[rpb.GetBuffer().Length];
            Array.Copy(rpb.GetBuffer(), ResultData, ResultLength);
        }


        internal void Reset() {
        }

        internal void SetInputParameters(PsqlParameterCollection inParams) {
            // The previous collection is cleared before it is replaced. Passing the same instance
            // in again therefore empties it first.
            if (m_inParams != null)
                m_inParams.Clear();
            m_inParams = inParams;
        }

        internal PsqlParameterCollection GetInputParameters() {
            return m_inParams;
        }

        internal void SetOutputParameters(PsqlParameterCollection outParams) {
            // Clears the same way as SetInputParameters, so passing back the stored instance
            // empties it.
            if (m_outParams != null)
                m_outParams.Clear();
            m_outParams = outParams;
        }

        internal PsqlParameterCollection GetOutputParameters() {
            return m_outParams;
        }

        internal override void Bind(ExportFormat tt)
        {
            result = tt;
        }

        internal int BatchPosition {
            get { return m_batchPos; }
            set { m_batchPos = value; }
        }

        internal ServerConnection Connection {
            get { return m_conn; }
        }

        internal ColumnCollection Columns {
            get { return m_dr; }
        }

        internal short RecordsetId {
            get { return m_recordsetId; }
            set { m_recordsetId = value; }
        }

        internal void ResetCursorId() {
            if (m_recordsetId != -1)
                m_recordsetId = -1;
        }

        internal bool IsEof {
            get { return m_bEOF; }
            set { m_bEOF = value; }
        }

        internal ColumnCollection CreateCursor() {
            // Replaces any earlier column collection. The fetch limit is taken from m_fetchLen at
            // the moment this is called.
            m_dr = new ColumnCollection(m_fetchLen);
            return m_dr;
        }
        internal ColumnCollection ExecuteWithCursor(ChangeLog clientMode, bool useParams, bool useDataReader, PsqlCommand cmd) {
            // Drops the cached columns so that ExecuteCursor never sees metadata left over from an
            // earlier run.
            m_dr = null;
            return ExecuteCursor(clientMode, useParams, cmd);
        }

        internal int ExecuteCommandText(string stmt) {
            return ExecuteStatement(stmt, false, CommandType.Text, null, CommandBehavior.Default, false, null);
        }
        internal int ExecuteWithParameters(string stmt, ColumnInfo[] rbRow) {
            int recordsAffected = ExecuteStatement(stmt, false, CommandType.Text, null, CommandBehavior.Default, false, rbRow);
            return recordsAffected;
        }

        private int ExecuteStatement(string stmt, bool wantsRecordSet, CommandType cmdType, SqlStatement sqlCmd, CommandBehavior behavior, 
            bool fDialog, ColumnInfo[] values) {
            // Per-execution state is reset here, so that end-of-data, the row index and the label
            // from an earlier statement do not carry into this one.
            m_cmdType = cmdType;
            m_bEOF = false;
            m_xrow = 0;
            m_start = 0;
            m_stop = int.MaxValue;
            m_behavior = behavior;
            Label = null;

            // Cached columns are kept only when the statement text is identical to the last one. A
            // new text, or the first call when m_stmt is null, discards them.
            if (!(m_stmt != null && m_stmt.Equals(stmt)))
            {
                m_stmt = stmt;
                m_dr = null;
            }

            // A collection is built from the supplied values only when no cached one survived the
            // check above.
            if ((m_dr == null) && (values != null))
                m_dr = new ColumnCollection(m_conn, Command, values);

            m_xrows = 0;
            return m_xrows;
        }

        /// <summary>
        /// Grabs next row from cursor.
        /// </summary>
        internal bool TryFetchRow() {
            // Returns false once end-of-data is set, or after m_fetchLen rows have been counted by
            // m_xrow.
            if (m_bEOF)
                return false;
            if (m_xrow >= m_fetchLen)
                return false;
            m_stop++;
            m_xrow++;
            return true;
        }

        private bool MoveToResultSet(int recordSetId)
        {
            int rows = 0;
            m_start = rows;
            if (m_start == 0) {
                m_bEOF = false;
                return false;
            }
            m_stop = -1;
            return true;
        }

        private bool ReopenResultSet(string stmt, String name)
        {
            ChangeLog clientMode = new ChangeLog();
            stmt = "DEMODATA";

            m_conn.Protocol.b(clientMode, null, stmt, Label);

            return true;
        }
    }
}
