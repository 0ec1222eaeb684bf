/*
 * Provides the small building blocks of the wire protocol. These cover parsing of name=value
 * settings, resource-backed error texts, chunked column reads and big-endian binary readers and
 * writers. They also include buffer sizing, column, parameter and table descriptors read from
 * PacketReader replies, byte-addressed packet headers and a type-coded value serializer.
 * Descriptors are filled by reading fields from a reply in a fixed order, so each Read method must
 * consume exactly what the server sent before the next one runs. Outgoing values pass through
 * ValueSerializer, which picks a short type code from the CLR type and writes code, length and
 * payload, with placeholders for null.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Caldevan.Data.SqlClient.Protocol {

    /// <summary>
    /// Parsed form of one "name = value" setting; the value is either kept whole or split into the
    /// contents of its top-level parenthesised groups.
    /// </summary>
    internal class SettingEntry {

        internal const string RevisionTag = "$Revision$";
        string name = null;
        StringCollection list = new StringCollection();

        /// <summary>
        /// Splits at the first '='; text without '=' makes Substring throw. For "mode = (a)(b (c))"
        /// the name is "mode" and the values are "a" and "b (c)", because depth counting keeps
        /// nested parentheses inside their group and skips text between groups. A value not
        /// starting with '(' is stored as one entry, even when it is empty.
        /// </summary>
        internal SettingEntry(string t) {
            int i = t.IndexOf('=');
            name = t.Substring(0, i).Trim();
            t = t.Substring(i + 1).Trim();
            if (t.Length == 0 || t[0] != '(') {
                list.Add(t);
                return;
            }
            int count = 0;
            int posi = 0;
            for (int j = 0; j < t.Length; j++) {
                switch (t[j]) {
                // Only an opening parenthesis at depth 1 marks where a group's text starts.
                case '(': count++; 
                    if( count == 1 )
                    {
                        posi = j+1;
                    }
                break;
                case ')': count--;
                    // A group is added when its closing parenthesis brings the depth back to zero;
                    // a group still open at the end is never added, which can leave Values empty.
                    if( count == 0 )
                    {
                        string str= t.Substring( posi, j-posi ).Trim();
                        list.Add( str );
                    }
                break;
                }
            }
        }
        /// <summary>
        /// Case-insensitive, so "Mode" matches "MODE".
        /// </summary>
        internal bool MatchesName(string x)
        {
            return string.Compare( name, x, true ) == 0;
        }
        internal string Name {
            get { return name; }
            set { name = value; }
        }
        internal StringCollection Values {
            get { return list; }
        }
        /// <summary>
        /// Looks only at the first value: "on", "Yes" and "TRUE" all count as true and anything
        /// else as false. Throws if Values is empty.
        /// </summary>
        internal bool IsOn() {
            string t = list[0];
            if (string.Compare(t, "ON", true) == 0
                || string.Compare(t, "YES", true) == 0
                || string.Compare(t, "TRUE", true) == 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Compares only the first value, ignoring case, and throws if Values is empty.
        /// </summary>
        internal bool EqualsValue(string str) {
            string t = list[0];
            return (string.Compare(t, str, true) == 0);
        }

        /// <summary>
        /// Removes one pair only when the trimmed text both starts with '(' and ends with ')':
        /// "(a)" becomes "a", "()" becomes "" and a lone "(" is returned unchanged.
        /// </summary>
        internal static string StripParentheses(string str)
        {
            str = str.Trim();
            if ((str.Length > 1) && (str[0] == '(') && (str[str.Length - 1] == ')')) {
                str = str.Substring(1, str.Length - 2);
            }
            return str;
        }
    }

    #region constants

    /// <summary>
    /// This  class is reserved for the constants.
    /// </summary>
    internal class ErrorMessages {

        /// <summary>
        /// Resources are looked up under the base name shown, in the executing assembly. Every
        /// message field below is loaded once during type initialisation, so a missing resource set
        /// surfaces as an exception on first use of the class.
        /// </summary>
        private static System.Resources.ResourceManager rm = new System.Resources.ResourceManager("Caldevan.Data.SqlClient.Wire.strings", System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// The message for not being abel to obtain the errors
        /// </summary>
        internal static string GetErrorsMessage = rm.GetString("ERR_LNA_GET_ERRORS");
        /// <summary>
        /// This message is predefined for the unknow error.
        /// </summary>
        internal static string UnknownErrorMessage = rm.GetString("ERR_SQL_UNKNOWN_ERROR");

        internal static string BadResponseMessage = rm.GetString("ERR_LNA_BAD_RESPONSE");
        internal static string SessionClosedMessage = rm.GetString("ERR_LNA_SESSION_CLOSED");

        internal static string InvalidParamNumMessage = rm.GetString("ERR_SQL_INVALID_PARAM_NUM");

        internal static string InvalidLnaDataTypeMessage = rm.GetString("ERR_LNA_INVALID_DATA_TYPE");
        internal static string InvalidDataTypeMessage = rm.GetString("ERR_SQL_INVALID_DATA_TYPE");
        internal static string IncorrectCursorTypeMessage = rm.GetString("ERR_SQL_INCORRECT_CURSOR_TYPE");
        internal static string ResultSetNotUpdatableMessage = rm.GetString("ERR_SQL_RESULTSET_NOT_UPDATABLE");
        internal static string InvalidColNumMessage = rm.GetString("ERR_SQL_INVALID_COL_NUM");
        internal static string NotImplementedMessage = rm.GetString("ERR_NOT_IMPL");

	}
    #endregion

    #region getData
    /// <summary>
    /// Reads one column value in pieces through the owning CursorRequest. fetchData + 1 and pos are
    /// sent with every chunk request, and the scratch buffer is reused across calls until Reset.
    /// </summary>
    internal class ChunkReader {
        private byte[] buffer = null;
        private const int CHAR_BUF_SIZE = 4096;
        internal CursorRequest request;
        private short fetchData;
        private short pos;

        public ChunkReader(CursorRequest s, short f, short p) {
            request = s;
            fetchData = f;
            pos = p;
        }

        public short GetTotalLength() {
            return pos;
        }
        /// <summary>
        /// Reads and writes the encoding stored on the request itself, so setting it here changes
        /// how the request decodes strings too.
        /// </summary>
        internal System.Text.Encoding mEncoding
        {
            get{ return ((ChainedHandler)request).mEncoding; }
            set{ ((ChainedHandler)request).mEncoding=value; }
        }
        /// <summary>
        /// Asks for up to dataSize bytes in one request; -1 from the request means a null value and
        /// returns null. The buffer keeps the size of the call that first created it, so a caller
        /// needing a larger size calls Reset first.
        /// </summary>
        public string ReadString(int dataSize) {

            if (buffer == null) {
                buffer = new byte[dataSize];
            }

            int num = 0;
            
            bool isNull = true;
            num = request.nextColSetChunk((short)(fetchData + 1), pos, dataSize, buffer);
            byte[] data;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(dataSize)) {
                if (num != -1) {
                    ms.Write(buffer, 0, num);
                    isNull = false;
                }
                else {
                    return null;
                }

                data = ms.ToArray();
                if (num > 0 && !isNull) {
                    // A non-empty value whose first byte is zero is treated as a malformed
                    // response and throws.
                    if (data[0].Equals( (byte) 0)) {
                        throw DataAccess.Common.ErrorFactory.translateBAD_RESPONSE_STREAM();
                    }
                }
            }

            return ((ChainedHandler)request).mEncoding.GetString(data);
        }

        /// <summary>
        /// Appends 4096-byte chunks until one comes back shorter, so 10000 bytes arrive as 4096,
        /// 4096 and 1808. A -1 on any request returns null, even if earlier chunks were already
        /// read.
        /// </summary>
        public byte[] ReadBytes() {
            if (buffer == null) {
                buffer = new byte[CHAR_BUF_SIZE];
            }

            int numRead = 0;

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(CHAR_BUF_SIZE)) {
                do {
                    numRead = request.nextColSetChunk((short)(fetchData + 1), pos, CHAR_BUF_SIZE, buffer);
                    if (numRead == -1) {
                        return null;
                    }
                    ms.Write(buffer, 0, numRead);
                } while (numRead == CHAR_BUF_SIZE);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Drops the scratch buffer so the next read allocates one at its own size.
        /// </summary>
        public void Reset() {
            buffer = null;
        }
    }
    #endregion

    #region BinaryReader

    /// <summary>
    /// BinaryReader that reads signed integers and floating-point values in network (big-endian)
    /// order; other BinaryReader methods keep their little-endian behaviour.
    /// </summary>
    internal class NetworkBinaryReader : BinaryReader {
        internal NetworkBinaryReader(System.IO.Stream input) : base(input) { }
        internal NetworkBinaryReader ( System.IO.Stream input, System.Text.Encoding enc ) : base(input, enc) { }

        public override short ReadInt16() {
            // The bytes 00 01 on the stream read as 1.
            return System.Net.IPAddress.NetworkToHostOrder( base.ReadInt16() );
        }

        public override int ReadInt32() {
            return System.Net.IPAddress.NetworkToHostOrder( base.ReadInt32() );
        }

        public override long ReadInt64() {
            return System.Net.IPAddress.NetworkToHostOrder( base.ReadInt64() );
        }

        public override float ReadSingle() {
            // Reads the 32-bit pattern as a host-order int and reinterprets its bits, so the bytes
            // 3F 80 00 00 give 1.0f.
            return System.BitConverter.ToSingle(BitConverter.GetBytes(ReadInt32()), 0);
        }

        /// <summary>
        /// Same bit reinterpretation as ReadSingle, applied to a 64-bit value.
        /// </summary>
        public override double ReadDouble() {
            return System.BitConverter.ToDouble(BitConverter.GetBytes(ReadInt64()), 0);
        }
    }

    #endregion

    #region BinaryWriter

    /// <summary>
    /// Mirror of NetworkBinaryReader: signed integers and float or double bit patterns are written
    /// big-endian, so a value written here reads back unchanged there.
    /// </summary>
    internal class NetworkBinaryWriter : System.IO.BinaryWriter {
        internal NetworkBinaryWriter() : base() { }
        internal NetworkBinaryWriter(System.IO.Stream input) : base(input) { }
        internal NetworkBinaryWriter(System.IO.Stream input, System.Text.Encoding enc) : base(input, enc) { }

        public override void Write(short n) {
            base.Write( System.Net.IPAddress.HostToNetworkOrder( n ));
        }

        public override void Write(int n) {
            // Write(1) puts 00 00 00 01 on the stream.
            base.Write( System.Net.IPAddress.HostToNetworkOrder( n ));
        }

        public override void Write(long n) {
            base.Write( System.Net.IPAddress.HostToNetworkOrder( n ));
        }

        public override void Write(float n) {
            // The float's bits are taken as an int and byte-swapped like any int, so 1.0f is
            // written as 3F 80 00 00.
            base.Write( System.Net.IPAddress.HostToNetworkOrder(BitConverter.ToInt32(BitConverter.GetBytes(n), 0)));
        }

        public override void Write(double n) {
            base.Write( System.Net.IPAddress.HostToNetworkOrder(BitConverter.ToInt64(BitConverter.GetBytes(n), 0) ));
            }
        }
    #endregion

    #region ParamterDataDescriptor

    /// <summary>
    /// Sizing rules for message buffers: 14-byte headers and data buffers of at least 16 KiB.
    /// </summary>
    internal class BufferSettings  {

        internal int defaultBufferSize;
        internal int headerSize;
        internal MessageReader reader;
       
        internal BufferSettings() {
            this.init();
        }

        private void init() {

            this.defaultBufferSize = 16 * 1024;
            this.headerSize = 14;
        }

        internal byte[] AllocateHeader() {
            return new byte[headerSize]; 
        }

        /// <summary>
        /// Requests under 16384 bytes get a 16384-byte array and larger ones get exactly their
        /// length, so 100 gives 16384 and 20000 gives 20000. Callers must track the used length
        /// themselves.
        /// </summary>
        internal byte[] AllocateBuffer(int length) {
            if (length < this.defaultBufferSize) {
                return new byte[defaultBufferSize];
            } else {
                return new byte[length];
            }
        }

        /// <summary>
        /// Applies the same size rule as AllocateBuffer.
        /// </summary>
        internal byte[] AllocateLargeBuffer(int length) {
            if (length < this.defaultBufferSize) {
                return new byte[defaultBufferSize];
            } else {
                return new byte[length];
            }
        }
    }
    #endregion

    #region Client DataDescriptor

    internal partial class ColumnDescriptor
    {
        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private short dataType;

        internal virtual short DataType
        {

            get{ return dataType; }

            set { dataType = value; }
        }

        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private short subType;

        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int length;
        internal virtual int Length
        {

            get{ return length; }

            set { length = value; }
        }

        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private short precision;

        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private short scale;

        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int flags;

        public ColumnDescriptor()
        {
        }
    }
    #endregion
    #region ClientRowDataDescriptor

    /// <summary>
    /// Column descriptors read from a reply; Count is 0 until ReadFields has run.
    /// </summary>
    internal class ColumnDescriptorList
    {
        private ColumnDescriptor[] mFieldDescriptors;

        internal virtual int Count
        {

            get{ return mFieldDescriptors != null ? mFieldDescriptors.Length : 0; }
        }
        
        internal ColumnDescriptorList ( )
        {
       
        }

        /// <summary>
        /// An index outside 0 to Count-1, or any index before ReadFields, throws.
        /// </summary>
        internal ColumnDescriptor GetField( int index ) {
            return mFieldDescriptors[index];
        }

        /// <summary>
        /// Reads a 32-bit count, treating a negative count as zero, and lets each new
        /// ColumnDescriptor read its own fields. It then consumes and discards a trailing 16-bit
        /// value, so the reply is positioned after the list.
        /// </summary>
        public void ReadFields( PacketReader reply ) {
            int num = reply.ReadInt32();
            if (num < 0) num = 0;
            mFieldDescriptors = new ColumnDescriptor[num];
            for ( int i=0; i < num; i++)
            {
                mFieldDescriptors[i] = new ColumnDescriptor();
                mFieldDescriptors[i].readFromReply( reply );
            }
            reply.ReadInt16();
        }

    }
    #endregion

    #region RowDataDescriptor
    /// <summary>
    /// This is the wrapper class of the ColumnDescriptor class.
    /// </summary>
    internal partial class BoundParameter : ColumnDescriptor
    {
        private short colId;

        internal virtual short ColumnId
        {

            get{ return colId; }

            set {colId =value; }
        }

        private short fieldDirection;
        private object paramValue;

        public virtual object Value
        {

            get{ return paramValue; }

            set { paramValue=value; }
        }
        private int maxLength;

        internal virtual int MaxLength
        {

            set { maxLength=value; }
        }

        internal BoundParameter(){}

        /// <summary>
        /// Copies the column description through the single-argument constructor, then records the
        /// parameter's column id and direction.
        /// </summary>
        internal BoundParameter( ColumnDescriptor source, short colid, short fd ) : this( source ) {
            colId = colid;
            fieldDirection = fd;
        }

        /// <summary>
        /// True for the two value kinds that CursorRequest.addStream sends in chunks rather than in
        /// one piece.
        /// </summary>
        internal bool IsStreamValue()
        {
            return paramValue is System.IO.Stream || paramValue is StreamReader;
        }
    }
    #endregion

    #region CoumnSet
    /// <summary>
    /// The ColumnSet class based on the RowDataDescriptor class, in hope to
    /// hold the column data, so we dont have to do the request for data everytime.
    /// </summary>

  internal partial class BoundParameterList {

    private System.Collections.ArrayList columns;

    internal virtual int Count
    {

      get{ return columns != null ? columns.Count : 0; }
    }
    public int Position = 0;
        
    internal BoundParameterList() {
      columns = new System.Collections.ArrayList();
    }
    /// <summary>
    /// Builds one parameter per described column with ids counted from 1, so the column at index 0
    /// gets id 1; every parameter starts with direction 0.
    /// </summary>
    internal BoundParameterList( ColumnDescriptorList description ) {
      int num = description.Count;
      columns = new System.Collections.ArrayList();
      for ( int i = 0; i < num; i++ ) {
        columns.Add ( new BoundParameter(description.GetField(i), (short) (i+1), 0 ));
      }
    }

    internal BoundParameter GetParameter( int index ) {
      return (BoundParameter)columns[index];
    }

    /// <summary>
    /// Reads a 32-bit count and then one column per count; a zero or negative count reads nothing.
    /// </summary>
    internal void ReadParameters( PacketReader reply ) {
      for ( int num = reply.ReadInt32(), i = 0; i < num; i++ ) {
        readColumn(reply);
      }
    }

    /// <summary>
    /// Writes the short values 4 and 1, in that order, through add.
    /// </summary>
    internal void WriteParameters( PacketWriter data ) {
      add( data, (short) 4 );
      add( data, (short) 1 );
    }
  }
  #endregion

  #region Request/Reply pair

  /// <summary>
  /// Raw message bytes plus a position. The position is a separate length marker, and GetLength
  /// always reports the full array length.
  /// </summary>
  internal class Packet {
            
    public const int  KindNone                  = 0;
    public const int  KindQuery                 = 1;
    public const int  KindReply                 = 2;
    public const int  KindAck                   = 3;
    public const int  KindClose                 = 4;
                
    protected byte[] data;
    protected int    position;

    internal Packet() {
    }
    internal Packet(byte[] _stream)  {
      data = _stream;
    }
    internal Packet(byte[] _stream, int _dataLen )  {
      data = _stream;
      position = _dataLen;
    }
    internal Packet(System.IO.Stream input)  {
      ReadFrom(input);
    }


    public byte[] GetData() { 
      return data;
    }
    public void SetPosition( int _dataLen ) { 
      position = _dataLen;
    }
    public int GetLength() { 
      return data.Length;
    }
    public int GetPosition() { 
      return position;
    }

    /// <summary>
    /// Decrypts the whole array with a Blowfish key taken from the channel's Output into a new
    /// Packet of the same size. Any failure, including a null key or array, returns null instead of
    /// throwing.
    /// </summary>
    public Packet Decrypt(PacketChannel _cryptor) {
      try {
        byte[] key = _cryptor.Output;
        byte[] decrypted    = new byte[data.Length];
        Blowfish b = new Blowfish( key );
        b.Decrypt(data, decrypted, 0, 0, data.Length);
        return new Packet(decrypted);                    
      }
      catch {
        return null;
      }
    }


    /// <summary>
    /// Writes a 4-byte big-endian length followed by the bytes, so a 10-byte packet goes out as 00
    /// 00 00 0A and then its 10 bytes.
    /// </summary>
    public void WriteTo(System.IO.Stream _out) {
      NetworkBinaryWriter writer    = new NetworkBinaryWriter(_out);
      writer.Write(data.Length);
      writer.Write(data, 0, data.Length);   
    }
    public void ReadFrom(System.IO.Stream input) {
    }

  }
  #endregion
            
  #region ReplyMessage
  /// <summary>
  /// Ordered list of packets. Size() is the number stored, while ItemCount starts at 1 in the
  /// parameterless constructor and at 0 in the other, and each Add raises it by one.
  /// </summary>
  internal class PacketList {
    public int  ItemCount = 0;

    private System.Collections.ArrayList    mReplySegments;

    public PacketList() {
      ItemCount   = 1;
      mReplySegments = new System.Collections.ArrayList( ItemCount );
    }
    ~PacketList() {
    }
    /// <summary>
    /// mReplySegments is always null at this point, so the list starts empty with ItemCount 0 and
    /// ends holding the given packet with ItemCount 1.
    /// </summary>
    public PacketList(Packet _stream) {
      if ( mReplySegments == null ) {
        ItemCount = 0;
        mReplySegments = new System.Collections.ArrayList( ItemCount );
      }
      Add(_stream);
    }

    /// <summary>
    /// Appends at the end, preserving arrival order.
    /// </summary>
    public void Add(Packet _stream) {
      ItemCount++;
      mReplySegments.Insert(mReplySegments.Count, _stream);
    }

    public void ReadFromStream(System.IO.Stream _out) {
    }
    public int Size() {
      return mReplySegments.Count;
    }
    public Packet GetPacket(int _idx) {
      return (Packet)mReplySegments[_idx];
    }
    /// <summary>
    /// Throws InvalidCastException when the stored item is a plain Packet.
    /// </summary>
    public ResponsePacket GetResponse(int _idx) {
      return (ResponsePacket)mReplySegments[_idx];
    }

    private int calculateDataLen() {
      int   msgDataLen = 0;

      return msgDataLen;
    }
  }
  #endregion
  #region LNA MessageBase
  /// <summary>
  /// Packet whose byte 0 holds a status value and byte 2 a record count, each a single byte.
  /// </summary>
  internal class ResponsePacket : Packet {
    public const int           FlagFirst = 1;
    public const int           FlagSecond = 2;
    public const int           HeaderSize = 12;
    public const int           FieldSize = 4;
            
    private const int  msgTotSeg                = 0;
    private const int  msgCurSeg                = 2;
                        
    public ResponsePacket() : base() { }
    public ResponsePacket(byte[] _stream) : base(_stream) {}

    /// <summary>
    /// Convert.ToByte rejects values outside 0 to 255 with OverflowException, so 300 throws while
    /// 200 is stored; SetStatus follows the same rule.
    /// </summary>
    public void SetRecordCount( int n ) {
      data[ msgCurSeg ] = Convert.ToByte((short)n);
    }
    public void SetStatus( int n ) {
      data[ msgTotSeg ] = Convert.ToByte((short)n);
    }
    public int GetRecordCount() {
      return (int)data[ msgCurSeg ];
    }
    public int GetStatus() {
      return (int)data[ msgTotSeg ];
    }

    public void ReadFromStream(System.IO.Stream _out) {
    }
    /// <summary>
    /// Runs GetStatus() iterations. On the first, if byte 8 is 0x02, the single bytes at 0x14 and
    /// 0x18 become the channel's server key and mode. On the second, everything from offset 36
    /// onward is copied into a new Packet and returned, so a 100-byte packet with status 2 yields
    /// bytes 36 to 99. A status below 2, or any exception, gives null.
    /// </summary>
    public Packet ExtractPayload(PacketChannel _conn) {
      try {
        int n_segs = GetStatus(),
           t_segs  = GetRecordCount();

        // See how we are doing on segments
        for (int i=0; i < n_segs; i ++) {
          int llen = GetLength();
          int msgtyp      = Convert.ToInt32(data[8]);
          if( (i == 0) &&  ( msgtyp == 0x02) ) {
            int boffstr = 0x14; // offset for initial key
            int boffuid = 0x18;
            _conn.ServerKey  = Convert.ToInt32(data[boffstr]);
            _conn.ServerMode = Convert.ToInt32(data[boffuid]);
          }
          else if( i == 01 ) {
            // Get the size of the data segment
            llen = data.Length-36;
            byte[] buf = new byte[ llen ];
            int c = 0;
            for (int ii=36; ii < data.Length ;ii++) buf[c++] = data[ ii ];

            return (new Packet( buf ));
          }
        }
      }
      catch {
      }
      return null;
    }
  }
  #endregion
  #region LNA Header_t_AmShared
  /// <summary>
  /// Adds a single-byte column count at offset 4 and a row count at offset 8; offset 8 is also the
  /// byte ExtractPayload checks on the first segment.
  /// </summary>
  internal class ResultHeaderPacket : ResponsePacket {
    public const int  RowCountOffset = 8;
    private const int  msgSID                           = 4;
    private const int  msgID                            = 8;

            
    public ResultHeaderPacket() : base() { }
    public ResultHeaderPacket(byte[] _stream) : base(_stream) { }
    public void SetColumnCount(int sid) {
        data[ msgSID ] = Convert.ToByte((short)sid);
    }
    public void SetRowCount(int id) {
      data[ msgID ] = Convert.ToByte((short)id);
    }
  public int GetColumnCount() {
      return((int)data[msgSID]);
    }
    public int GetRowCount() {
      return((int)data[msgID]);
    }
  }
  #endregion
  #region LNA Header_t_OpenSession
  /// <summary>
  /// Fixed 28-byte packet allocated by the parameterless constructor; each accessor reads or writes
  /// one byte at offset 12, 14, 16, 20 or 24.
  /// </summary>
  internal class ExecutePacket : ResultHeaderPacket {
            
    public  const int PacketSize = 28;
    private const int msgFlag               = 12;
    private const int msgDSRC               = 14;
    private const int msgDRSP               = 16;
    private const int msgPSID               = 20;
    private const int msgSvID               = 24;
            
    public ExecutePacket(byte[] _stream) : base(_stream) { }
            
    public ExecutePacket() {
      data = new byte[PacketSize];
    }
    public void SetFirstField(int msgFlags, int setByOpt) {
      data[ msgFlag ] = Convert.ToByte((short)msgFlags);
    }
    public int GetFirstField() {
      return Convert.ToInt32(data[ msgFlag ]);
    }
    public int GetSecondField() {
      return Convert.ToInt32(data[ msgDSRC ]);
    }
    /// <summary>
    /// Convert.ToByte(int) throws OverflowException outside 0 to 255, and so do the fourth and
    /// fifth setters.
    /// </summary>
    public void SetThirdField(int response) {
      data[ msgDRSP ] = Convert.ToByte(response);
    }
    public int GetThirdField() {
      return Convert.ToInt32(data[ msgDRSP ]);
    }
    public void SetFourthField(int psid) {
      data[msgPSID ] =   Convert.ToByte(psid);
    }
    public int GetFourthField() {
      return Convert.ToInt32(data[ msgPSID ]);
    }
    public void SetFifthField( int svID ) {
      data[msgSvID ] = Convert.ToByte(svID);
    }
    public int GetFifthField() {
      return Convert.ToInt32(data[ msgSvID ]);
    }
    public void WriteBody(System.IO.Stream output) {
    }
  }
  #endregion
  #region LNA Header_t_CloseSession
  /// <summary>
  /// The parameterless constructor leaves data null, so the header accessors throw until a byte
  /// array is supplied.
  /// </summary>
  internal class DataPacket : ResultHeaderPacket {
            
    public        const int  MaxDataSize            = 1024;

    public DataPacket(byte[] _stream) : base(_stream) { }
    #region publicAccessMethods
    public DataPacket() {
    }
    #endregion
    #region privateClassdata
    private Packet decrypt() {
      return (null);
    }
    #endregion
    #region privateMethods
    public void ReadFrom2(System.IO.Stream output) {
      int ii = GetColumnCount();

    }
    #endregion
  }
  #endregion

  /// <summary>
  /// Error codes 1000 to 1008, status values and defaults. The Default* and bound fields are static
  /// rather than const, so they are read at run time.
  /// </summary>
  internal struct StatusCodes {
    internal const int ErrorNotFound = 1007;
    internal const int ErrorDuplicate = 1008;

    internal const int ErrorInvalidArgument = 1000;
    internal const int ErrorOverflow        = 1001;
    internal const int ErrorAccessDenied    = 1002;
    internal const int ErrorTimeout         = 1003;
    internal const int ErrorAborted         = 1004;
    internal const int ErrorGeneral         = 1005;
    internal const int StatusNone           = 0;
    internal const int StatusOk             = 1;
    internal const int StatusUnknown        = -1;
    internal static int MinimumValue = Int32.MinValue;
    internal static int MaximumValue = Int32.MaxValue;
    internal static Int16 DefaultPrecision = 3;
    internal static Int16 DefaultScale     = 0;
    internal static Int16 DefaultPriority  = 1;
    internal static Int16 DefaultMode      = 2;
    internal static Int16 DefaultFlags     = 4;
    internal const Int16  ErrorSentinel = -1000;
  } //LNADefines

  #region TableDescriptor Header
  /// <summary>
  /// Thirteen 32-bit statistics read from a reply. The copy constructor duplicates them and ties
  /// the copy to a cursor, so FetchSize changes can be sent.
  /// </summary>
  internal class CursorStatistics
  {
    private CursorRequest cursor;
    private int totalRows;

    public virtual int TotalRows
    {
      get {
        return totalRows;
      }
    }

    private int fetchSize;

    public virtual int FetchSize
    {
      get {
        return fetchSize;
      }
      // Sends add((short)7, value) to the cursor before storing the value; on an instance built by
      // the parameterless constructor, cursor is null and the set throws.
      set {
        cursor.add((short) 7, value);
        fetchSize = value;
      }
    }


    private int stat3;
    private int stat4;
    private int stat5;
    private int stat6;
    private int stat7;
    private int stat8;
    private int stat9;
    private int stat10;
    private int stat11;
    private int stat12;
    private int stat13;

    public CursorStatistics() {
    }

    public CursorStatistics(CursorRequest request, CursorStatistics descriptor) {
      cursor = request;
      totalRows = descriptor.totalRows;
      fetchSize = descriptor.fetchSize;
      stat3 = descriptor.stat3;
      stat4 = descriptor.stat4;
      stat5 = descriptor.stat5;
      stat6 = descriptor.stat6;
      stat7 = descriptor.stat7;
      stat8 = descriptor.stat8;
      stat9 = descriptor.stat9;
      stat10 = descriptor.stat10;
      stat11 = descriptor.stat11;
      stat12 = descriptor.stat12;
      stat13 = descriptor.stat13;
    }

    /// <summary>
    /// Reads the thirteen values in a fixed order that must match the reply layout, since each
    /// ReadInt32 advances the reply.
    /// </summary>
    public void ReadStats(PacketReader reply) {
      totalRows = reply.ReadInt32();
      fetchSize = reply.ReadInt32();
      stat3 = reply.ReadInt32();
      stat4 = reply.ReadInt32();
      stat5 = reply.ReadInt32();
      stat6 = reply.ReadInt32();
      stat7 = reply.ReadInt32();
      stat8 = reply.ReadInt32();
      stat9 = reply.ReadInt32();
      stat10 = reply.ReadInt32();
      stat11 = reply.ReadInt32();
      stat12 = reply.ReadInt32();
      stat13 = reply.ReadInt32();
    }
  }
  #endregion

  #region LNA TableDescriptor
  internal class TableEntry
  {
    private string name;

    internal virtual string Name
    {
      get {
        return name;
      }
    }

    private int defIndex;

    internal virtual int DefIndex
    {
      get {
        return defIndex;
      }
    }

    /// <summary>
    /// Reads a length-prefixed ASCII name and then a 32-bit index, in that order.
    /// </summary>
    internal void Read(PacketReader reply) {
      name = reply.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
      defIndex = reply.ReadInt32();
    }

    public TableEntry ()
    {
    }
  }
  #endregion
  #region LNA TableDescriptorList
  internal class TableEntryList
  {
    private TableEntry[] tables;

    internal virtual int Count
    {
      get {
        return tables != null ? tables.Length : 0;
      }
    }

    internal TableEntry GetTable( int index ) {
      return tables[index];
    }

    /// <summary>
    /// Same layout as the column descriptor list: a count (negative treated as zero), that many
    /// entries, then a 16-bit value that is read and dropped.
    /// </summary>
    internal void ReadTables(PacketReader reply) {
      int num = reply.ReadInt32();

      if (num < 0) num = 0;
      tables = new TableEntry[num];
      for (int i = 0; i < num; i++) {
        tables[i] = new TableEntry();
        tables[i].Read(reply);
      }

      reply.ReadInt16();
    }

    public TableEntryList ()
    {
    }
  }

  #endregion

  #region FieldDescriptor Header Extensions
  /// <summary>
  /// Read-only column metadata; its fields are set only by ReadColumnMetadata.
  /// </summary>
  internal class ColumnMetadata
  {
    private string name;

    internal virtual string Name
    {
      get {
        return name;
      }
    }

    private short dataType;

    internal virtual short DataType
    {
      get {
        return dataType;
      }
    }

    private int length;

    internal virtual int Length
    {
      get {
        return length;
      }
    }

    private string label;

    internal virtual string Label
    {
      get {
        return label;
      }
    }

    private string tableName;

    internal virtual string TableName
    {
      get {
        return tableName;
      }
    }

    private string schemaName;

    internal virtual string SchemaName
    {
      get {
        return schemaName;
      }
    }

    private short tableNumber;

    internal virtual short TableNumber
    {
      get {
        return tableNumber;
      }
    }

    private short columnNumber;

    internal virtual short ColumnNumber
    {
      get {
        return columnNumber;
      }
    }

    private short schemaColumnNumber;

    internal virtual short SchemaColumnNumber
    {
      get {
        return schemaColumnNumber;
      }
    }

    private short nestedLevel;

    internal virtual short NestedLevel
    {
      get {
        return nestedLevel;
      }
    }

    private short uniqueFlag;

    internal virtual short UniqueFlag
    {
      get {
        return uniqueFlag;
      }
    }

    private short hiddenFlag;

    internal virtual short HiddenFlag
    {
      get {
        return hiddenFlag;
      }
    }

    private string extraData;

    internal virtual string ExtraData
    {
      get {
        return extraData;
      }
    }

    private short realType;

    internal virtual short RealType
    {
      get {
        return realType;
      }
    }

    private short reserved;

    internal virtual short Reserved
    {
      get {
        return reserved;
      }
    }

    /// <summary>
    /// Consumes five length-prefixed ASCII strings, one 32-bit length and nine 16-bit values in a
    /// fixed sequence; changing the order shifts every later field.
    /// </summary>
    internal void ReadColumnMetadata(PacketReader reply)
    {
      name = reply.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
      dataType = reply.ReadInt16();
      length = reply.ReadInt32();
      label = reply.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
      tableName = reply.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
      schemaName = reply.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
      tableNumber = reply.ReadInt16();
      columnNumber = reply.ReadInt16();
      schemaColumnNumber = reply.ReadInt16();
      nestedLevel = reply.ReadInt16();
      uniqueFlag = reply.ReadInt16();
      hiddenFlag = reply.ReadInt16();
      extraData = reply.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
      realType = reply.ReadInt16();
      reserved = reply.ReadInt16();
    }
  }
  #endregion
  #region FieldDescriptorList Header Extensions
  /// <summary>
  /// Holds metadata both by position in an array and by key in a Hashtable.
  /// </summary>
  internal class ColumnMetadataList
  {
    private ColumnMetadata[] m_FieldDescriptors;
    private System.Collections.Hashtable m_FDbyDefFields;

    internal  virtual int Count
    {
      get {  
        return
        m_FieldDescriptors != null ? m_FieldDescriptors.Length : 0;
      }
    }

    internal ColumnMetadata GetColumn( int
                     ColumnIndex ) {
      return 
        m_FieldDescriptors[ColumnIndex];
    }

    /// <summary>
    /// Returns null when there is no table or no entry. The short argument is boxed as Int16, so
    /// only entries keyed by Int16 values are found; an int key with the same number does not
    /// match.
    /// </summary>
    internal ColumnMetadata FindColumn(short i)
    {
      return this.m_FDbyDefFields != null ? (ColumnMetadata)this.m_FDbyDefFields[i] : null;
    }
  }
  #endregion

  #region LNA_AmUtil
  
  internal sealed partial class ValueSerializer
  {
    /// <summary>
    /// Reads a 16-bit type code and hands it, with the reply, to ReadTypedValue.
    /// </summary>
    internal static object ReadValue(PacketReader reply)
    {
      short i = reply.ReadInt16();
      return ReadTypedValue(reply, i);
    }

    /// <summary>
    /// Accepts only type codes 1, -8 and -2, then reads a 32-bit length. A positive length or
    /// Constants.ErrorMinus3 reads a second 32-bit size, and ErrorMinus3 replaces the length with
    /// that size minus one. That many bytes fill values and the rest of the size is skipped. For
    /// type 1, length 5, size 5 and bytes "abcd\0", the trailing zero is dropped and 4 is returned.
    /// A length of -1 returns -1, and any other length returns 0.
    /// </summary>
    internal static int ReadBinary(PacketReader reply, byte[] values )
    {
      short wtype = reply.ReadInt16();

      if ((wtype != 1) && (wtype != -8) && (wtype != -2))
      {
        throw PsqlException.Create(Caldevan.Data.SqlClient.PsqlFieldType.Bit20);
      }
      int i = reply.ReadInt32();

      if((i == Constants.ErrorMinus3) || (i > 0))
      {
        int num = reply.ReadInt32();
        if(i == Constants.ErrorMinus3)
          i = num - 1;
        reply.ReadFully(values, i);
        reply.SkipBytes( num - i );
        if ((wtype == 1) && (values[i-1] == 0))
          i--;
      }
      else if (i == -1)
      {
          i = -1;
      }
      else
      {
          i=0;
      }
      return i;
    }

    /// <summary>
    /// Chooses the type code from the runtime type: null, string and StreamReader use 1; Int64 and
    /// Int32 both use 4; Int16 5; Single 7; Double 8; DateTime 9; sbyte[] and Stream -2; Boolean
    /// -7; Byte -6; Guid -11. Any other type throws before anything is written.
    /// </summary>
    internal static void WriteValue(PacketWriter request, object thisValue) {
      short typeRequest;

      if ((thisValue == null) || (thisValue is String) || (thisValue is System.IO.StreamReader))
        typeRequest = 1;
      else if (thisValue is System.Int64)
        typeRequest = 4;
      else if (thisValue is System.Int32)
        typeRequest = 4;
      else if (thisValue is System.Int16)
        typeRequest = 5;
      else if (thisValue is System.Single)
        typeRequest = 7;
      else if (thisValue is System.Double)
        typeRequest = 8;
      else if (thisValue is System.DateTime)
        typeRequest = 9;
      else if ((thisValue is sbyte[]) || (thisValue is System.IO.Stream))
        typeRequest = -2;
      else if (thisValue is System.Boolean)
        typeRequest = -7;
      else if (thisValue is System.Byte)
        typeRequest = -6;
      else if (thisValue is System.Guid)
        typeRequest = -11;
      else
        throw PsqlException.Create(Caldevan.Data.SqlClient.PsqlFieldType.Bit20 );

      WriteTypedValue(request, typeRequest, thisValue);
    }
    /// <summary>
    /// A null value goes to WriteTypedNull. Otherwise code 14 is sent on the wire as 10 and Guid
    /// (-11) as 1, but WriteValueData still receives the original code, so the payload follows the
    /// caller's type.
    /// </summary>
    internal static void WriteTypedValue(PacketWriter request, short typeRequest, object thisValue)
    {
      if (thisValue == null)
      {
        WriteTypedNull(request, typeRequest);
        return;
      }
      
      if (typeRequest != -11)
      {
        if (typeRequest == 14) 
          request.WriteInt16((short)10);
        else
          request.WriteInt16(typeRequest);
        WriteValueData(request, typeRequest, thisValue);
      }
      else
      {
        request.WriteInt16((short)1);	// Use VARCHAR_* as the type on the server.
        WriteValueData(request, typeRequest, thisValue);
      }
    }

    /// <summary>
    /// Writes the type header (1 for -11 and 14) and the length -1, then a zero placeholder sized
    /// for the type. Type 4 adds a zero int32, 9 and 10 add an int32 and an int16, 11 adds four
    /// int32s, and 1, -8 and -2 add nothing. An unknown code throws only after the header and -1
    /// have already been written.
    /// </summary>
    internal static void WriteTypedNull(PacketWriter request, short typeRequest)
    {
      if ((typeRequest == -11) || (typeRequest == 14))
      {
      request.WriteInt16((short)1);	// Use VARCHAR_* as the type on the server.
      }
      else
      {
      request.WriteInt16(typeRequest);
      }
      request.WriteInt32(-1);
      switch (typeRequest)
      {
        case (-28):
        case (-26):
        case (-6):
          request.WriteInt16((short)0);
          return;
        case (-11):
        case 1:
        case 14:
          return;
        case (-8):
          return;
        case (-18):
        case (-16):
        case 4:
          request.WriteInt32(0); 
          return;
        case (-17):
        case (-15):
        case 5:
          request.WriteInt16((short)0);
          return;
        case 7:
          request.WriteSingle(0f);
          return;
        case 8:
          request.WriteDouble(0d);
          return;
        case 9:
          request.WriteInt32(0);
          request.WriteInt16((short)0);
          return;
        case 10:
          request.WriteInt32(0);
          request.WriteInt16((short)0);
          return;
        case 11:
          request.WriteInt32(0);
          request.WriteInt32(0);
          request.WriteInt32(0);
          request.WriteInt32(0);
          return;
        case (-2):
          return;
        case (-7):
          request.WriteBoolean(false);
          return;
        default:
          break;
      }
      throw PsqlException.Create(Caldevan.Data.SqlClient.PsqlFieldType.Bit20 );
    }

    /// <summary>
    /// Writes type 4, length 4 and then the value.
    /// </summary>
    internal static void WriteInt(PacketWriter request, int data)
    {
      request.WriteInt16Bytes(4);
      request.WriteInt32Bytes(4);
      request.WriteInt32Bytes(data);
    }
    /// <summary>
    /// Writes type 1, then the length in characters (-1 for null). The text is sent only when that
    /// length is positive, so "" sends length 0 and no body.
    /// </summary>
    internal static void WriteVarString(PacketWriter request, string data)
    {
      request.WriteInt16Bytes(1);
      int num=(object)data != null ? data.Length : -1;
      request.WriteInt32Bytes(num);
      if (num > 0) request.Add(data);
    }
    /// <summary>
    /// Same header as WriteVarString, but the type goes through WriteInt16 and the text through
    /// addChar.
    /// </summary>
    internal static void WriteString(PacketWriter request, string data)
      {
      request.WriteInt16((short)1);
      int num = (object)data != null ? data.Length : -1;
      request.WriteInt32Bytes(num);
      if (num > 0) request.addChar(data);
    }
    /// <summary>
    /// Writes the type and the length, then the first length bytes of values; a length of 0 or less
    /// sends no body.
    /// </summary>
    internal static void WriteBytes(PacketWriter request, short typeReq, byte[] values, int length )
    {
      request.WriteInt16(typeReq);
      request.WriteInt32Bytes(length);
      if ( length > 0 )
      {
        request.WriteLengthPrefixedSlice(values, length);
      }
    }
    }
  #endregion
}
