/*
 * Sends and receives length-prefixed packets over one TCP connection; each packet has an 8-byte
 * header whose first two bytes give the packet's total length and whose offset 4 holds a packet
 * type. PsqlCommunication connects, or takes an already connected TcpClient, and builds a writer
 * and a reader over the same NetworkStream. The writer fills a 2048-byte buffer and, when a
 * request outgrows it, flushes full packets as it goes; send then finishes and sends the last one.
 * The reader loads one packet at a time and fetches the next whenever a read runs past the current
 * packet's end. Each integer and chunked-byte encoding the writer produces is decoded by a
 * matching reader method.
 */
using System;
using System.Text;
using System.Net.Sockets;
using Caldevan.Data.SqlClient;


namespace Caldevan.Data.SqlClient.Wire
{
    /// <summary>
    /// Holds the socket for one connection; the writer and reader it creates are kept for the
    /// connection's life.
    /// </summary>
    internal class PsqlCommunication
    {
        internal const String footprint = "$Revision:   1.0  $";

        TcpClient m_tcpClient;
        internal PsqlDataConsumer writer;
        PsqlDataProvider reader;
        PsqlConnectionImpl m_connection;

        /// <summary>
        /// Adopts a client that is already connected and makes no connection attempts of its own.
        /// </summary>
        internal PsqlCommunication(PsqlConnectionImpl connection, TcpClient tcpClient)
        {
            m_connection = connection;
            initialize(tcpClient);
        }
        internal PsqlCommunication(PsqlConnectionImpl connection, String host, int port)
        {
            bool success = false;
            int counter = 0;
            m_connection = connection;
            TcpClient tcpClient = null;
            // Loops until createTcpClient returns; exceptions other than SocketException leave the
            // constructor unchanged.
            while ( ! success )
            {
                try 
                {
                    tcpClient = MiviTra.Common.CommonConnectionImpl.createTcpClient(host, port);
                    success = true;
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    // Only socket error code 10061 is retried, and only while fewer than five
                    // retries have run, so at most six attempts are made; any other socket error,
                    // or a sixth 10061, becomes a bad host/port exception carrying host and port.
                    if (e.ErrorCode == 10061 && counter < 5)
                    {
                        counter++;
                    }
                    else
                    {
                        throw PsqlException.create(PsqlExceptionReason.CALDEVAN_BAD_HOST_PORT, host, port.ToString());
                    }
                }
            }
            initialize(tcpClient);
        }
  
        private void initialize(TcpClient tcpClient)
        {
            m_tcpClient = tcpClient;
            writer = new PsqlDataConsumer(m_connection, tcpClient);
            reader = new PsqlDataProviderSinglePacket(m_connection, tcpClient);
        }

        internal TcpClient TcpClient
        {
            get
            {
                return m_tcpClient;
            }
        }
        /// <summary>
        /// Exposes the timeout in seconds while TcpClient stores milliseconds: setting 30 stores
        /// 30000, and 2500 ms stored directly reads back as 2 through integer division.
        /// </summary>
        internal int ReceiveTimeout
        {
            get
            {
                int timeout = m_tcpClient.ReceiveTimeout;
                if (timeout != 0)
                    timeout /= 1000;
                return timeout;
            }
            set
            {
                m_tcpClient.ReceiveTimeout = value*1000;
            }
        }
        internal PsqlDataProvider getReader()
        {
            return reader;
        }
        internal PsqlDataConsumer getWriter()
        {
            return writer;
        }

        /// <summary>
        /// Not symmetric: the getter reports the type of the last packet received, and the setter
        /// sets the type used for outgoing packets.
        /// </summary>
        internal int NSPTPacketType
        {
            get
            {
                return reader.NSPacketType;
            }
            set
            {
                writer.NSPacketType = value;
            }
        }

        /// <summary>
        /// Must be the last call; after it m_tcpClient is null, so TcpClient returns null and
        /// ReceiveTimeout or another close fails.
        /// </summary>
        internal void close()
        {
            m_tcpClient.Close();
            m_tcpClient = null;
        }
    }

