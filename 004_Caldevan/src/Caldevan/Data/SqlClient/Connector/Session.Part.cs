namespace Caldevan.Data.SqlClient.Connector
{
    /// <summary>
    /// Requests on the server connection handle: disconnect (10), set option (33), transact
    /// (46), allocate statement (1) and the primary-key catalog call (26).
    /// </summary>
    internal partial class Session
    {
        /// <summary>
        /// Disconnect; the handle is cleared once the server answered. A failed disconnect
        /// reports no error.
        /// </summary>
        internal void CloseSession()
        {
            isDone = false;
            try
            {
                PacketWriter request = new PacketWriter(this);
                request.HeaderId = 10;
                request.WriteInt32(_sessionStatus);
                connection.Execute(request);
                _sessionStatus = 0;
            }
            catch (ProtocolException)
            {
            }
        }

        internal void SetAttribute(short option, int value)
        {
            isDone = false;
            PacketWriter request = new PacketWriter(this);
            request.HeaderId = 33;
            request.WriteInt32(_sessionStatus);
            request.WriteInt16(option);
            ParameterCodec.WriteInt(request, value);
            CheckError(connection.Execute(request));
        }

        internal void SetAttribute(short option, string value)
        {
            isDone = false;
            PacketWriter request = new PacketWriter(this);
            request.HeaderId = 33;
            request.WriteInt32(_sessionStatus);
            request.WriteInt16(option);
            ParameterCodec.WriteVarString(request, value);
            CheckError(connection.Execute(request));
        }

        /// <summary>
        /// Transact: 0 commits, 1 rolls back.
        /// </summary>
        internal void Transact(short type)
        {
            isDone = false;
            PacketWriter request = new PacketWriter(this);
            request.HeaderId = 46;
            request.WriteInt32(_sessionStatus);
            request.WriteInt16(type);
            CheckError(connection.Execute(request));
        }

        /// <summary>
        /// Allocates a statement on the server; the cursor holds its handle.
        /// </summary>
        internal Cursor AllocateCursor()
        {
            isDone = false;
            PacketWriter request = new PacketWriter(this);
            request.HeaderId = 1;
            request.WriteInt32(_sessionStatus);
            PacketReader reply = connection.Execute(request);
            Cursor cursor = new Cursor(this);
            cursor.ReadCursorId(reply);
            CheckError(reply);
            return cursor;
        }

        /// <summary>
        /// Primary keys of a table (catalog, schema, table; null strings allowed). The server
        /// allocates the statement; the rows are fetched on the returned cursor.
        /// </summary>
        internal Cursor OpenDatabase(DeletionSet columns, string catalog, string schema, string table)
        {
            isDone = false;
            PacketWriter request = new PacketWriter(this);
            request.HeaderId = 26;
            request.WriteInt32(_sessionStatus);
            request.WriteString(catalog, TextEncoding);
            request.WriteString(schema, TextEncoding);
            request.WriteString(table, TextEncoding);
            request.WriteBoolean(false);
            PacketReader reply = connection.Execute(request);
            Cursor cursor = new Cursor(this);
            cursor.ReadCursorId(reply);
            columns.Read(reply);
            CheckError(reply);
            return cursor;
        }
    }
}
