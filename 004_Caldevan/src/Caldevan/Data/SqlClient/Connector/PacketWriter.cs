/*
 * Builds outgoing packets in a growable byte array: the body is written from index 30 onward, and
 * WriteHeader later fills the 30 bytes before it. Every numeric write is big-endian, and strings
 * and byte arrays carry an int32 length prefix, matching what PacketReader decodes. FlushToStream
 * sends the packet as it stands, while WriteEncryptedToStream pads it, encrypts it and adds an
 * 8-byte prefix that ResponseReader.ReadEncryptedBody parses. Each of the two send methods calls
 * WriteHeader itself, so it is not called separately before sending.
 */
using System;
using System.IO;
using System.Text;
namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class PacketWriter : BufferSizes
	{
		/// <summary>
		/// Four-byte prefix written at the start of every encrypted packet; ResponseReader reads
		/// the same four bytes back and discards them.
		/// </summary>
		private static readonly byte[] PacketMagic = new byte[4] { 67, 69, 83, 80 };

		private int headerId;

		private short headerCode;

		private short headerStatus;

		private Encoding encoding;

		private byte[] buffer;

		/// <summary>
		/// Cached buffer.Length, which the write methods compare against position + size before
		/// writing.
		/// </summary>
		private int capacity;

		private int position;

		/// <summary>
		/// Total packet size; WriteHeader sets it from position, and the copying constructor sets
		/// it to the copied count.
		/// </summary>
		private int length;

		private const int InitialSize = 128;

		private const int BlockSize = 256;

		/// <summary>
		/// Holds the output of the most recent BitConverter call and is replaced on each 64-bit,
		/// single or double write.
		/// </summary>
		private byte[] scratch;

		private int offset;

		private MemoryStream encryptedStream;

		/// <summary>
		/// Optional statistics hook; when set, each send is wrapped in StartWriteTimer and
		/// EndSocketWrite with the number of bytes sent.
		/// </summary>
		internal Core.Common.ConnectionStatistics Trailer;

		internal virtual int HeaderId
		{
			get
			{
				return headerId;
			}
			set
			{
				headerId = value;
			}
		}

		internal virtual short HeaderCode
		{
			get
			{
				return headerCode;
			}
			set
			{
				headerCode = value;
			}
		}

		internal virtual long Position
		{
			get
			{
				return position;
			}
		}

		internal virtual Encoding TextEncoding
		{
			get
			{
				return encoding;
			}
			set
			{
				encoding = value;
			}
		}

		internal byte[] GetBuffer()
		{
			return buffer;
		}

		/// <summary>
		/// Starts the body at index 30 so the header region stays free for WriteHeader.
		/// </summary>
		internal PacketWriter(ChainedResource resource)
		{
			encoding = resource.TextEncoding;
			buffer = AllocateLargeBuffer(0);
			capacity = buffer.Length;
			scratch = buffer;
			position = 30;
		}

		/// <summary>
		/// Copies the first count bytes of source into a new buffer and continues writing after
		/// them, with length already equal to count.
		/// </summary>
		internal PacketWriter(ChainedResource resource, byte[] source, int count)
		{
			encoding = resource.TextEncoding;
			buffer = AllocateLargeBuffer(count);
			Array.Copy(source, 0, buffer, 0, count);
			capacity = buffer.Length;
			scratch = buffer;
			position = count;
			length = count;
		}

		internal int GetDataLength()
		{
			return length;
		}

		/// <summary>
		/// Moves the write position back to the recorded packet length.
		/// </summary>
		internal virtual void TrimToLength()
		{
			position = length;
		}

		/// <summary>
		/// No range check is made; later writes go to value and still grow the buffer when they
		/// pass capacity.
		/// </summary>
		internal virtual void SetPosition(int value)
		{
			position = value;
		}

		/// <summary>
		/// Writes only the Hours, Minutes and Seconds components, so days and fractions are
		/// dropped: 1.02:03:04.5 is sent as 2, 3, 4.
		/// </summary>
		internal virtual void WriteTimeSpan(TimeSpan value)
		{
			WriteInt16(Convert.ToInt16(value.Hours));
			WriteInt16(Convert.ToInt16(value.Minutes));
			WriteInt16(Convert.ToInt16(value.Seconds));
		}

		/// <summary>
		/// Date part and fractions are dropped, which mirrors PacketReader.ReadTime, since that
		/// method rebuilds the value on the current date.
		/// </summary>
		internal virtual void WriteTime(DateTime value)
		{
			WriteInt16(Convert.ToInt16(value.Hour));
			WriteInt16(Convert.ToInt16(value.Minute));
			WriteInt16(Convert.ToInt16(value.Second));
		}

		internal virtual void WriteDate(DateTime value)
		{
			WriteInt16(Convert.ToInt16(value.Year));
			WriteInt16(Convert.ToInt16(value.Month));
			WriteInt16(Convert.ToInt16(value.Day));
		}

		/// <summary>
		/// Writes six shorts followed by the sub-second part in nanoseconds, which is the layout
		/// PacketReader.ReadDateTime reads.
		/// </summary>
		internal virtual void WriteDateTime(DateTime value)
		{
			// Sub-second ticks times 100: 0.1234567 seconds is 1234567 ticks and becomes
			// 123456700; it stays below 10^9, so it fits in an int.
			int nanoseconds = Convert.ToInt32(value.Ticks - new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second).Ticks) * 100;
			WriteInt16((short)value.Year);
			WriteInt16((short)value.Month);
			WriteInt16((short)value.Day);
			WriteInt16((short)value.Hour);
			WriteInt16((short)value.Minute);
			WriteInt16((short)value.Second);
			WriteInt32(nanoseconds);
		}

		/// <summary>
		/// Parses fixed character positions of yyyy-MM-dd HH:mm:ss.fraction text; a non-numeric
		/// field makes Convert.ToInt16 throw FormatException.
		/// </summary>
		internal virtual void WriteDateTimeString(string value)
		{
			short year = Convert.ToInt16(value.Substring(0, 4));
			WriteInt16(year);
			short month = Convert.ToInt16(value.Substring(5, 2));
			WriteInt16(month);
			short day = Convert.ToInt16(value.Substring(8, 2));
			WriteInt16(day);
			short hour = Convert.ToInt16(value.Substring(11, 2));
			WriteInt16(hour);
			short minute = Convert.ToInt16(value.Substring(14, 2));
			WriteInt16(minute);
			short second = Convert.ToInt16(value.Substring(17, 2));
			WriteInt16(second);
			// Digits from index 20 on are taken as an integer, so nine-digit fractions from
			// PacketReader.ReadDateTimeText round-trip exactly; the value is 0 when there is no
			// fraction.
			int fraction = value.Length > 20 ? Convert.ToInt32(Convert.ToInt32(value.Substring(20, value.Length - 20))) : 0;
			WriteInt32(fraction);
		}

		/// <summary>
		/// Null writes the -1 prefix with no bytes; an empty string writes 0 with no bytes.
		/// </summary>
		public void WriteString(string value, Encoding textEncoding)
		{
			if (value == null)
			{
				WriteInt32(-1);
				return;
			}
			byte[] bytes = textEncoding.GetBytes(value);
			WriteInt32BigEndian(bytes.Length);
			WriteRange(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// The prefix counts one more byte than the encoded text, for the trailing zero byte
		/// written last.
		/// </summary>
		public void WriteNullTerminatedString(string value, Encoding textEncoding)
		{
			if (value == null)
			{
				WriteInt32(-1);
				return;
			}
			byte[] bytes = textEncoding.GetBytes(value);
			WriteInt32(bytes.Length + 1);
			WriteRange(bytes, 0, bytes.Length);
			WriteByte((byte)0);
		}

		/// <summary>
		/// Null and an empty array both produce a 0 prefix with no bytes after it, so a reader
		/// cannot tell them apart.
		/// </summary>
		internal virtual void WriteBytes(byte[] value)
		{
			if (value == null)
			{
				WriteInt32(0);
				return;
			}
			WriteInt32(value.Length);
			WriteRange(value, 0, value.Length);
		}

		/// <summary>
		/// Writes only the first count bytes, and a negative count writes nothing at all, not even
		/// a prefix.
		/// </summary>
		internal virtual void WriteBytesPrefix(byte[] value, int count)
		{
			if (value == null)
			{
				WriteInt32(0);
			}
			else if (count >= 0)
			{
				WriteInt32(count);
				WriteRange(value, 0, count);
			}
		}

		public void WriteDecimal(decimal value)
		{
			WriteDecimalText(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// WriteHeader runs first so the 30 header bytes and length are current; exactly length
		/// bytes are then written and flushed.
		/// </summary>
		public void FlushToStream(Stream stream)
		{
			WriteHeader();
			if (Trailer != null)
			{
				Trailer.StartWriteTimer();
				stream.Write(buffer, 0, length);
				Trailer.EndSocketWrite(length);
			}
			else
			{
				stream.Write(buffer, 0, length);
			}
			stream.Flush();
		}

		/// <summary>
		/// Pads the packet to a multiple of 8, encrypts it and sends an 8-byte prefix, made of the
		/// 4 magic bytes and a big-endian padded length, followed by the ciphertext.
		/// </summary>
		public void WriteEncryptedToStream(Stream stream, Blowfish cipher)
		{
			WriteHeader();
			// Padding is always 1 to 8 bytes: a 130-byte packet gets 6 bytes and becomes 136,
			// while a 128-byte one gets a full 8 and becomes 136.
			long padding = 8 - length % 8;
			long dataLength = length;
			long paddedLength = dataLength + padding;
			byte[] plain = new byte[paddedLength + 8];
			byte[] packet = new byte[paddedLength + 8];
			byte[] lengthBytes = new byte[8];
			lengthBytes = BitConverter.GetBytes(paddedLength);
			packet[0] = PacketMagic[0];
			packet[1] = PacketMagic[1];
			packet[2] = PacketMagic[2];
			packet[3] = PacketMagic[3];
			// BitConverter output is in host order; taking indexes 3 down to 0 gives the
			// big-endian low 32 bits on a little-endian host, which ResponseReader reads back as
			// an int.
			packet[4] = lengthBytes[3];
			packet[5] = lengthBytes[2];
			packet[6] = lengthBytes[1];
			packet[7] = lengthBytes[0];
			Array.Copy(buffer, 0, plain, 0, dataLength);
			// Every padding byte holds the padding count, and ResponseReader uses the last
			// decrypted byte to trim it off.
			for (int i = 0; i < padding; i++)
			{
				plain[dataLength + i] = (byte)padding;
			}
			cipher.Encrypt(plain, packet, 0, 8, (int)paddedLength);
			encryptedStream = new MemoryStream(packet);
			new NetworkBinaryWriter(encryptedStream);
			encryptedStream.Write(packet, 0, packet.Length);
			// The whole packet array is sent, prefix included, and the statistics hook is given
			// packet.Length.
			if (Trailer != null)
			{
				Trailer.StartWriteTimer();
				encryptedStream.WriteTo(stream);
				Trailer.EndSocketWrite(packet.Length);
			}
			else
			{
				encryptedStream.WriteTo(stream);
			}
			stream.Flush();
		}

		/// <summary>
		/// Grows the buffer before writing when the byte would fall past capacity.
		/// </summary>
		internal void WriteByte(byte value)
		{
			if (position + 1 > capacity)
			{
				EnsureCapacity(position + 1);
			}
			buffer[position++] = value;
		}

		internal virtual void WriteByteValue(int value)
		{
			WriteByte((byte)value);
		}

		internal virtual void WriteInt32(int value)
		{
			WriteInt32BigEndian(value);
		}

		internal virtual void WriteInt16(short value)
		{
			WriteInt16BigEndian(value);
		}

		internal void WriteInt64(long value)
		{
			WriteInt64BigEndian(value);
		}

		internal virtual void WriteSingle(float value)
		{
			WriteSingleBigEndian(value);
		}

		internal virtual void WriteDouble(double value)
		{
			WriteDoubleBigEndian(value);
		}

		internal virtual void WriteBoolean(bool value)
		{
			if (value)
			{
				WriteByteValue(1);
			}
			else
			{
				WriteByteValue(0);
			}
		}

		/// <summary>
		/// Only the low 16 bits of value are written, high byte first: 0x1234 becomes 12 34 and -1
		/// becomes FF FF.
		/// </summary>
		internal virtual void WriteInt16BigEndian(int value)
		{
			if (position + 2 > capacity)
			{
				EnsureCapacity(position + 2);
			}
			buffer[position++] = (byte)((uint)(value >> 8) & 0xFFu);
			buffer[position++] = (byte)((uint)value & 0xFFu);
		}

		/// <summary>
		/// Most significant byte first, so 258 becomes 00 00 01 02.
		/// </summary>
		internal virtual void WriteInt32BigEndian(int value)
		{
			if (position + 4 > capacity)
			{
				EnsureCapacity(position + 4);
			}
			buffer[position++] = (byte)((uint)value >> 24);
			buffer[position++] = (byte)((uint)(value >> 16) & 0xFFu);
			buffer[position++] = (byte)((uint)(value >> 8) & 0xFFu);
			buffer[position++] = (byte)((uint)value & 0xFFu);
		}

		/// <summary>
		/// BitConverter yields host byte order, and reversing it gives big-endian on a
		/// little-endian host.
		/// </summary>
		internal void WriteInt64BigEndian(long value)
		{
			scratch = BitConverter.GetBytes(value);
			Array.Reverse(scratch, 0, 8);
			WriteRange(scratch, 0, 8);
		}

		internal void WriteUnsignedByte(uint value)
		{
			WriteByte((byte)value);
		}

		/// <summary>
		/// Only the low 16 bits of value are written.
		/// </summary>
		internal void WriteUInt16BigEndian(uint value)
		{
			WriteByte((byte)(value >> 8));
			WriteByte((byte)value);
		}

		internal void WriteUInt32BigEndian(uint value)
		{
			WriteByte((byte)(value >> 24));
			WriteByte((byte)(value >> 16));
			WriteByte((byte)(value >> 8));
			WriteByte((byte)value);
		}

		internal void WriteUInt64(ulong value)
		{
			scratch = BitConverter.GetBytes(value);
			Array.Reverse(scratch, 0, 8);
			WriteRange(scratch, 0, 8);
		}

		internal void WriteSingleBigEndian(float value)
		{
			scratch = BitConverter.GetBytes(value);
			Array.Reverse(scratch, 0, 4);
			WriteRange(scratch, 0, 4);
		}

		internal void WriteDoubleBigEndian(double value)
		{
			if (position + 8 > capacity)
			{
				EnsureCapacity(position + 8);
			}
			scratch = BitConverter.GetBytes(value);
			Array.Reverse(scratch, 0, 8);
			WriteRange(scratch, 0, 8);
		}

		/// <summary>
		/// A count of zero or less writes nothing; otherwise the buffer grows when needed before
		/// the copy.
		/// </summary>
		internal void WriteRange(byte[] source, int sourceOffset, int count)
		{
			if (count > 0)
			{
				if (position + count > capacity)
				{
					EnsureCapacity(position + count);
				}
				Array.Copy(source, sourceOffset, buffer, position, count);
				position += count;
			}
		}

		/// <summary>
		/// Discards the body by rewinding to just after the header slot.
		/// </summary>
		public void ResetToBodyStart()
		{
			position = 30;
		}

		/// <summary>
		/// Cuts to maxBytes characters first, then drops one character at a time until the encoding
		/// fits: in UTF-8, "ééé" with maxBytes 4 is 6 bytes and becomes "éé".
		/// </summary>
		internal virtual string TruncateString(string value, int maxBytes)
		{
			if (value.Length > maxBytes)
			{
				value = value.Substring(0, maxBytes);
			}
			byte[] bytes = encoding.GetBytes(value);
			while (bytes.Length > maxBytes)
			{
				value = value.Substring(0, value.Length - 1);
				bytes = encoding.GetBytes(value);
			}
			return value;
		}

		/// <summary>
		/// Rewinds to index 0, writes the 30-byte header, and returns position to the end of the
		/// packet.
		/// </summary>
		private void WriteHeader()
		{
			length = position;
			int total = length;
			position = 0;
			// dataLength is the total minus the 16 bytes up to and including the first dataLength
			// field: a 130-byte packet gives 114, which ResponseReader checks as 16 + 114 and
			// reduces by 14 to a 100-byte body.
			int dataLength = total - 16;
			WriteInt32BigEndian(666000666);
			WriteInt32BigEndian(total);
			WriteInt16BigEndian(0);
			WriteInt16BigEndian(0);
			WriteInt32BigEndian(dataLength);
			WriteInt32BigEndian(dataLength);
			WriteInt32BigEndian(headerId);
			WriteInt16BigEndian(headerCode);
			WriteInt16BigEndian(headerStatus);
			WriteInt16BigEndian(0);
			position = length;
		}

		/// <summary>
		/// Doubles the size until it covers required, so a 256-byte buffer that needs 600 grows to
		/// 512 and then 1024; Array.Resize keeps the existing bytes.
		/// </summary>
		private void EnsureCapacity(int required)
		{
			int size = buffer.Length * 2;
			while (size < required)
			{
				size *= 2;
			}
			Array.Resize(ref buffer, size);
			capacity = buffer.Length;
		}
	}
}