    /// <summary>
    /// Buffers an outgoing request as packets: writes go into one buffer after the header, and when
    /// it fills, the packet is sent and a continuation packet starts in the same buffer.
    /// </summary>
    class PsqlDataConsumer
    {
        /// <summary>
        /// Caps the whole packet, header included, so a first packet carries at most 2040 payload
        /// bytes and a continuation packet 2038.
        /// </summary>
        const int MAXSENDPACKETSIZE = 2048;
        const bool ISFIRSTPACKET = true;
        const bool ISNOTFIRSTPACKET = false;
        const bool LASTPACKETOFREQUEST = true;
        const bool MOREPACKETSTOCOME = false;
    
        NetworkStream socket;
        byte[] primaryPacketData;
        System.Text.Encoding m_encoding;
        byte[] staticByteArray;
        PsqlConnectionImpl m_connection;
        /// <summary>
        /// Write cursor and packet length in one; signalEndOfPacket copies it into the header, so
        /// it counts header bytes too.
        /// </summary>
        int numBytesInPrimaryPacketBuffer;
        /// <summary>
        /// Stays 0 until NSPacketType is set, so the header built in the constructor carries type
        /// 0.
        /// </summary>
        int m_NSPacketType;

        internal PsqlDataConsumer(PsqlConnectionImpl connection, TcpClient tcpClient)
        {
            socket = tcpClient.GetStream();
	        primaryPacketData = new byte[MAXSENDPACKETSIZE];
	        numBytesInPrimaryPacketBuffer = 0;
            // Needs primaryPacketData allocated on the previous line, since it writes the header
            // into it.
            signalStartOfPacket(ISFIRSTPACKET);
            m_connection = connection;
            m_encoding = System.Text.Encoding.ASCII;
            // Scratch buffer reused by writeString; it grows when a string needs more room and
            // never shrinks.
            staticByteArray = new byte [256];
        }
        internal Encoding Encoding
        {
            get
            {
                return m_encoding;
            }
            set
            {
                m_encoding = value;
            }
        }
        /// <summary>
        /// Builds the 8-byte header: two length bytes filled in later by signalEndOfPacket, two
        /// zero bytes, the packet type at offset 4, and three zero bytes. Payload starts at offset
        /// 8; a continuation packet also reserves the two flag bytes at offsets 8 and 9.
        /// </summary>
        void signalStartOfPacket(bool thisIsFirstPacket)
        {
            numBytesInPrimaryPacketBuffer = 0;
	        numBytesInPrimaryPacketBuffer++;
	        numBytesInPrimaryPacketBuffer++;

            primaryPacketData[numBytesInPrimaryPacketBuffer++] = 0;
            primaryPacketData[numBytesInPrimaryPacketBuffer++] = 0;

            primaryPacketData[numBytesInPrimaryPacketBuffer++] = (byte)m_NSPacketType;

            primaryPacketData[numBytesInPrimaryPacketBuffer++] = 0;
            primaryPacketData[numBytesInPrimaryPacketBuffer++] = 0;
            primaryPacketData[numBytesInPrimaryPacketBuffer++] = 0;

            if (!thisIsFirstPacket)
            {
                primaryPacketData[numBytesInPrimaryPacketBuffer++] = 0;
                primaryPacketData[numBytesInPrimaryPacketBuffer++] = 0;
            }
        }

	    /// <summary>
	    /// Stores the byte count so far as a big-endian length, so a 300-byte packet gets bytes
	    /// 0x01 and 0x2C.
	    /// </summary>
	    void signalEndOfPacket( bool signalIsDueToSend )
	    {
            primaryPacketData[0] = (byte)((numBytesInPrimaryPacketBuffer >> 8) & 0x00ff);
            primaryPacketData[1] = (byte)((numBytesInPrimaryPacketBuffer)      & 0x00ff);

	        // A packet flushed because the buffer filled has bytes 8 and 9 set to 0 and 32. A
	        // continuation packet reserves them in its header; in the first packet they are the
	        // request's first two bytes.
	        if( ! signalIsDueToSend )
	        {
                primaryPacketData[8] = 0;
                primaryPacketData[9] = 32;
	        }
	    }

	    internal int NSPacketType
	    {
            get
            {
                return m_NSPacketType;
            }
            set
            {
                // Patches offset 4 of the packet already being built, so a type set after writes
                // have begun still applies to the current packet; later headers take it from
                // signalStartOfPacket.
                m_NSPacketType = value;
                primaryPacketData[4] = (byte)m_NSPacketType;
            }
	    }

