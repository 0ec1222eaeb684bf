/*
 * Describes statement parameters as they move between client and server. ParamDescSet reads the
 * server's parameter descriptions, and ParamInfoSet turns each one into a numbered ParamInfo that
 * carries a type code and a value. ParamInfoSet writes those items out in request blocks and
 * copies returned values back by parameter number. The file also holds byte-buffer classes for the
 * handshake and for Blowfish-decrypted data, whose header fields are single bytes at fixed
 * offsets, plus result-cache constants.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.IO;

namespace Caldevan.Data.SqlClient.Lna
{
    internal class ParamDescSet {
        internal virtual int Count {
            get {
                if (m_items == null)
                    return 0;
                return m_items.Length;
            }
        }
        private ParamDesc[] m_items;

        internal ParamDescSet () {}

        internal ParamDesc GetItem (int n)
        {
            return m_items[n];
        }

        /// <summary>
        /// Wire order is an int32 count (negative treated as zero), then that many descriptors each
        /// reading itself, then one int16 that is read and discarded. Count stays 0 until this
        /// runs.
        /// </summary>
        public void ReadFrom (LnaResponse res)
        {
            int count = res.ReadInt32();
            if (count < 0)
                count = 0;
            m_items = new ParamDesc[count];
            for (int i = 0; i < count; i++) {
                m_items[i] = new ParamDesc ();
                m_items[i].ReadFrom (res);
            }
            res.ReadInt16 ();    // skip cdatatype array token @ server
        }
    }

    /// <summary>
    /// A ParamDesc plus a parameter number, a type code and a value. In this file the type is 0
    /// when an item is built from a descriptor set, 1 after SetInParameter, 4 after
    /// RegisterOutParameter alone, and 2 after both.
    /// </summary>
    internal class ParamInfo : ParamDesc
    {
        internal virtual short ParamNum {
            get {
                return m_paramNum;
            }
            set {
                m_paramNum = value;
            }
        }
        internal virtual short ParamType {
            get {
                return m_paramType;
            }
            set {
                m_paramType = value;
            }
        }
        public virtual object Value {
            get {
                return m_value;
            }
            set {
                m_value = value;
            }
        }
        /// <summary>
        /// Maps the incoming code before storing it: 20 becomes 3 with precision 38 and scale 0,
        /// and 7, 134 and 135 become 1. Other codes are stored unchanged, and selectBinding then
        /// runs on the stored code.
        /// </summary>
        internal short DataType {
            set {
                short dt = value;
                switch (dt) {
                    case 20:
                        m_sqlDataType = 3;
                        m_precision = 38;
                        m_scale = 0;
                        break;
                    case 7:
                    case 134:
                    case 135:
                        m_sqlDataType = 1;
                        break;
                default:
                    m_sqlDataType = value;
                    break;
                }
                selectBinding ();
            }
        }
        internal override short Scale {
            set {
                m_scale = value;
            }
        }
        internal virtual int Indicator {
            set {
                m_lengthOrIndicator = value;
            }
        }
        private short m_paramNum;
        private short m_paramType;
        private object m_value;
        private int m_lengthOrIndicator;

        internal ParamInfo ()
        {
        }

        /// <summary>
        /// Copies only the six descriptor fields; number, type and value keep their defaults.
        /// </summary>
        internal ParamInfo (ParamDesc desc)
        {
            m_sqlDataType = desc.m_sqlDataType;
            m_precision = desc.m_precision;
            m_scale = desc.m_scale;
            m_nullable = desc.m_nullable;
            m_cDataType = desc.m_cDataType;
            m_maxSize = desc.m_maxSize;
        }

        internal ParamInfo (ParamDesc desc, short num, short type) : this (desc)
        {
            m_paramNum = num;
            m_paramType = type;
        }

        /// <summary>
        /// Reads number, type, SQL type, precision, scale and max size in that order, then the
        /// value. selectBinding is rerun for the newly read SQL type.
        /// </summary>
        public override void ReadFrom (LnaResponse res)
        {
            m_paramNum = res.ReadInt16 ();
            m_paramType = res.ReadInt16 ();
            m_sqlDataType = res.ReadInt16 ();
            m_precision = res.ReadInt32 ();
            m_scale = res.ReadInt16 ();
            m_maxSize = res.ReadInt32 ();
            m_value = VarData.ReadFrom(res);
            selectBinding();
        }

        /// <summary>
        /// Writes number and type, then the SQL type (with -11 sent as 1), then an int, a short and
        /// an int in the slots ReadFrom reads as precision, scale and max size, and finally the
        /// value.
        /// </summary>
        public void WriteTo (LnaRequest req)
        {
            req.Write (m_paramNum);
            req.Write (m_paramType);
            if (m_sqlDataType == -11) {
                req.Write ((short) 1);
            } else
            {
                req.Write (m_sqlDataType);
            }
            // The slot values depend on the type. Types 1, 12, -1 and -11 send 0, the stored scale
            // and 300; -5 sends 38, 0 and 38; a long, uint or ulong value sends 0, 0 and 38;
            // anything else sends 8, 3 and 200. Every branch but the first also overwrites
            // m_maxSize.
            if(m_sqlDataType == 1 ||
                m_sqlDataType == 12 ||
                m_sqlDataType == -1 ||
                m_sqlDataType == -11) {
                req.Write (0);
                req.Write (m_scale);
                req.Write (300);
            }
            else if (m_sqlDataType == -5) {
                m_maxSize = 38;
                req.Write (m_maxSize);
                req.Write ((short)0);
                req.Write (m_maxSize);
            }
            else if (m_value is long || m_value is uint || m_value is ulong) {
                m_maxSize = 38;
                req.Write (0);
                req.Write ((short)0);
                req.Write (m_maxSize);
            } else {
                    m_maxSize = 200;
                    req.Write (8);
                    req.Write ((short) 3);
                    req.Write (m_maxSize);
                }
            // For SQL types 2, 3 and -5 the value goes out as text: null stays null, a bool
            // becomes "1" or "0", and anything else uses ToString, so 42 becomes "42". Other types
            // pass the object unchanged.
            if (m_sqlDataType == 2 || m_sqlDataType == 3 || 
                m_sqlDataType == -5) {
                if (m_value == null) VarData.WriteTo (req, m_cDataType, (object) null);
                else if (m_value is bool) VarData.WriteTo (req, m_cDataType, (object) ((bool) m_value ? "1" : "0"));
                else VarData.WriteTo (req, m_cDataType, (object) m_value.ToString ());
            } else VarData.WriteTo (req, m_cDataType, m_value);    
        }

        /// <summary>
        /// Sends the full descriptor with no value, in this order: number, type, SQL type,
        /// precision, scale, max size, C type, then the length or indicator set through Indicator.
        /// </summary>
        public void WriteDataAtExec (LnaRequest req)
        {
            req.Write (m_paramNum);
            req.Write (m_paramType);
            req.Write (m_sqlDataType);
            req.Write (m_precision);
            req.Write (m_scale);
            req.Write (m_maxSize);
            req.Write (m_cDataType);
            req.Write (m_lengthOrIndicator);
        }

        /// <summary>
        /// Only Stream and StreamReader values count; a byte array or a string does not.
        /// </summary>
        internal bool HasLongData ()
        {
            return (m_value is Stream || m_value is StreamReader);
        }
    }

    internal class ParamInfoSet {
        /// <summary>
        /// Leading items that WriteParamBlockTo leaves out. With 1, items 2 and 3 are sent as
        /// numbers 1 and 2.
        /// </summary>
        public int eatnums;
        internal virtual int Count {
            get {
                if (m_items == null)
                    return 0;
                return m_items.Count;
            }
        }
        private ArrayList m_items;

        internal ParamInfoSet () {
            m_items = new ArrayList ();
        }

        /// <summary>
        /// Creates one item per descriptor, numbered from 1 in descriptor order, with type 0 and no
        /// value.
        /// </summary>
        internal ParamInfoSet (ParamDescSet descSet)
        {
            int count = descSet.Count;
            m_items = new ArrayList ();
            for (int i = 0; i < count; i++) {
                m_items.Add (new ParamInfo (descSet.GetItem (i), (short) (i + 1), (short) 0));
            }
        }

        internal void AddParamDesc (ParamDesc pdesc, short num, short type, object v)
        {
            ParamInfo pInfo = new ParamInfo (pdesc, num, type);
            pInfo.Value = v;
            m_items.Add (pInfo);
        }

        internal ParamInfo GetItem (int n)
        {
            return (ParamInfo) m_items[n];
        }

        /// <summary>
        /// The index is 1-based. An out-of-range index throws the PsqlException created with
        /// ERR_SQL_INVALID_DATA_TYPE.
        /// </summary>
        internal object GetObject (int index)
        {
            if (index < 1 || index > Count)
                throw PsqlException.create (PsqlExceptionReason.ERR_SQL_INVALID_DATA_TYPE);
            return GetItem (index - 1).Value;
        }

        /// <summary>
        /// Reads an int32 block count and then each block. Values are copied onto items that
        /// already exist, so the set must hold every parameter number the server returns.
        /// </summary>
        internal void ReadFrom (LnaResponse res)
        {
            int blockCount = res.ReadInt32 ();
            for (int i = 0; i < blockCount; i++) {
                ReadParamBlockFrom (res);
            }
        }

        /// <summary>
        /// The index here is 0-based, unlike the SetInParameter and RegisterOutParameter overloads.
        /// </summary>
        internal void SetDataType (int i, short cDatatype, short sqlDatatype) 
        {
            ParamInfo pParm = GetItem (i);
            pParm.cDataType = cDatatype;
            pParm.sqlDataType = sqlDatatype;
        }

        /// <summary>
        /// Sends two blocks in this order: first every item whose type is not 4, then every item
        /// whose type is not 1. An item of type 2 appears in both blocks.
        /// </summary>
        internal void WriteTo (LnaRequest req)
        {
            WriteParamBlockTo (req, 4);
            WriteParamBlockTo (req, 1);
        }

        /// <summary>
        /// The header counts items whose type is not 4, and the loop sends exactly those items,
        /// each without its value. A zero count goes out as short 0 and then int -1.
        /// </summary>
        internal void WriteDataAtExecParams (LnaRequest req)
        {
            int count = CountParams(4);
            req.Write ((short) count);
            req.Write ((count == 0) ? -1 : count);
            for (int i = 0; i < Count; i++) {
                ParamInfo pInfo = GetItem (i);
                if (pInfo.ParamType != 4)
                    pInfo.WriteDataAtExec (req);
            }
        }

        /// <summary>
        /// Type 4 becomes 2, so an item already registered as output keeps that role. Any other
        /// type becomes 1.
        /// </summary>
        internal void SetInParameter (int index, object v)
        {
            if (index < 1 || index > Count)
                throw PsqlException.create (PsqlExceptionReason.ERR_SQL_INVALID_PARAM_NUM);
            ParamInfo pInfo = GetItem (index - 1);
            pInfo.ParamType = (pInfo.ParamType == 4) ? 
                (short) 2 : (short) 1;
            pInfo.Value = v;
        }

        /// <summary>
        /// Types, numbers and descriptors stay as they were; only the values are reset.
        /// </summary>
        internal void ClearParameterValues ()
        {
            if (m_items != null) {
                for (int i = 0; i < m_items.Count; i++) {
                    GetItem (i).Value = null;
                }
            }
        }

        /// <summary>
        /// Before the value is stored, the code goes through the DataType setter (which maps it and
        /// reruns selectBinding) and the scale is overwritten.
        /// </summary>
        internal void SetInParameter (int index, object v, int sqlDataType, int scale)
        {
            if (index < 1 || index > Count)
                throw PsqlException.create (PsqlExceptionReason.ERR_SQL_INVALID_PARAM_NUM);
            ParamInfo pInfo = GetItem (index - 1);
            pInfo.ParamType = (pInfo.ParamType == 4) ? 
                (short) 2 : (short) 1;
            pInfo.DataType = (short) sqlDataType;
            pInfo.Scale = (short) scale;
            pInfo.Value = v;
        }

        /// <summary>
        /// A type-1 item becomes 2 and keeps its value; any other type becomes 4 and loses its
        /// value. Calling SetInParameter and RegisterOutParameter on one index therefore gives 2 in
        /// either order: 0→1→2 or 0→4→2.
        /// </summary>
        internal ParamInfo RegisterOutParameter (int index, short sqlType)
        {
            if (index < 1 || index > Count)
                throw PsqlException.create (PsqlExceptionReason.ERR_SQL_INVALID_PARAM_NUM);
            ParamInfo pInfo = GetItem (index - 1);
            if (pInfo.ParamType == 1)
                pInfo.ParamType = 2;
            else {
                pInfo.ParamType = 4;
                pInfo.Value = null;
            }
            pInfo.DataType = sqlType;
            return pInfo;
        }

        /// <summary>
        /// Each block starts with an int16 that is read and ignored, then an int32 count (negative
        /// treated as zero). One scratch ParamInfo is reused for every entry, and only its number
        /// and value are used. A number outside 1..Count throws ERR_SQL_INVALID_PARAM_NUM.
        /// </summary>
        private void ReadParamBlockFrom (LnaResponse res)
        {
            res.ReadInt16 ();
            int count = res.ReadInt32 ();
            if (count < 0)
                count = 0;
            if (m_items == null)
                m_items = new ArrayList ();
            ParamInfo pInfo = new ParamInfo ();
            for (int i = 0; i < count; i++) {
                pInfo.ReadFrom (res);
                short num = pInfo.ParamNum;
                if (num <= 0 || num > Count)
                    throw PsqlException.create (PsqlExceptionReason.ERR_SQL_INVALID_PARAM_NUM);
                ParamInfo pInfo2 = GetItem (num - 1);
                pInfo2.Value = pInfo.Value;
            }
        }

        private void WriteParamBlockTo (LnaRequest req, short skipType)
        {
            int count = CountParams (skipType);
            // When eatnums and the count are both positive, eatnums is subtracted; for example, 3
            // matching items with eatnums 1 send a count of 2. Either way a zero count is sent as
            // short 0 and then int -1.
            if (eatnums > 0 && count > 0) {
                count -= eatnums;
                req.Write ((short) (count));
                req.Write ((count == 0) ? -1 : count);
            } else {
                req.Write ((short) count);
                req.Write ((count == 0) ? -1 : count);
            }
            for (int i = eatnums; i < Count; i++) {
                ParamInfo pInfo = GetItem (i);
                if (pInfo.ParamType != skipType) {
                    // In the second block (skipType 1), an item whose type is neither 1 nor 4 has
                    // its stored Value replaced by 0 before it is sent.
                    if (pInfo.ParamType != 1 
                        && pInfo.ParamType != 4 
                        && skipType == 1)
                        pInfo.Value = 0;
                    // Type-4 items reach this line only in the second block; their value is
                    // cleared, so a null value is written.
                    if (pInfo.ParamType == 4)
                        pInfo.Value = null;// do not try to send value.
                    // Overwrites ParamNum with the position counted from the first item after
                    // eatnums. For example, i = 2 with eatnums 1 gives 2.
                    pInfo.ParamNum = (short)(i-eatnums + 1);
                    pInfo.WriteTo (req);
                }
            }
        }

        private int CountParams (short skipType) {
            int count = 0;
            for (int i = 0; i < Count; i++) {
                ParamInfo pInfo = GetItem (i);
                if (pInfo.ParamType != skipType)
                    count++;
            }
            return count;
        }
    }

    /// <summary>
    /// Wraps a byte array with a type code from the PSC_BUFFER constants. The constructors that
    /// take only an array or a Stream leave the type at 0, PSC_BUFFER_EMPTY.
    /// </summary>
    internal class PSCBuffer {

        public const int PSC_BUFFER_EMPTY = 0;
        public const int PSC_BUFFER_PLAIN_DATA = 1;
        public const int PSC_BUFFER_CIPHERED_DATA = 2;
        public const int PSC_BUFFER_HANDSHAKE = 3;
        public const int PSC_BUFFER_SECRET_KEY = 4;
        protected byte [] m_buffer;
        protected int m_type;

        internal PSCBuffer() {}

        internal PSCBuffer (byte [] buf) {
            m_buffer = buf;
        }

        internal PSCBuffer (byte [] buf, int type) {
            m_buffer = buf;
            m_type = type;
        }

        internal PSCBuffer (Stream inStream)
        {
            readFrom (inStream);
        }

        public byte [] getByteArray () { return m_buffer; }
        public void setBufferType (int type) { m_type = type; }
        public int getSize () { return m_buffer.Length; }
        public int getBufferType () { return m_type; }

        /// <summary>
        /// Decrypts the whole buffer with Blowfish keyed by ctx.skeySpec into a new array of the
        /// same length and returns it as a new untyped buffer. Any exception gives null instead.
        /// </summary>
        public PSCBuffer process (Context ctx) {
            // unencrypt m_buffer and return instance of PSCBuffer.
            try {
                //unencrypt the buffer.
                byte [] key = ctx.skeySpec;
                byte [] plainData = new byte [m_buffer.Length];
                Blowfish_NET.Blowfish blowfish = new Blowfish_NET.Blowfish (key);
                blowfish.Decrypt (m_buffer, plainData, 0, 0, m_buffer.Length);
                return new PSCBuffer (plainData);
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// The length is written before the bytes, so a reader can size its array before reading
        /// the data.
        /// </summary>
        public void writeTo(Stream outStream)
        {
            // write the buffer size - an unsigned int.
            NetworkBinaryWriter outbw = new NetworkBinaryWriter (outStream);
            outbw.Write (m_buffer.Length);
            // write buffer
            outbw.Write (m_buffer, 0, m_buffer.Length);
        }
	
        public void readFrom(Stream inStream)
        {
        }
    }

    /// <summary>
    /// Keeps buffers in insertion order. addBuffer appends and increments rows, which starts at 1
    /// in the parameterless constructor and at 0 in the buffer one. getBufferCount reports the list
    /// size, not rows.
    /// </summary>
    internal class PSCBufferSet {
        public int rows;
        private ArrayList m_items;

        public PSCBufferSet() { rows = 1; m_items = new ArrayList(rows); }

        ~PSCBufferSet() {}
	
        public PSCBufferSet(PSCBuffer buffer) {
            // m_items has no initializer and this constructor chains to no other, so this branch
            // always runs.
            if (m_items == null) {
                rows = 0;
                m_items = new ArrayList(rows);
            }
            addBuffer(buffer);
        }

        public void addBuffer(PSCBuffer buf) 
        {
            rows++;
            m_items.Insert(m_items.Count, buf);
        }
	
        public void writeTo(Stream dos) {}
	
        public int getBufferCount() 
        {
            return m_items.Count;
        }
	
        public PSCBuffer getBuffer(int index) 
        { 
            return (PSCBuffer) m_items[index];
        }
	
        // reference this buffer as a PSCHandshakeBuffer
        public PSCHandshakeBuffer getBuffer1(int index) 
        { 
            // The cast throws InvalidCastException for an item that is not a PSCHandshakeBuffer.
            return (PSCHandshakeBuffer) m_items[index];
        }
	
	
        private int getTotalSize() 
        {
            int result = 0;
            return result;
        }

    }

    //the structure of a handshake message (server's) as follows:
    // message header (4 bytes) + number of handshake messages(4 bytes) +handshake message1 + handshake message2+....+handshake message n
    //handshake message includes at least two:
    //     hello messages(28 bytes)
    //     server public key
    // so the structure turns to:
    //     4 bytes + 4 bytes + 28 bytes + key
    internal class PSCHandshakeBuffer : PSCBuffer {
        // message in the buffer
        public const int MESSAGE_TYPE_CLIENT_HELLO			= 1;
        public const int MESSAGE_TYPE_SERVER_HELLO			= 2;
        public const int MESSAGE_TYPE_SERVER_KEY_EXCHANGE	= 12;

        // header sizes
        public const int HANDSHAKE_BUFFER_HEADER_SIZE		= 4;//	bytes
        // OFFSET
        private const int COUNT_OFFSET = 0;
        /// <summary>
        /// Count and status are single bytes at offsets 0 and 2. The setters throw
        /// OverflowException from Convert.ToByte for values outside 0 to 255.
        /// </summary>
        private const int STATUS_OFFSET = 2;

        public PSCHandshakeBuffer() { }

        public PSCHandshakeBuffer (byte[] buffer) { m_buffer = buffer; }

        // buffer info accessors and mutators
        public void setStatus(int status) { m_buffer[STATUS_OFFSET] = 
                                                Convert.ToByte((short)status); }
        public void setBufferCount(int count) { m_buffer[COUNT_OFFSET] = 
                                                    Convert.ToByte((short)count); }
        public int getStatus() { return m_buffer[STATUS_OFFSET]; }
        public int getBufferCount() { return m_buffer[COUNT_OFFSET]; }

        public void readFrom(Stream inStream) { }

        // this is overriden to extract the server public key from
        // the handshake buffer
        public new PSCBuffer process(Context ctx) {
            // extract encryption method and level
            try {
                // Loops count times but reads fixed offsets of this one buffer. On the first pass,
                // if byte 8 equals MESSAGE_TYPE_SERVER_HELLO, bytes 20 and 24 go into
                // ctx.m_whenEncrypt and ctx.m_encryptLevel. On the second pass the bytes from
                // offset 36 to the end are copied into a new buffer of getSize() - 36 bytes and
                // returned.
                int count = getBufferCount();
                int status = getStatus();
                for (int i=0; i < count; i++) {
                    int size = getSize();
                    int msgType = Convert.ToInt32(m_buffer[8]);
                    if ( i == 0 && msgType == MESSAGE_TYPE_SERVER_HELLO) {
                        int OFFSET_WHEN_ENCRYPT = 20;
                        int OFFSET_ENCRYPT_LEVEL = 24;
                        ctx.m_whenEncrypt = Convert.ToInt32(m_buffer[OFFSET_WHEN_ENCRYPT]);
                        ctx.m_encryptLevel = Convert.ToInt32(m_buffer[OFFSET_ENCRYPT_LEVEL]);
                    } else if ( i == 1 ) {//key start at 36 = 32 + 4.	
	 			
                        int pskLen = size - 36;
                        byte [] serverPskBuf = new byte [pskLen];	
                        int k = 0;
                        for (int a = 36; a < m_buffer.Length; a++) {
                            serverPskBuf [k++] = m_buffer[a];
                        }
                        return new PSCBuffer (serverPskBuf);
                    }
                }
            } catch {
            }
            // Reached when count is below 2 or after any exception. For example, a buffer shorter
            // than 36 bytes makes the array size negative, and that throws.
            return null;
        }
    }

    /*
* This class represents a handshake message that is being sent over
* the wire to the client.
*/

    internal class PSCHandshakeMessage : PSCHandshakeBuffer
    {
        // header sizes
        public const int HANDSHAKE_MESSAGE_HEADER_SIZE	= 8;//	bytes
        // offsets
        private const int LENGTH_OFFSET		= 4;
        /// <summary>
        /// Length and type are one byte each at offsets 4 and 8. Byte 8 is the same position
        /// PSCHandshakeBuffer.process checks for the message type.
        /// </summary>
        private const int TYPE_OFFSET			= 8;

        public PSCHandshakeMessage() { }

        // reference a previously allocated buffer
        public PSCHandshakeMessage(byte [] buffer) { m_buffer = buffer; }

        // buffer info accessors and mutators
        public void setLength(int length) { m_buffer[LENGTH_OFFSET] = 
                                                Convert.ToByte((short)length); }
        public void setHandshakeType(int type) { m_buffer[TYPE_OFFSET] = 
                                                     Convert.ToByte((short)type); }
        public int getLength() { return m_buffer[LENGTH_OFFSET]; }
        public int getHandshakeType() { return m_buffer[TYPE_OFFSET]; }
    }

    /*
* This class represents a Hello message that is being
* sent over the wire to the client.
*/
    internal class PSCHelloMessage : PSCHandshakeMessage {

        public const int HELLO_MESSAGE_SIZE 	= 28;
        // offsets
        private const int MAJOR_VER_OFFSET 	= 12;
        private const int MINOR_VER_OFFSET 	= 14;
        private const int ID_OFFSET 		= 16;
        private const int WIRE_ENC_OFFSET 	= 20;
        /// <summary>
        /// Every offset lies inside the 28 bytes the parameterless constructor allocates. A
        /// caller-supplied array needs at least 25 bytes for every accessor to work.
        /// </summary>
        private const int LEVEL_OFFSET 		= 24;
        public PSCHelloMessage(byte [] buffer) { m_buffer = buffer; }
        public PSCHelloMessage() { m_buffer = new byte [HELLO_MESSAGE_SIZE]; }

        // buffer info accessors and mutators
        public void setVersion(int major, int minor) { m_buffer[MAJOR_VER_OFFSET] = 
                                                           Convert.ToByte((short)major); }
        public int getMajorVersion() { return Convert.ToInt32(m_buffer[MAJOR_VER_OFFSET]);}
        public int getMinorVersion() { return Convert.ToInt32(m_buffer[MINOR_VER_OFFSET]);}
        public void setId (int id) { m_buffer[ID_OFFSET] = Convert.ToByte(id); }
        public int getId () { return Convert.ToInt32(m_buffer[ID_OFFSET]); }
        public void setWireEncryption(int we) { m_buffer[WIRE_ENC_OFFSET] = 
                                                    Convert.ToByte(we); }
        public int getWireEncryption() { return Convert.ToInt32(m_buffer[WIRE_ENC_OFFSET]); }
        public void setEncryptionLevel(int el) { m_buffer[LEVEL_OFFSET] = 
                                                     Convert.ToByte(el); }
        public int getEncryptionLevel() { return Convert.ToInt32(m_buffer[LEVEL_OFFSET]); }

        public new void readFrom(Stream inStream) { }
    }


    /*
* This class represents a Key Exchange message that is being
* sent over the wire to the client.
*/
    internal class PSCKeyExchangeMessage : PSCHandshakeMessage {
        public const int MAX_KEY_BUFFER_SIZE= 1024; // max size for key buffer

        public PSCKeyExchangeMessage (byte [] buffer) { m_buffer = buffer; }
	
        public PSCKeyExchangeMessage () {}
	
        // get the encrypted pre-secret key
        private PSCBuffer getEncryptedKey() 
        {
            return null;
        }

        public new void readFrom(Stream inStream)
        {
            int status = getLength();
        }

    }

    internal struct ResultCacheConst {
        // Concurrency
        internal const int CONCUR_READ_ONLY = 1007;
        internal const int CONCUR_UPDATABLE = 1008;
        // Fetch Direction
        internal const int FETCH_FORWARD = 1000;
        internal const int FETCH_REVERSE = 1001;
        internal const int FETCH_UNKNOWN = 1002;
        // Cursor Type
        internal const int TYPE_FORWARD_ONLY = 1003;
        internal const int TYPE_SCROLL_INSENSITIVE = 1004;
        internal const int TYPE_SCROLL_SENSITIVE = 1005;
        // Row Status
        internal const int ROW_NONE = 0;
        internal const int ROW_FIRST = 1;
        internal const int ROW_LAST = -1;

        /// <summary>
        /// Sentinels at the int limits, so every real row number compares above ROW_BEFORE_FIRST
        /// and below ROW_AFTER_LAST.
        /// </summary>
        internal static int ROW_BEFORE_FIRST = Int32.MinValue;
        internal static int ROW_AFTER_LAST = Int32.MaxValue;
        // Update Status
        internal static short ROW_STATUS_NONE = (short) 3;
        internal static short ROW_STATUS_UNCHANGED = (short) 0;
        internal static short ROW_STATUS_DELETED = 1;
        internal static short ROW_STATUS_UPDATED = 2;
        internal static short ROW_STATUS_ADDED = 4;
        internal const short ROW_STATUS_UPDATING = -1000;
    }
}
