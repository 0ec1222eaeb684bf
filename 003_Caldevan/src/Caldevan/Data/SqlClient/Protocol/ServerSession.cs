/*
 * Reads one session record from a PacketReader and exposes its parts: an id, a header, column
 * metadata, tables, session state and statistics, read in that order, each by its own object. A
 * zero id marks the session complete, and Flush acts only while it is not.
 */
namespace Caldevan.Data.SqlClient.Protocol
{
    internal partial class ServerSession : ChainedHandler
    {
        private int requestId;

        private RecordHeader header;

        private ColumnMetadataList columns;

        private TableEntryList tables;

        private SessionState state;

        private CursorStatistics statistics;

        internal virtual RecordHeader Header { get { return header; } }

        internal virtual ColumnMetadataList Columns { get { return columns; } }

        internal virtual TableEntryList Tables { get { return tables; } }

        internal virtual SessionState State { get { return state; } }

        internal virtual CursorStatistics Statistics { get { return statistics; } }

        internal ServerSession(ParityCodec tm) : base(tm)
        {
            requestId = 0;
            header = new RecordHeader();
            columns = new ColumnMetadataList();
            tables = new TableEntryList();
            // The state keeps this session so that its setters can call session.a.
            state = new SessionState(this);
            statistics = new CursorStatistics();
        }

        internal virtual bool NeedsLogin()
        {
            // False only when Revision is 1 and Options has both 0x01 and 0x10 set; for example
            // Options 0x11 gives false, while 0x01 alone gives true.
            return !(header.Revision == 1 && (header.Options & 0x01) != 0) || ((header.Options & 0x10) == 0);
        }

        internal virtual bool SupportsBatch()
        {
            return false;
        }

        internal override void Flush()
        {
            if (!IsComplete())
            {
                base.Flush();
                h();
            }
        }

        internal override bool IsComplete()
        {
            return requestId == 0;
        }

        public virtual void ReadSession(PacketReader xa)
        {
            requestId = xa.ReadInt32();
            header.ReadFrom(xa);
            columns.a(xa);
            tables.ReadTables(xa);

            // 200 bytes between the tables and the state block are read and not kept.
            xa.ReadBytes(200);
            state.a(xa);
            statistics.ReadStats(xa);
        }

        internal override ProtocolException GetNextError()
        {
            return b(requestId, 0);
        }
    }
}