	    /// <summary>
	    /// When the buffer is full it sends the packet, starts a continuation packet and stores the
	    /// byte there, so a request can span any number of packets.
	    /// </summary>
	    internal void writeByte( byte b )
	    {
	        if( numBytesInPrimaryPacketBuffer < MAXSENDPACKETSIZE )
	        {
		        primaryPacketData[numBytesInPrimaryPacketBuffer++] = b;
	        }
	        else
	        {
		        signalEndOfPacket( MOREPACKETSTOCOME );
		        mysend();
		        signalStartOfPacket( ISNOTFIRSTPACKET );
		        writeByte( b );
	        }
	    }

	    /// <summary>
	    /// Fills what room is left, flushes, and recurses on the rest: with 2000 bytes buffered,
	    /// 100 bytes become 48 here and 52 after a 10-byte continuation header, leaving the cursor
	    /// at 62.
	    /// </summary>
	    internal void writeBytes( byte[] buf, int offset, int len)
        {
            if (numBytesInPrimaryPacketBuffer + len <= MAXSENDPACKETSIZE)
	        {
                Array.Copy(buf, offset, primaryPacketData, numBytesInPrimaryPacketBuffer, len);
		        numBytesInPrimaryPacketBuffer += len;
	        }
	        else
	        {
		        int numBytesToCopyThisTime ;

		        numBytesToCopyThisTime = (MAXSENDPACKETSIZE - numBytesInPrimaryPacketBuffer);

                Array.Copy(buf, offset, primaryPacketData, numBytesInPrimaryPacketBuffer, numBytesToCopyThisTime);

		        numBytesInPrimaryPacketBuffer += numBytesToCopyThisTime;

                signalEndOfPacket(MOREPACKETSTOCOME);

		        mysend();

                signalStartOfPacket(ISNOTFIRSTPACKET);

		        offset += numBytesToCopyThisTime;
		        len -= numBytesToCopyThisTime;

                writeBytes(buf, offset, len);
	        }
	    }

        internal void writeBytes(byte[] buf)
        {
            writeBytes(buf, 0, buf.Length);
        }

	    /// <summary>
	    /// Sends exactly the filled part of the buffer and then records on the connection that a
	    /// send went through.
	    /// </summary>
	    void mysend()
        {
            socket.Write(primaryPacketData, 0, numBytesInPrimaryPacketBuffer);
            m_connection.SuccessfulSend = true;
	    }

	    /// <summary>
	    /// Ends a request: the final packet gets its length, is sent, and the buffer is reset with
	    /// a first-packet header ready for the next request.
	    /// </summary>
	    internal void send()
	    {
          signalEndOfPacket( LASTPACKETOFREQUEST );
	      mysend();
	      signalStartOfPacket( ISFIRSTPACKET );
	    }

	    /// <summary>
	    /// Like the other fixed-width writers it stores straight into the buffer without the room
	    /// check of writeByte, so the current packet must have space for all its bytes.
	    /// </summary>
	    internal void writeBigEndianInt16( int v )
	    {
             primaryPacketData[numBytesInPrimaryPacketBuffer++] = (byte)((v >> 8) & 0xff);
             primaryPacketData[numBytesInPrimaryPacketBuffer++] = (byte)((v)      & 0xff);
	    }

	    internal void writeLittleEndianInt16( int v )
	    {
             primaryPacketData[numBytesInPrimaryPacketBuffer++] = (byte)(v & 0xff);
             primaryPacketData[numBytesInPrimaryPacketBuffer++] = (byte)((v >> 8) & 0xff);
	    }

	    internal void writeBigEndianInt32( int v )
	    {
             primaryPacketData[numBytesInPrimaryPacketBuffer++] = (byte)((v >> 24) & 0xff);
             primaryPacketData[numBytesInPrimaryPacketBuffer++] = (byte)((v >> 16) & 0xff);
             primaryPacketData[numBytesInPrimaryPacketBuffer++] = (byte)((v >> 8 ) & 0xff);
             primaryPacketData[numBytesInPrimaryPacketBuffer++] = (byte)((v     )  & 0xff);
	    }

	    internal void writeLittleEndianInt32( int v )
	    {
             primaryPacketData[numBytesInPrimaryPacketBuffer++] = (byte)((v     ) & 0xff);
             primaryPacketData[numBytesInPrimaryPacketBuffer++] = (byte)((v >> 8) & 0xff);
             primaryPacketData[numBytesInPrimaryPacketBuffer++] = (byte)((v >> 16) & 0xff);
             primaryPacketData[numBytesInPrimaryPacketBuffer++] = (byte)((v >> 24) & 0xff);
	    }

