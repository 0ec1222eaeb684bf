/*
 * Holds the payload of one LNA response in a reusable memory stream and decodes it with big-endian
 * reads. The caller assigns the parsed LnaPacket through Packet, and ReadPacketData then copies
 * exactly that packet's PayloadSize bytes from the network and rewinds. After that, the Read*
 * methods decode dates, times, timestamps, GUIDs, strings and byte arrays in wire order. String
 * decoding uses the encoding that AssociateWithRequest copies from the request.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Text;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary>
	/// This class abstracts an LNA response. It is a NetworkBinaryReader
	/// that is used to manage the response data.
	/// </summary>
	internal class LnaResponse : NetworkBinaryReader
	{
		/// <summary>
		/// The header values come from the assigned packet, so Packet must be set before any of
		/// them is read.
		/// </summary>
		internal virtual int Function
		{
			get
			{
				return m_lnaPacket.Function;
			}
			
		}

		internal virtual System.Int16 RequestNumber
		{
			get
			{
				return m_lnaPacket.RequestNumber;
			}
		}

		internal virtual System.Int16 ReturnCode
		{
			get
			{
				return m_lnaPacket.ReturnCode;
			}			
		}
		
		internal virtual long TimeRead
		{
			get
			{
				return m_lnaPacket.TimeRead;
			}
		}

		internal virtual System.Text.Encoding Encoding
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

		internal virtual System.Boolean Tsastring
		{
			get
			{
				return m_tsastring;
			}
			set
			{
				m_tsastring = value;
			}
		}
		
		internal virtual LnaPacket Packet
		{
			set
			{
				m_lnaPacket = value;
			}
		}

		/// <summary>Creates the instance.</summary>
		internal LnaResponse():base(new System.IO.MemoryStream(MAX_ARRAY_SIZE))
		{
			// Keeps the MemoryStream handed to the base reader, so that ReadPacketData can resize
			// it and fill its array directly.
			m_memStream = (System.IO.MemoryStream) (System.Object) BaseStream;
		}
		
		internal void AssociateWithRequest(LnaRequest req)
		{
			m_encoding = req.Encoding;
		}
		
		internal System.TimeSpan ReadTime()
		{
			System.Int16 hours = ReadInt16();
			System.Int16 mins = ReadInt16();
			System.Int16 secs = ReadInt16();
			TimeSpan t = new System.TimeSpan(hours, mins, secs);
			return t;
		}

		/// <summary> Read Caldevan 'TsaTime' as a .NET DateTime. 
		///  We read this information as a TimeSpan, then we convert it
		///  to a DateTime by adding the TimeSpan to the current date and truncate
		///  the Milliseconds (these are always 0)... .
		/// </summary>
		internal System.DateTime ReadTimeAsDateTime()
		{
			System.Int16 hours = ReadInt16();
			System.Int16 mins = ReadInt16();
			System.Int16 secs = ReadInt16();
			TimeSpan t = new System.TimeSpan(hours, mins, secs);

			System.DateTime dateRet;
			// Need to truncate the DateTime to elimate milliseconds
			System.DateTime now = System.DateTime.Now;
			// The received time of day is added to midnight of the current local date.
			dateRet = new System.DateTime(now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day).Add( t);
			return dateRet;
		}
		
		internal System.DateTime ReadDate()
		{
			System.Int16 year = ReadInt16();
			System.Int16 month = ReadInt16();
			System.Int16 day = ReadInt16();
			return new System.DateTime(year, month, day, 0, 0, 0, 0);
		}

		internal System.Guid ReadGuid()
		{
			// The GUID arrives in binary form: a 4-byte and two 2-byte fields in network order,
			// then 8 raw bytes.
			int a = ReadInt32(); 
			System.Int16 b = ReadInt16();
			System.Int16 c = ReadInt16();
			byte[] d = ReadBytes(8);
			
			return new System.Guid(a, b, c, d);
		}
		
		internal System.DateTime ReadTimestamp()
		{
			System.Int16 year = ReadInt16();
			System.Int16 month = ReadInt16();
			System.Int16 day = ReadInt16();
			System.Int16 hour = ReadInt16();
			System.Int16 min = ReadInt16();
			System.Int16 sec = ReadInt16();
			// The 32-bit fraction is read so that the stream moves past the whole 16-byte value.
			// The returned DateTime carries only whole seconds.
			System.Int32 ms = ReadInt32();
			return new System.DateTime(year, month, day, hour, min, sec, 0);
		}


 		/// <summary>
		/// Read Caldevan TIMESTAMP as string. This is a legacy method from the
		///  non .NET provider. It is still used for reading Caldevan's TimeStamp
		///  datatype.
		/// </summary>

		internal System.String ReadTimestampAsString()
		{
			System.Int16 year = ReadInt16();
			System.Int16 month = ReadInt16();
			System.Int16 day = ReadInt16();
			System.Int16 hour = ReadInt16();
			System.Int16 min = ReadInt16();
			System.Int16 sec = ReadInt16();
			System.Int32 ms = ReadInt32();


			// Builds "yyyy-MM-dd HH:mm:ss." with two-digit fields. The fraction is then
			// left-padded with zeros to seven digits, so a fraction of 1234 becomes ".0001234".
			System.Text.StringBuilder bufms = new System.Text.StringBuilder();
			System.Text.StringBuilder bufts = new System.Text.StringBuilder();
			bufms.Append(year);
			bufms.Append('-');
			if ( month < 10)
				bufms.Append("0" + (month));
			else 
				bufms.Append(month);
			bufms.Append('-');
			if ( day < 10 )
				bufms.Append("0" + day);
			else
				bufms.Append(day);
			bufms.Append(' ');
			if ( hour < 10 )
				bufms.Append("0" + hour);
			else 
				bufms.Append(hour);
			bufms.Append(':');
			if ( min < 10 )
				bufms.Append("0" + min);
			else 
				bufms.Append(min);
			bufms.Append(':');
			if ( sec < 10 )
				bufms.Append("0" + sec);
			else
				bufms.Append(sec);
			bufms.Append('.');
			bufts.Append(ms);
			int l = bufts.Length;
			int z = 0;
			// z is the number of digits missing from seven, and it is 0 when the fraction already
			// has seven or more characters.
			for ( int i = l; i < 7; i++ )
			{
				z++;
			}
			for ( int j = 0; j < z; j++ )
			{
				bufms.Append('0');
			}
			bufms.Append(ms);
			
			return bufms.ToString();
		}
		
		public override System.String ReadString()
		{
			return ReadString(Encoding);
		}
		
		public System.String ReadNullTermString()
		{
			return ReadNullTermString(Encoding);
		}

		public System.String ReadString(System.Text.Encoding encoding)
		{
			// The data is a 4-byte byte count followed by that many bytes. When no encoding has
			// been assigned, the bytes are decoded as UTF-8.
			byte[] bytes = ReadBytes();
			if (encoding != null)
				return encoding.GetString(bytes);
			return System.Text.Encoding.UTF8.GetString(bytes);
		}

		public System.String ReadNullTermString(System.Text.Encoding encoding)
		{
			System.String str = ReadString(encoding);
			// Everything from the first NUL character onward is dropped, including the terminator
			// sent by WriteNullTermString.
			int pos = str.IndexOf((System.Char) '\0');
			if (pos >= 0)
				str = str.Substring(0, (pos) - (0));
			return str;
		}

		public byte[] ReadBytes()
		{
			int len = ReadInt32();
			byte[] b = new byte[len];
			ReadBytes(b, len);
			return b;
		}

		public override byte[] ReadBytes(int n)
		{
			byte[] b = new byte[n];
			ReadBytes(b, n);
			return b;
		}
		
		public void ReadBytes(byte[] v, int n)
		{
			// Read may return fewer bytes than asked, so the call repeats until n bytes are
			// filled.
			for (int i = 0; i < n; )
				i += Read(v, i, n - i);
		}

		public decimal ReadBigDecimal()
		{
			// Decimals are decoded with the fixed LNA_STR_ENCODING, not the response's encoding.
			return decimal.Parse(ReadString(LnaConstants.LNA_STR_ENCODING));
		}

		public void  skipBytes(int n)
		{
			while (n-- > 0)
			{
				Read();
			}
		}

		public bool IsFull()
		{
			return m_full;
		}

		public void SetCurrentThread()
		{
			// Records the reading thread, so that another thread can later call Interrupt on it.
			// Interrupt does nothing if no thread was recorded.
			m_currentThread = System.Threading.Thread.CurrentThread;
		}
		
		public void Interrupt()
		{
			if (m_currentThread == null)
				return ;
			m_currentThread.Interrupt();
		}

		public void ReInit()
		{
			// Only the full flag is cleared here; the stream and its capacity are kept for the
			// next packet.
			m_full = false;
		}

		public void ReadPacketData(System.IO.Stream inStream)
		{
			// The stream grows to fit a larger payload. It shrinks back to 256 bytes when the
			// payload fits in 256 but the stream had grown past that. For example, a 10,000-byte
			// packet sets the length to 10,000, and a following 100-byte packet shrinks it to 256.
			int dataSize = m_lnaPacket.PayloadSize;

			// Read in a packet

			// Bugfix #14378
			// Release older allocated memory if the strem grew bigger, or if it is too wasteful
			if (dataSize > m_memStream.Length) {m_memStream.SetLength(dataSize);}
			else if (dataSize <= MAX_ARRAY_SIZE && m_memStream.Length > MAX_ARRAY_SIZE) {m_memStream.SetLength(MAX_ARRAY_SIZE);}

			int chunk = 0;
			int nBuf = 0;

			m_memStream.Seek(0, SeekOrigin.Begin);
			// The array is fetched after any resize, so that the socket reads land in the stream's
			// current storage.
			byte[] buffer = m_memStream.GetBuffer();

			// Statistics
			while (chunk < dataSize)
			{
				// Collect statistics if they are wanted
				if (this.Statistics != null)
				{
					this.Statistics.PreSocketRead();
					nBuf = inStream.Read(buffer, chunk, dataSize - chunk);
					this.Statistics.PostSocketRead(nBuf);
				}
				else
				{
					//Do not take snapshots
					nBuf = inStream.Read(buffer, chunk, dataSize - chunk);
				}
				// A read of zero or less means the connection ended before the payload was
				// complete.
				if (nBuf <= 0)
					throw new System.IO.EndOfStreamException();
				chunk += nBuf;
			}

			// Rewinds so that the Read* methods start at the first payload byte.
			m_memStream.Seek(0, SeekOrigin.Begin);
			
			m_full = true;
		}

		private System.Text.Encoding m_encoding;
		private LnaPacket m_lnaPacket;

		private bool m_full;
		private bool m_tsastring;
		
		private System.Threading.Thread m_currentThread;

		/// <summary>
		/// This is both the starting capacity and the size the stream is trimmed back to after a
		/// large packet.
		/// </summary>
		private const int MAX_ARRAY_SIZE = 256;
		internal PsqlStatistics Statistics;
		private System.IO.MemoryStream m_memStream;
	}
}
