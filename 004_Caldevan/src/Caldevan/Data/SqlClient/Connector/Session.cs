/*
 * Holds the state of one session as read from a PacketReader and closes it when flushed. The
 * constructor creates a header, a field list, a name list, an attribute sink and a cursor state,
 * and ReadSession then fills them in a fixed order after a status integer. That status drives the
 * rest: zero counts as flushed, so Flush only closes a session whose status is nonzero, and
 * GetError builds its error from it.
 */
namespace Caldevan.Data.SqlClient.Connector
{
    #region using
    #endregion

    #region Session
    /// <summary>
    /// Session state read from the server.
    /// </summary>
    internal partial class Session : ChainedResource
    {
        #region Initialization

        /// <summary>
        /// 
        /// </summary>
        private int _sessionStatus;

        /// <summary>
        /// 
        /// </summary>
        private RecordHeader _header;

        /// <summary>
        /// 
        /// </summary>
        private FieldDescriptorList _fields;

        /// <summary>
        /// 
        /// </summary>
        private NameEntryList _names;

        /// <summary>
        /// 
        /// </summary>
        private AttributeSink _attributes;

        /// <summary>
        /// 
        /// </summary>
        private CursorState _cursorState;
        #endregion

        #region Property accessors

        /// <summary>
        /// 
        /// </summary>
        internal virtual RecordHeader Header
        {
            get
            {
                return _header;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal virtual FieldDescriptorList Fields
        {
            get
            {
                return _fields;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal virtual NameEntryList Names
        {
            get
            {
                return _names;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal virtual AttributeSink Attributes
        {
            get
            {
                return _attributes;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal virtual CursorState State
        {
            get
            {
                return _cursorState;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="owner"></param>
        internal Session(ByteMixer owner) : base(owner)
        {
            _sessionStatus = 0;
            _header = new RecordHeader();
            _fields = new FieldDescriptorList();
            _names = new NameEntryList();
            // The sink receives this session so that its setters can forward attribute changes
            // back here.
            _attributes = new AttributeSink(this);
            _cursorState = new CursorState();
        }

        #endregion

        #region Method member

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        internal virtual bool NeedsAuthentication()
        {
            // Authentication is not needed only when IntField18 is 1 and IntField19 has both the 1
            // bit and the 16 bit set. For example, 17 (binary 10001) returns false, while 1 or 16
            // alone returns true. Before ReadSession every field is zero, so the result is true.
            return (_header.IntField18 != 1) ||
                ((_header.IntField19 & 1) == 0) ||
                ((_header.IntField19 & 16) == 0);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        internal virtual bool SupportsBatch()
        {
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        internal override void Flush()
        {
            // base.Flush runs before CloseSession. IsFlushed depends only on _sessionStatus, so a
            // new session with status 0 counts as flushed and nothing is closed.
            if (!IsFlushed())
            {
                base.Flush();
                this.CloseSession();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        internal override bool IsFlushed()
        {
            return _sessionStatus == 0;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="reader"></param>
        public virtual void ReadSession(PacketReader reader)
        {
            // The status comes first and is kept for IsFlushed and GetError; the parts after it
            // must be read in this order to stay aligned with the stream.
            _sessionStatus = reader.ReadInt32();
            _header.ReadFields(reader);
            _fields.Read(reader);
            _names.Read(reader);
            // The 200 bytes between the name list and the attributes are read and discarded.
            reader.ReadBytes(200);
            _attributes.Read(reader);
            _cursorState.Read(reader);
        }

        internal override ProtocolException GetError()
        {
            return this.CreateError(_sessionStatus, 0);
        }
        #endregion

    }
    #endregion Session

}