        /// <summary>
        /// A null string writes nothing; otherwise it encodes with the current Encoding, ASCII
        /// unless changed, and writes the bytes without any length prefix, so "abc" adds 3 bytes.
        /// </summary>
        internal void writeString(string stringValue)
        {
            if (stringValue != null)
            {
                int len=m_encoding.GetByteCount (stringValue);
                if (len > staticByteArray.Length)
                    staticByteArray = new byte[len];
                len = m_encoding.GetBytes(stringValue, 0, stringValue.Length, staticByteArray, 0);
                writeBytes(staticByteArray, 0, len);
            }
        }

	    internal void writeBoolean( bool boolvalue )
	    {
		    if( boolvalue )
		        writeByte( 1 );
		    else
		        writeByte( 0 );
	    }

	    /// <summary>
	    /// Writes a count byte and then the magnitude's significant bytes, most significant first;
	    /// the count byte's 0x80 bit marks a negative value, and zero is the single byte 0.
	    /// </summary>
	    internal void writeSB2( short s )
	    {
		    byte rightNibble;
		    bool negative = (s < 0);
    		
		    if( negative )
		    {
		        s *= -1;
		    }
    		
		    // Picks the fewest bytes that hold the magnitude: 300 (0x012C) needs 2 and 5 needs 1.
		    if( s >> 8 != 0 )
		    {
		        rightNibble = 2;
		    }
		    else
		    {
				if( s != 0 )
				{
	                rightNibble = 1;
				}
				else
				{
	                rightNibble = 0;
				}
    			
		    }

		    {
			    byte theByte;

			    // -300 thus writes 0x82, 0x01, 0x2C, which readSB2 decodes.
			    if( negative ) theByte = (byte )(rightNibble + 0x80);
			    else           theByte = rightNibble;

				writeByte(theByte);
		    }
    		
		    {
			    byte i, shift;

			    // Starts at the highest byte to write: for a count of 2 the shift is 8, then 0.
			    shift = (byte)((rightNibble-1)*8);
			    for( i = 0; i < rightNibble; i++ )
			    {
		            writeByte( (byte)( (s>>shift) & 0xff ) );
				    shift -= 8;
			    }
		    }
	    }

	    /// <summary>
	    /// Same layout without a sign bit: 5 writes 0x01, 0x05, and 0 writes only 0x00.
	    /// </summary>
	    internal void writeUB2( ushort s )
	    {
		    byte rightNibble;
    		
		    if( (s >> 8) != 0 )
		    {
		        rightNibble = 2;
		    }
		    else if( s != 0 )
		    {
		        rightNibble = 1;
		    }
		    else
		    {
			    rightNibble = 0;
		    }

			writeByte( rightNibble );
    		
		    {
			    byte i, shift;

			    shift = (byte)((rightNibble-1)*8);
			    for( i = 0; i < rightNibble; i++ )
			    {
		            writeByte( (byte)( (s>>shift) & 0xff ) );
				    shift -= 8;
			    }
		    }
	    }


	    /// <summary>
	    /// Four-byte form of writeSB2: -70000 (0x011170) writes 0x83, 0x01, 0x11, 0x70.
	    /// </summary>
	    internal void writeSB4( int s )
	    {
		    byte rightNibble;
		    bool negative = (s < 0);

		    if( negative )
		    {
		        s *= -1;
		    }

		    if( s >> 24 != 0 )
		    {
		        rightNibble = 4;
		    }
		    else if( s >> 16 != 0 )
		    {
		        rightNibble = 3;
		    }
		    else if( s >> 8 != 0 )
		    {
		        rightNibble = 2;
		    }
		    else
		    {
				if( s != 0 )
				{
	                rightNibble = 1;
				}
				else
				{
	                rightNibble = 0;
				}
		    }

		    {
			    byte theByte;

			    if( negative ) theByte = (byte )(rightNibble + 0x80);
			    else           theByte = rightNibble;

				writeByte(theByte);
		    }

		    {
			    byte i, shift;

			    shift = (byte)((rightNibble-1)*8);
			    for( i = 0; i < rightNibble; i++ )
			    {
		            writeByte( (byte)( (s>>shift) & 0xff ) );
				    shift -= 8;
			    }
		    }
	    }

