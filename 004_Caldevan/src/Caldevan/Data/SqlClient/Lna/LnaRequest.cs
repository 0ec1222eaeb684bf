/*
 * Builds one LNA request in a memory buffer and sends it. The constructors that take an LnaObject
 * leave room for a header, and callers then write the payload with the big-endian writers
 * inherited from NetworkBinaryWriter. WriteTo or EncryptedWriteTo fills in the header and copies
 * the buffer to the network. Function, RequestNumber and NextRequest must be set before sending,
 * because UpdateHeader copies them into the header. ReInit empties the buffer so that the same
 * instance can carry another request.
 */
using System;
using System.IO;
using System.Text;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary> This class abstracts a LNA request. It contains a NetworkBinaryWriter Attribute
	/// that is used to manage the request data.
	/// </summary> 
	internal class LnaRequest:NetworkBinaryWriter
	{
		internal virtual int Function
		{
			get
			{
				return m_function;
			}
			set
			{
				m_function = value;
			}			
		}

		internal virtual System.Int16 RequestNumber
		{
			get
			{
				return m_requestNumber;
			}
			set
			{
				m_requestNumber = value;
			}
		}

		internal virtual System.Int16 NextRequest
		{
			get
			{
				return m_nextRequest;
			}
			set
			{
				m_nextRequest = value;
			}
		}

		internal virtual System.IO.BinaryWriter DataOutput
		{
			get
			{
				return this;
			}			
		}

		/// <summary>
		/// This offset counts the header area, so the first payload byte is not at 0.
		/// </summary>
		internal virtual long Position
		{
			get
			{
				return m_buffer.Position;
			}
		}

		internal virtual System.Text.Encoding Encoding
		{
			get
			{
				return m_encoding;
			}
		}

		// This is here only to duplicate legacy java code
		internal System.IO.MemoryStream MBuffer()
		{
			return m_buffer;
		}

		private const int DEF_BUF_SIZE = 128;

		private System.Int32 m_function;
		private System.Int16 m_requestNumber;
		private System.Int16 m_nextRequest;
		private System.Text.Encoding m_encoding;
		private System.IO.MemoryStream m_buffer;
		private static readonly byte[] signature = new byte[]{(byte) (0x43), (byte) (0x45), (byte) (0x53), (byte) (0x50)};
		private System.IO.MemoryStream men_buffer;

		/// <summary>
		/// When set, each socket write is wrapped in PreSocketWrite and PostSocketWrite calls,
		/// which receive the byte count.
		/// </summary>
		internal PsqlStatistics Statistics;

		/// <summary> Create a LnaRequest</summary>
		internal LnaRequest(LnaObject obj):base()
		{
			// Every single-argument string writer uses this encoding. The 128-byte capacity is
			// only a starting size, since the stream grows.
			m_encoding = obj.Encoding;
			m_buffer = new System.IO.MemoryStream(DEF_BUF_SIZE);
			OutStream = m_buffer;
			SkipHeader();
		}

		internal LnaRequest(System.IO.MemoryStream memstream)
		{
			// No header room is skipped and no encoding is set here, so writes start wherever the
			// given stream is positioned.
			m_buffer = memstream;
			OutStream = m_buffer;
		}
		
		/// <summary> Create a LnaRequest of a given size</summary>
		internal LnaRequest(LnaObject obj, int dataSize):base(null)
		{
			m_encoding = obj.Encoding;
			m_buffer = new System.IO.MemoryStream(dataSize);
			OutStream = m_buffer;
			SkipHeader();
		}

		internal void SeekToEnd()
		{
			m_buffer.Seek(0, SeekOrigin.End);
		}
		
		internal void Seek(int pos)
		{
			m_buffer.Seek(pos, SeekOrigin.Begin);
		}

		internal void WriteTime(System.TimeSpan v)
		{
			// Each field is written as a big-endian 16-bit value. Only the Hours, Minutes and
			// Seconds components are sent, so a value of 1.02:03:04 writes 2, 3, 4.
			Write(System.Convert.ToInt16(v.Hours));
			Write(System.Convert.ToInt16(v.Minutes));
			Write(System.Convert.ToInt16(v.Seconds));
		}

		internal void WriteTimeAsDateTime(System.DateTime v)
		{
			Write(System.Convert.ToInt16(v.Hour));
			Write(System.Convert.ToInt16(v.Minute));
			Write(System.Convert.ToInt16(v.Second));
		}

		internal void WriteDate(System.DateTime v)
		{
			Write(System.Convert.ToInt16(v.Year));
			Write(System.Convert.ToInt16(v.Month));
			Write(System.Convert.ToInt16(v.Day));
		}

		internal void WriteGuid(Guid v)
		{
			int guidStrLen = 0;
			string strGuid;
			strGuid = v.ToString();
			
			byte[] bytes = Encoding.GetBytes(strGuid);
			
			guidStrLen = bytes.Length;
			Write(guidStrLen);
			if (guidStrLen > 0)
				WriteString(strGuid);
		}

		internal void  WriteTimestamp(System.DateTime v)
		{
			// Six shorts followed by a 32-bit millisecond count make 16 bytes in all.
			Write((System.Int16) v.Year);
			Write((System.Int16) v.Month);
			Write((System.Int16) v.Day);
			Write((System.Int16) v.Hour);
			Write((System.Int16) v.Minute);
			Write((System.Int16) v.Second);
			Write(((System.Int32) v.Millisecond));
		}
		
		internal void WriteTimestampAsString(System.String v)
		{
			// Relies on fixed character positions: year at 0-3, month at 5-6, day at 8-9, hour at
			// 11-12, minute at 14-15, second at 17-18, and a seven-digit fraction at 20-26. That
			// fraction is converted as a whole integer and written as the millisecond field, and a
			// string shorter than 27 characters throws.
			System.Int16 year = System.Convert.ToInt16(v.Substring(0, (4) - (0)));
			Write(year);
			System.Int16 month = System.Convert.ToInt16(v.Substring(5, (7) - (5)));
			Write(month);
			System.Int16 day = System.Convert.ToInt16(v.Substring(8, (10) - (8)));
			Write(day);
			System.Int16 hour = System.Convert.ToInt16(v.Substring(11, (13) - (11)));
			Write(hour);
			System.Int16 min = System.Convert.ToInt16(v.Substring(14, (16) - (14)));
			Write(min);
			System.Int16 sec = System.Convert.ToInt16(v.Substring(17, (19) - (17)));
			Write(sec);
			System.Int32 ms = System.Convert.ToInt32(v.Substring(20, (27) - (20)));
			Write(ms);
		}
		
		public void  WriteString(System.String v)
		{
			WriteString(v, Encoding);
		}
		
		public void  WriteNullTermString(System.String v)
		{
			WriteNullTermString(v, Encoding);
		}
		
		public void  WriteString(System.String v, System.Text.Encoding encoding)
		{
			// A null string is sent as the SQL_NULL_DATA marker in place of a length, with no
			// bytes after it. Any other string is sent as a 4-byte byte count followed by the
			// encoded bytes.
			if (v == null)
			{
				Write(LnaConstants.SQL_NULL_DATA);
				return ;
			}
			
			byte[] bytes = encoding.GetBytes(v);
			Write(bytes.Length);
			Write(bytes, 0, bytes.Length);
		}
		
		public void  WriteNullTermString(System.String v, System.Text.Encoding encoding)
		{
			if (v == null)
			{
				Write(LnaConstants.SQL_NULL_DATA);
				return ;
			}

			byte[] bytes = encoding.GetBytes(v);
			// The length includes the trailing zero byte. In a one-byte encoding, "abc" is sent as
			// length 4 followed by the bytes 61 62 63 00.
			Write(bytes.Length + 1);
			Write(bytes, 0, bytes.Length);
			Write((System.Byte) 0);
		}
		
		public void  WriteBytes(byte[] v)
		{
			// A null array is sent as length 0, the same as an empty array.
			if (v == null)
			{
				Write(0);
				return ;
			}
			
			Write(v.Length);
			Write(v, 0, v.Length);
		}
		
		public void  WriteBytes(byte[] v, int n)
		{
			if (v == null)
			{
				Write(0);
				return ;
			}
			// When n is zero or negative, nothing is written, not even a length.
			if (n > 0)
			{
				Write(n);
				Write(v, 0, n);
			}
		}

		public void WriteBigDecimal(decimal v)
		{
			WriteString(v.ToString());
		}

		public void WriteTo(Stream outStream)
		{
			// The sizes are only known once the payload is complete, so the header is filled in
			// now. UpdateHeader leaves the position at the end of the buffer.
			UpdateHeader();

			//Collect statistics if they are wanted
			if (this.Statistics != null)
			{
				this.Statistics.PreSocketWrite();
				m_buffer.WriteTo(outStream);
				this.Statistics.PostSocketWrite((int) m_buffer.Length);
			}
			else
			{
				//Do not take snapshots if statistics not wanted
				m_buffer.WriteTo(outStream);
			}
			
			outStream.Flush();
		}

		public void EncryptedWriteTo(Stream outStream, Blowfish_NET.Blowfish mBlowfish)
		{
			// The pad length is always between 1 and 8. A 40-byte buffer gets 8 pad bytes and a
			// 43-byte buffer gets 5, which makes the encrypted part a multiple of 8.
			UpdateHeader();

			// Collect data about the buffer
			long padLen = 8 - (m_buffer.Length % 8);
			long containSize = m_buffer.Length;
			long packetSize = containSize + padLen;
			
			// The 8 extra bytes at the front of the output hold the four signature bytes and the
			// packet size, so encryption writes its output starting at offset 8.
			byte[] inBuffer = new byte[packetSize + 8];
			byte[] outBuffer = new byte[packetSize + 8];

			byte[] fourSignature = new byte[8];
			
			fourSignature  = BitConverter.GetBytes(packetSize);

			outBuffer[(int) 0] = signature[0];
			outBuffer[(int) 1] = signature[1];
			outBuffer[(int) 2] = signature[2];
			outBuffer[(int) 3] = signature[3];
			// BitConverter returns host byte order, so on a little-endian host taking the low four
			// bytes in reverse puts the size in big-endian order.
			outBuffer[(int) 4] = fourSignature[3];
			outBuffer[(int) 5] = fourSignature[2];
			outBuffer[(int) 6] = fourSignature[1];
			outBuffer[(int) 7] = fourSignature[0];
			
			// Copy the buffer contents, leaving room for the padding
			System.Array.Copy(m_buffer.GetBuffer(), 0, inBuffer, 0, containSize);
			
			// Fill the buffer with padded bytes
			for (int padCount = 0; padCount < padLen; padCount++)
			{
				// Each pad byte holds the pad count, which is how EncryptedReadFrom knows how many
				// bytes to strip.
				inBuffer[(int) (containSize + padCount)] = (byte) padLen;
			}
			
			// Encrypt the buffer
			mBlowfish.Encrypt(inBuffer, outBuffer, 0, 8, (int) packetSize);

			// Buffer it to a memory stream
			men_buffer = new MemoryStream(outBuffer);
			NetworkBinaryWriter bw = new NetworkBinaryWriter(men_buffer);
			men_buffer.Write(outBuffer, 0 , outBuffer.Length);
			
			// Write it to the network
			
			//Collect statistics if they are wanted
			if (this.Statistics != null)
			{
				this.Statistics.PreSocketWrite();
				men_buffer.WriteTo(outStream);
				// The count reported here includes the 8-byte prefix and the padding.
				this.Statistics.PostSocketWrite((int) outBuffer.Length);
			}
			else
			{
				//Do not take snapshots
				men_buffer.WriteTo(outStream);
			}
			
			outStream.Flush();
		}

		public void ReInit()
		{
			// Seeking past the end of an empty MemoryStream is allowed. The first payload write
			// fills the header area with zeros, which UpdateHeader later overwrites.
			m_buffer.SetLength(0);
			m_buffer.Seek(LnaConstants.LNA_PACKET_OVERHEAD + LnaConstants.LNA_DATA_OVERHEAD, SeekOrigin.Begin);
		}

        /// <summary>
        /// Ensures that the string will consume less than maxSize bytes
        /// Truncates remaining characters
        /// </summary>
        /// <param name="inString"></param>
        /// <param name="maxSize">max bytes </param>
        /// <returns></returns>
        public String ResizeStringToFit(String inString, int maxSize)
        {
            // first truncate if requested max size shorter than string
            if (inString.Length > maxSize)
            {
                // Cutting to maxSize characters first shortens the loop. The loop then drops one
                // character at a time until the encoded size is at most maxSize. For example, in
                // UTF-8 with maxSize 4, "ééé" (6 bytes) becomes "éé" (4 bytes).
                inString = inString.Substring(0, maxSize);
            }
            byte[] inBytes = m_encoding.GetBytes(inString);
            while (inBytes.Length > maxSize)
            {
                inString = inString.Substring(0, inString.Length - 1);
                inBytes = m_encoding.GetBytes(inString);
            }
            return inString;
        }

		private void SkipHeader()
		{
			// Reserves the packet overhead plus the data overhead for the header that UpdateHeader
			// writes later.
			m_buffer.Seek(LnaConstants.LNA_PACKET_OVERHEAD + LnaConstants.LNA_DATA_OVERHEAD, SeekOrigin.Begin);
		}

		private void UpdateHeader()
		{
			int bufSize;
			int dataSize;

			// seek to the beginning of the buffer
			m_buffer.Seek(0, SeekOrigin.Begin);
			
			bufSize = (int) m_buffer.Length;
			// The data size leaves out only the packet overhead, so the header's total equals the
			// overhead plus the data size, which is the relation LnaPacket.ReadFrom checks.
			dataSize = bufSize - LnaConstants.LNA_PACKET_OVERHEAD;
			
			// Write the data to the header
			Write(LnaConstants.MAGIC);
			// The field order matches what LnaPacket.ReadFrom reads: magic, total size, two
			// shorts, the data size twice, function, request number, then a short where a response
			// carries its return code, and a final short.
			Write(bufSize);
			Write((short) 0);
			Write((short) 0);
			
			Write(dataSize);
			Write(dataSize);
			Write(m_function);
			Write(m_requestNumber);
			Write(m_nextRequest);
			Write((short) 0);
			
			// seek back to the end of the buffer
			m_buffer.Seek(0, SeekOrigin.End);
		}
	}
}