	    /// <summary>
	    /// Unsigned form with up to four bytes: 0x01000000 writes 0x04 then 0x01, 0x00, 0x00, 0x00.
	    /// </summary>
	    internal void writeUB4( uint s )
	    {
		    byte rightNibble;

		    if( (s >> 24) != 0 )
		    {
		        rightNibble = 4;
		    }
		    else if( (s >> 16) != 0 )
		    {
		        rightNibble = 3;
		    }
		    else if( (s >> 8) != 0 )
		    {
		        rightNibble = 2;
		    }
		    else if( s != 0 )
		    {
		        rightNibble = 1;
		    }
		    else
		    {
			    rightNibble = 0;
		    }

			writeByte( rightNibble );

		    {
			    byte i, shift;

			    shift = (byte)((rightNibble-1)*8);
			    for( i = 0; i < rightNibble; i++ )
			    {
		            writeByte( (byte)( (s>>shift) & 0xff ) );
				    shift -= 8;
			    }
		    }
	    }

	    /// <summary>
	    /// Up to 64 bytes go out as a length byte plus data; longer data is the marker 0xfe, chunks
	    /// of at most 64 each preceded by its size, and a 0 terminator, so 150 bytes become 0xfe,
	    /// 64, ..., 64, ..., 22, ..., 0. Returns the data length, not the bytes written.
	    /// </summary>
	    internal int writeCLR( byte[] data )
	    {
		    int length = data.Length;

		    if( length > 64)
		    {
			    int pos = 0;
			    writeByte( 0xfe );

			    do
			    {
				    int actual = length - pos;
				    int size = (actual <= 64 ) ? actual : 64;

				    writeByte( (byte)size );
				    writeBytes( data, pos, size );
				    pos += size;
			    }
			    while( pos < length );

			    writeByte( 0 );
		    }
		    else
		    {
				writeByte( (byte)length );
				writeBytes( data );
		    }

		    return length;
	    }

	    /// <summary>
	    /// Same encoding over length bytes starting at offset; chunk positions add offset, so only
	    /// that slice is sent.
	    /// </summary>
	    internal int writeCLR( byte[] data, int offset, int length )
	    {
		    int length_ = length;

		    if( length_ > 64 )
		    {
			    int pos = 0;
			    writeByte( 0xfe );

			    do
			    {
				    int actual = length_ - pos;
				    int size = (actual <= 64 ) ? actual : 64;

				    writeByte( (byte)size );
				    writeBytes( data, pos + offset, size );
				    pos += size;
			    }
			    while( pos < length_ );

			    writeByte( 0 );
		    }
		    else
		    {
				writeByte( (byte)length_ );
				writeBytes( data, offset, length );
		    }

		    return length_;
	    }
    }

    /// <summary>
    /// Reads a reply packet by packet: subclasses fill m_packetBuffer in readPacket, and the read
    /// methods here consume it through m_numBytesProcessed, loading the next packet when a read
    /// passes m_endPacketOffset.
    /// </summary>
    internal abstract class PsqlDataProvider
    {
        internal const string footprint = "$Revision:   1.0  $";

		protected const int   NSPT_HEADER_SIZE	 = 8;
		protected const int   MAX_PACKET_SIZE	 = 2048;

        protected int m_numBytesProcessed; // Number of bytes processed in present packet
        protected int m_numBytesInPacketBuffer; // Number of bytes in packet buffer
		/// <summary>
		/// Length taken from the current packet's header; since that length includes the header,
		/// payload runs from offset 8 up to this value.
		/// </summary>
		protected int   m_endPacketOffset;
		protected byte[] m_packetBuffer;
		protected int m_packetBufferSize;
        protected int m_NSPacketType;
		protected PsqlConnectionImpl m_connection;
        protected Encoding m_encoding;

        /// <summary>
        /// Must fill m_packetBuffer with one whole packet and set m_endPacketOffset, m_NSPacketType
        /// and m_numBytesProcessed.
        /// </summary>
        protected abstract void readPacket();
    
        /// <summary>
        /// Set false while readPacket runs; if readPacket throws, it stays false.
        /// </summary>
        protected bool m_idle = true;

		protected NetworkStream	m_socketStream = null;

        internal PsqlDataProvider(PsqlConnectionImpl connection, TcpClient tcpClient)
        {
            m_connection = connection;
            m_socketStream = tcpClient.GetStream();
            m_encoding = System.Text.Encoding.ASCII;
        }
        internal Encoding Encoding
        {
            get
            {
                return m_encoding;
            }
            set
            {
                m_encoding = value;
            }
        }

        internal int NSPacketType
        {
            get
            {
                return m_NSPacketType;
            }
        }

        /// <summary>
        /// Crosses into the next packet on demand, so callers can read a value split over packets.
        /// </summary>
        internal byte readByte()
	    {
            if (m_numBytesProcessed >= m_endPacketOffset)
                receivePiggybackPacket();
            byte ch = m_packetBuffer[m_numBytesProcessed];
            m_numBytesProcessed++;
		    return ch;
	    }

	    /// <summary>
	    /// Copies what remains of this packet, loads the next, and recurses: with 5 bytes left, a
	    /// 12-byte read takes 5 here and 7 from the next packet. Always returns len.
	    /// </summary>
	    internal int readBytes( byte[] b, int offset, int len )
	    {
		    int	numBytesLeftInThisPacket = m_endPacketOffset - m_numBytesProcessed;
            if (len <= numBytesLeftInThisPacket)
            {
                Array.Copy(m_packetBuffer, m_numBytesProcessed, b, offset, len);
                m_numBytesProcessed += len;
            }
            else
            {
		        int leftOver ;

                Array.Copy(m_packetBuffer, m_numBytesProcessed, b, offset, numBytesLeftInThisPacket);
		        m_numBytesProcessed += numBytesLeftInThisPacket;
                offset += numBytesLeftInThisPacket;

		        leftOver = len - numBytesLeftInThisPacket;

                receivePiggybackPacket();

                readBytes(b, offset, leftOver);
            }

            return len;
	    }

        /// <summary>
        /// Loads the first packet of a reply; unlike later packets, its payload starts right after
        /// the 8-byte header.
        /// </summary>
        internal void receive()
	    {
		        m_numBytesInPacketBuffer = 0;
		        m_numBytesProcessed = 0;
                readPacket();
	    }

	    internal bool IsIdle
	    {
	        get
	        {
	            return m_idle;
            }
	    }

	    /// <summary>
	    /// readPacket leaves the cursor at 8, so this moves it to 10, past the two bytes that
	    /// continuation packets reserve after the header.
	    /// </summary>
	    void receivePiggybackPacket()
	    {
		    readPacket();
		    m_numBytesProcessed += 2;		// Skip the first 2 bytes (Packet length)
	    }

	    /// <summary>
	    /// Read may return fewer bytes than asked, so callers loop; a return of 0 means the stream
	    /// has ended and becomes a cancelled-operation exception with code 1013.
	    /// </summary>
	    protected int getArrayOfBytesFromSocket( byte[] b, int offset, int len )
	    {
            int n = m_socketStream.Read(b, offset, len);
            if (n==0)
                throw PsqlException.createFakeServerException(1013, PsqlExceptionReason.USER_CANCELED_OPERATION);
            return n;
	    }

        internal bool readBoolean()
	    {
		    int val = readByte();
		    return ( val != 0);
	    }

	    /// <summary>
	    /// Reverses writeSB2: 0x82, 0x01, 0x2C gives -300; a count above 2 throws an overflow
	    /// exception.
	    /// </summary>
	    internal short readSB2()
	    {
		    byte rightNibble = readByte();
		    bool negative = false;
		    short val = 0;

		    {
			    if ((rightNibble & 0x80) != 0)
			    {
				    negative = true;
				    // Keeps the low three bits as the count once the sign bit is seen.
				    rightNibble &= 0x7;
			    }

			    if (rightNibble > 2)
				    throw PsqlException.create(PsqlExceptionReason.TTC_NUMERIC_OVERFLOW);

			    for (byte i = 0; i < rightNibble; i++)
			    {
				    byte theByte = readByte();
				    val = (short)((val << 8) + theByte);
			    }

			    if (negative) val *= -1;
		    }

		    return val;
	    }

	    /// <summary>
	    /// Has no sign bit, so a count byte of 0x82 is over 2 and throws.
	    /// </summary>
	    internal ushort readUB2()
	    {
		    byte rightNibble = readByte();
		    ushort val = 0;

		    if (rightNibble > 2)
			    throw PsqlException.create(PsqlExceptionReason.TTC_NUMERIC_OVERFLOW);

		    for (byte i = 0; i < rightNibble; i++)
		    {
			    byte theByte = readByte();
			    val = (ushort)((val << 8) + theByte);
		    }

		    return val;
	    }

	    /// <summary>
	    /// Four-byte form of readSB2: 0x83, 0x01, 0x11, 0x70 gives -70000.
	    /// </summary>
	    internal int readSB4()
	    {
		    byte rightNibble = readByte();
		    bool negative = false;
		    int val = 0;

		    if ((rightNibble & 0x80) != 0)
		    {
			    negative = true;
			    rightNibble &= 0x7;
		    }

		    if (rightNibble > 4)
			    throw PsqlException.create(PsqlExceptionReason.TTC_NUMERIC_OVERFLOW);

		    for (byte i = 0; i < rightNibble; i++)
		    {
			    byte theByte = readByte();
			    val = (val << 8) + theByte;
		    }

		    if (negative) val *= -1;

		    return val;
	    }


	    /// <summary>
	    /// Reverses writeUB4; a count above 4 throws.
	    /// </summary>
	    internal uint readUB4()
	    {
		    byte rightNibble = readByte();
		    uint val = 0;

		    if (rightNibble > 4)
			    throw PsqlException.create(PsqlExceptionReason.TTC_NUMERIC_OVERFLOW);

		    for (byte i = 0; i < rightNibble; i++)
		    {
			    byte theByte = readByte();
			    val = (val << 8) + theByte;
		    }

		    return val;
	    }

	    /// <summary>
	    /// Copies a string in writeCLR form into buf at offset and returns its byte count; buf must
	    /// already be large enough.
	    /// </summary>
	    internal int readCLRInBuf(byte[] buf, int offset, int maxlength)
	    {
		    short b = readByte();
		    int length = 0;

		    // A first byte of 0, 0xfd or 0xff means an empty value, and nothing else is read.
		    if ((b == 0) ||
			    (b == 0xfd) ||
			    (b == 0xff))
			    return 0;

		    if (b == 0xfe)
		    {
			    bool first = true;
			    bool japan = m_connection.JapaneseCharsetAsUTF8;
			    b = readByte();

			    do
			    {
				    // With JapaneseCharsetAsUTF8 set, once a chunk size below 0xfe has been read,
				    // a later size byte of 0xfe is skipped and the byte after it is taken as the
				    // size.
				    if (japan)
				    {
					    if (b == 0xfe && first == false)
						    b = readByte();
					    if (b < 0xfe)
						    first = false;
				    }

				    length += readBytes(buf, offset + length, b);

			    }
			    while ((b = readByte()) > 0);
		    }
		    else
		    {
			    readBytes(buf, offset, b);
			    length = (int)b;
		    }

		    return length;
	    }

	    /// <summary>
	    /// Reads a value in writeCLR form into a new array; length is only the starting capacity
	    /// for the chunked form.
	    /// </summary>
	    internal byte[] readCLR(int length)
	    {
    		
		    short b = readByte();
		    int len = 0;
		    byte [] s = null;
    		
		    if (( b == 0 ) || 
			    ( b == 0xfd) ||
			    ( b == 0xff))
			    return new byte[0];
    	
		    if( b == 0xfe )
		    {
			    s = new byte [length];
			    b = readByte();

			    bool first = true;
			    bool japan = m_connection.JapaneseCharsetAsUTF8;

			    do
			    {
				    if (japan)
				    {
					    if (b == 0xfe && first == false)
						    b = readByte();
					    if (b < 0xfe)
						    first = false;
				    }

				    // When a chunk would overflow, capacity grows eightfold: with length 100 and
				    // two 64-byte chunks, the second pushes the total to 128, so the array grows
				    // to 800 with the first 100 bytes copied over.
				    if (len + b > length)
				    {
					    byte[] tmp = new byte[length*8];
					    Array.Copy(s, 0, tmp, 0, length);
					    length *= 8;
					    s = tmp;
				    }

				    len += readBytes(s, len, b);

			    }
			    while ((b = readByte()) > 0);

                // Trims the grown array to the bytes actually read.
                byte[] vchar = new byte[len];
                Array.Copy(s, 0, vchar, 0, len);
                s = vchar;
                
		    }
		    else 
		    {
			    // The single-byte form ignores length and allocates exactly b bytes.
			    s = new byte[(int)b];

			    readBytes(s, 0, b);

		    }

    	
    	
		    return s;
	    }


	    /// <summary>
	    /// An SB4 length comes first; 0 gives an empty array without reading further, and any other
	    /// value is passed to readCLR as its capacity.
	    /// </summary>
	    internal byte[] readVCSAsBytes()
	    {
		    int len;
    		
		    len = readSB4();

		    if( len == 0 )
		        return new byte[0];
		    return readCLR(len);
	    }

        /// <summary>
        /// Always decodes as ASCII, not with the Encoding property.
        /// </summary>
        internal string readVCS()
	    {
	        return System.Text.Encoding.ASCII.GetString(readVCSAsBytes());
	    }

        /// <summary>
        /// Reads straight from the buffer without a packet check, as do the two readers below, so
        /// both bytes must be in the current packet.
        /// </summary>
        internal Int16 readInt16BIG()
	    {
            int tmp = (m_packetBuffer[m_numBytesProcessed++] & 0xff) << 8;
            return (Int16)(tmp + (m_packetBuffer[m_numBytesProcessed++] & 0xff));
	    }

	    internal Int16 readInt16Little()
	    {
            int tmp = m_packetBuffer[m_numBytesProcessed++] & 0xff;
            return (Int16)(tmp + ((m_packetBuffer[m_numBytesProcessed++] & 0xff) << 8));
	    }

	    internal int readInt32Little()
	    {
            int tmp = (m_packetBuffer[m_numBytesProcessed++] & 0xff);
            tmp += ((m_packetBuffer[m_numBytesProcessed++] & 0xff) << 8);
            tmp += ((m_packetBuffer[m_numBytesProcessed++] & 0xff) << 16);
            return tmp + ((m_packetBuffer[m_numBytesProcessed++] & 0xff) << 24);
	    }

        /// <summary>
        /// Reads exactly nrOfBytes, crossing packets if needed, and decodes them with the Encoding
        /// property.
        /// </summary>
        internal string readString(int nrOfBytes)
	    {
                byte[] b = new byte[nrOfBytes];
                int nrOfRead = readBytes(b, 0, nrOfBytes);
                return m_encoding.GetString(b, 0, nrOfRead);
	    }
    }

    /// <summary>
    /// Holds one packet at a time in a buffer that starts at 2048 bytes.
    /// </summary>
    internal class PsqlDataProviderSinglePacket : PsqlDataProvider
    {
        internal PsqlDataProviderSinglePacket(PsqlConnectionImpl connection, TcpClient tcpClient) : base(connection, tcpClient)
	    {
		        m_packetBufferSize = MAX_PACKET_SIZE;
		        m_packetBuffer = new byte[m_packetBufferSize];
	    }

	 
	    protected override void readPacket()
	    {
            m_idle = false;
            m_numBytesInPacketBuffer = 0;
            // The two length bytes may arrive separately, so a one-byte read is followed by a read
            // for the second.
            m_numBytesInPacketBuffer += getArrayOfBytesFromSocket(m_packetBuffer, 0, 2);
            if (m_numBytesInPacketBuffer == 1)
                m_numBytesInPacketBuffer += getArrayOfBytesFromSocket(m_packetBuffer, 1, 1);
            m_endPacketOffset = ((m_packetBuffer[0] & 0xff) << 8) + (m_packetBuffer[1] & 0xff);
            // A packet longer than the buffer replaces it with one of the exact size, keeping the
            // length bytes already read; the larger buffer stays for later packets.
            if (m_endPacketOffset > m_packetBufferSize)
            {
                byte[] tmp = new byte[m_endPacketOffset];
                Array.Copy(m_packetBuffer, tmp, m_numBytesInPacketBuffer);
                m_packetBuffer = tmp;
                m_packetBufferSize = m_endPacketOffset;
            }
            // Keeps reading until the full length is in: a header of 0x01, 0x00 means 256 bytes in
            // all, 248 of them payload.
            while (m_numBytesInPacketBuffer < m_endPacketOffset)
                m_numBytesInPacketBuffer += getArrayOfBytesFromSocket(m_packetBuffer,
                        m_numBytesInPacketBuffer, m_endPacketOffset - m_numBytesInPacketBuffer);
            m_NSPacketType = m_packetBuffer[4];

            // Points the cursor at the first payload byte; receivePiggybackPacket moves it two
            // further for continuation packets.
            m_numBytesProcessed = NSPT_HEADER_SIZE; // Start reading after the header
            m_idle = true;
	    }
	    
    }
}
