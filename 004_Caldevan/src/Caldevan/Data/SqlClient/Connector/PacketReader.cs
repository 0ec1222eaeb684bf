/*
 * Decodes server responses held in a byte array: data holds the bytes, position is the next unread
 * index and limit marks where readable content ends. Each multi-byte read claims its span through
 * readBuffer and readOffset, then builds the value from big-endian wire order using the
 * explicit-layout byte overlays declared below. Strings, dates, times, GUIDs and decimals are
 * built from those primitive reads, so their layouts mirror the matching PacketWriter methods.
 * Interrupt and Reset share the interrupted flag, and Interrupt can reach the reading thread only
 * after CaptureThread has recorded it.
 */
using System;
using System.Text;
using System.Threading;
using Caldevan.Data.SqlClient;
namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class PacketReader : BufferSizes
	{
		/// <summary>
		/// Overlays a short on its two bytes so a value can be assembled byte by byte; the readers
		/// fill Byte1 from the first wire byte, which gives a big-endian decode on a little-endian
		/// host.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
		internal struct Int16Bytes
		{
			[System.Runtime.InteropServices.FieldOffset(0)]
			internal short Value;

			[System.Runtime.InteropServices.FieldOffset(0)]
			internal byte Byte0;

			[System.Runtime.InteropServices.FieldOffset(1)]
			internal byte Byte1;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
		internal struct UInt16Bytes
		{
			[System.Runtime.InteropServices.FieldOffset(0)]
			internal ushort Value;

			[System.Runtime.InteropServices.FieldOffset(0)]
			internal byte Byte0;

			[System.Runtime.InteropServices.FieldOffset(1)]
			internal byte Byte1;
		}

		/// <summary>
		/// Same overlay for int; the readers fill Byte3 first, so wire bytes 00 00 01 00 produce
		/// 256 on a little-endian host.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
		internal struct Int32Bytes
		{
			[System.Runtime.InteropServices.FieldOffset(0)]
			internal int Value;

			[System.Runtime.InteropServices.FieldOffset(0)]
			internal byte Byte0;

			[System.Runtime.InteropServices.FieldOffset(1)]
			internal byte Byte1;

			[System.Runtime.InteropServices.FieldOffset(2)]
			internal byte Byte2;

			[System.Runtime.InteropServices.FieldOffset(3)]
			internal byte Byte3;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
		internal struct UInt32Bytes
		{
			[System.Runtime.InteropServices.FieldOffset(0)]
			internal uint Value;

			[System.Runtime.InteropServices.FieldOffset(0)]
			internal byte Byte0;

			[System.Runtime.InteropServices.FieldOffset(1)]
			internal byte Byte1;

			[System.Runtime.InteropServices.FieldOffset(2)]
			internal byte Byte2;

			[System.Runtime.InteropServices.FieldOffset(3)]
			internal byte Byte3;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
		internal struct Int64Bytes
		{
			[System.Runtime.InteropServices.FieldOffset(0)]
			internal long Value;

			[System.Runtime.InteropServices.FieldOffset(0)]
			internal byte Byte0;

			[System.Runtime.InteropServices.FieldOffset(1)]
			internal byte Byte1;

			[System.Runtime.InteropServices.FieldOffset(2)]
			internal byte Byte2;

			[System.Runtime.InteropServices.FieldOffset(3)]
			internal byte Byte3;

			[System.Runtime.InteropServices.FieldOffset(4)]
			internal byte Byte4;

			[System.Runtime.InteropServices.FieldOffset(5)]
			internal byte Byte5;

			[System.Runtime.InteropServices.FieldOffset(6)]
			internal byte Byte6;

			[System.Runtime.InteropServices.FieldOffset(7)]
			internal byte Byte7;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
		internal struct UInt64Bytes
		{
			[System.Runtime.InteropServices.FieldOffset(0)]
			internal ulong Value;

			[System.Runtime.InteropServices.FieldOffset(0)]
			internal byte Byte0;

			[System.Runtime.InteropServices.FieldOffset(1)]
			internal byte Byte1;

			[System.Runtime.InteropServices.FieldOffset(2)]
			internal byte Byte2;

			[System.Runtime.InteropServices.FieldOffset(3)]
			internal byte Byte3;

			[System.Runtime.InteropServices.FieldOffset(4)]
			internal byte Byte4;

			[System.Runtime.InteropServices.FieldOffset(5)]
			internal byte Byte5;

			[System.Runtime.InteropServices.FieldOffset(6)]
			internal byte Byte6;

			[System.Runtime.InteropServices.FieldOffset(7)]
			internal byte Byte7;
		}

		/// <summary>
		/// Overlaying the float bits lets ReadSingle rebuild an IEEE value directly from wire
		/// bytes, so 3F 80 00 00 yields 1.0f without any arithmetic conversion.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
		internal struct FloatBytes
		{
			[System.Runtime.InteropServices.FieldOffset(0)]
			internal float Value;

			[System.Runtime.InteropServices.FieldOffset(0)]
			internal byte Byte0;

			[System.Runtime.InteropServices.FieldOffset(1)]
			internal byte Byte1;

			[System.Runtime.InteropServices.FieldOffset(2)]
			internal byte Byte2;

			[System.Runtime.InteropServices.FieldOffset(3)]
			internal byte Byte3;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
		internal struct DoubleBytes
		{
			[System.Runtime.InteropServices.FieldOffset(0)]
			internal double Value;

			[System.Runtime.InteropServices.FieldOffset(0)]
			internal byte Byte0;

			[System.Runtime.InteropServices.FieldOffset(1)]
			internal byte Byte1;

			[System.Runtime.InteropServices.FieldOffset(2)]
			internal byte Byte2;

			[System.Runtime.InteropServices.FieldOffset(3)]
			internal byte Byte3;

			[System.Runtime.InteropServices.FieldOffset(4)]
			internal byte Byte4;

			[System.Runtime.InteropServices.FieldOffset(5)]
			internal byte Byte5;

			[System.Runtime.InteropServices.FieldOffset(6)]
			internal byte Byte6;

			[System.Runtime.InteropServices.FieldOffset(7)]
			internal byte Byte7;
		}

		private const int DefaultSize = 256;

		/// <summary>
		/// Shared decode target reused by every string read; it is replaced by a larger array when
		/// a string needs more room and is never shrunk.
		/// </summary>
		private char[] charBuffer = new char[16384];

		/// <summary>
		/// When true, TryReadByte reports the end as soon as position reaches limit instead of
		/// reading past it.
		/// </summary>
		private bool stopAtEnd = true;

		private Encoding encoding;

		/// <summary>
		/// Set to this instance by the constructor.
		/// </summary>
		internal BufferSizes Source;

		private ResponseReader responseReader;

		/// <summary>
		/// Set by Interrupt and cleared by Reset; IsInterrupted reports it.
		/// </summary>
		private bool interrupted;

		private bool marked;

		private Thread readerThread;

		private byte[] data;

		/// <summary>
		/// Index of the next byte to read in data; every read advances it.
		/// </summary>
		private int position;

		/// <summary>
		/// Exclusive end of readable bytes in data; the bounds checks compare limit - position with
		/// the size requested.
		/// </summary>
		private int limit;

		/// <summary>
		/// readBuffer and readOffset record where the most recently claimed span starts, and the
		/// typed readers decode from them rather than from position.
		/// </summary>
		private byte[] readBuffer;

		private byte[] headerBuffer;

		private int readOffset;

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

		internal virtual bool IsMarked
		{
			get
			{
				return marked;
			}
			set
			{
				marked = value;
			}
		}

		internal virtual ResponseReader Reader
		{
			set
			{
				responseReader = value;
			}
		}

		/// <summary>
		/// Points Source back at this instance and starts reading at index zero.
		/// </summary>
		internal PacketReader()
		{
			readBuffer = data;
			Source = this;
			headerBuffer = new byte[14];
			position = 0;
		}

		/// <summary>
		/// Claims count bytes only when that many remain before limit; otherwise position,
		/// readBuffer and readOffset stay as they were.
		/// </summary>
		private void Reserve(int count)
		{
			if (count <= limit - position)
			{
				readBuffer = data;
				readOffset = position;
				position += count;
			}
		}

		/// <summary>
		/// Does not consult limit, so callers must already know a byte remains.
		/// </summary>
		internal byte ReadRawByte()
		{
			return data[position++];
		}

		/// <summary>
		/// At the end it returns 0 and leaves position unchanged; atEnd is the only way to tell
		/// that apart from a real zero byte.
		/// </summary>
		internal byte TryReadByte(out bool atEnd)
		{
			atEnd = stopAtEnd && position == limit;
			if (atEnd)
			{
				return 0;
			}
			return data[position++];
		}

		/// <summary>
		/// Steps back one byte so the byte just taken by TryReadByte or ReadByte is read again.
		/// </summary>
		internal void UnreadByte()
		{
			position--;
		}

		internal bool ReadBoolean()
		{
			if (ReadByte() == 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Swaps in textEncoding only for this one read; the finally block restores the previous
		/// encoding even if ReadFixedString throws.
		/// </summary>
		internal virtual string ReadStringWithEncoding(int count, Encoding textEncoding)
		{
			Encoding previous = encoding;
			encoding = textEncoding;
			try
			{
				return ReadFixedString(count);
			}
			finally
			{
				encoding = previous;
			}
		}

		/// <summary>
		/// Decodes exactly count bytes with the current encoding; a count of zero or less returns
		/// an empty string and consumes nothing.
		/// </summary>
		internal virtual string ReadFixedString(int count)
		{
			if (count <= 0)
			{
				return string.Empty;
			}
			// A string longer than the remaining bytes is treated as a malformed response and
			// raises a bad-response exception.
			if (limit - position >= count)
			{
				readBuffer = data;
				readOffset = position;
				position += count;
			}
			else
			{
				throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_BAD_RESPONSE);
			}
			// Grows the shared char buffer to count chars when needed, and the larger buffer is
			// kept for later calls.
			if (count > charBuffer.Length)
			{
				charBuffer = new char[count];
			}
			int chars = encoding.GetChars(readBuffer, readOffset, count, charBuffer, 0);
			return new string(charBuffer, 0, chars);
		}

		internal int ReadLength()
		{
			return ReadInt32();
		}

		/// <summary>
		/// Throws a bad-response exception when fewer than count bytes remain; otherwise it copies
		/// them and returns count.
		/// </summary>
		internal int ReadBytesInto(byte[] target, int offset, int count)
		{
			int start = position;
			int end = start + count;
			if (limit - position >= count)
			{
				readBuffer = data;
				readOffset = position;
				position += count;
			}
			else
			{
				throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_BAD_RESPONSE);
			}
			int index = 0;
			for (int i = start; i < end; i++)
			{
				target[index++] = readBuffer[i];
			}
			return count;
		}

		/// <summary>
		/// Reinterprets the byte as signed, so 0xFF becomes -1.
		/// </summary>
		internal virtual sbyte ReadSByte()
		{
			return (sbyte)ReadRawByte();
		}

		internal virtual byte ReadByte()
		{
			return data[position++];
		}

		/// <summary>
		/// Assembles two bytes most-significant first: wire bytes 01 02 give 258 and FF FE give -2.
		/// </summary>
		internal virtual short ReadInt16()
		{
			if (limit - position >= 2)
			{
				readBuffer = data;
				readOffset = position;
				position += 2;
			}
			Int16Bytes value;
			value.Value = 0;
			int offset = readOffset;
			value.Byte1 = readBuffer[offset];
			value.Byte0 = readBuffer[++offset];
			return value.Value;
		}

		internal ushort ReadUInt16()
		{
			if (limit - position >= 2)
			{
				readBuffer = data;
				readOffset = position;
				position += 2;
			}
			UInt16Bytes value;
			value.Value = 0;
			int offset = readOffset;
			value.Byte1 = readBuffer[offset];
			value.Byte0 = readBuffer[++offset];
			return value.Value;
		}

		/// <summary>
		/// Unlike the 16-bit reader, this one raises a bad-response exception when fewer than four
		/// bytes remain; length prefixes and every string and byte-array read depend on this check.
		/// </summary>
		internal virtual int ReadInt32()
		{
			if (limit - position >= 4)
			{
				readBuffer = data;
				readOffset = position;
				position += 4;
			}
			else
			{
				throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_BAD_RESPONSE);
			}
			Int32Bytes value;
			value.Value = 0;
			int offset = readOffset;
			value.Byte3 = readBuffer[offset];
			value.Byte2 = readBuffer[++offset];
			value.Byte1 = readBuffer[++offset];
			value.Byte0 = readBuffer[++offset];
			return value.Value;
		}

		internal uint ReadUInt32()
		{
			if (limit - position >= 4)
			{
				readBuffer = data;
				readOffset = position;
				position += 4;
			}
			UInt32Bytes value;
			value.Value = 0u;
			int offset = readOffset;
			value.Byte3 = readBuffer[offset];
			value.Byte2 = readBuffer[++offset];
			value.Byte1 = readBuffer[++offset];
			value.Byte0 = readBuffer[++offset];
			return value.Value;
		}

		/// <summary>
		/// Eight bytes most-significant first, filling Byte7 down to Byte0 of the overlay.
		/// </summary>
		internal virtual long ReadInt64()
		{
			if (limit - position >= 8)
			{
				readBuffer = data;
				readOffset = position;
				position += 8;
			}
			Int64Bytes value;
			value.Value = 0L;
			int offset = readOffset;
			value.Byte7 = readBuffer[offset];
			value.Byte6 = readBuffer[++offset];
			value.Byte5 = readBuffer[++offset];
			value.Byte4 = readBuffer[++offset];
			value.Byte3 = readBuffer[++offset];
			value.Byte2 = readBuffer[++offset];
			value.Byte1 = readBuffer[++offset];
			value.Byte0 = readBuffer[++offset];
			return value.Value;
		}

		internal ulong ReadUInt64()
		{
			if (limit - position >= 8)
			{
				readBuffer = data;
				readOffset = position;
				position += 8;
			}
			UInt64Bytes value;
			value.Value = 0uL;
			int offset = readOffset;
			value.Byte7 = readBuffer[offset];
			value.Byte6 = readBuffer[++offset];
			value.Byte5 = readBuffer[++offset];
			value.Byte4 = readBuffer[++offset];
			value.Byte3 = readBuffer[++offset];
			value.Byte2 = readBuffer[++offset];
			value.Byte1 = readBuffer[++offset];
			value.Byte0 = readBuffer[++offset];
			return value.Value;
		}

		/// <summary>
		/// The four bytes are taken as raw IEEE bits in big-endian order, not as a converted
		/// integer.
		/// </summary>
		internal virtual float ReadSingle()
		{
			if (limit - position >= 4)
			{
				readBuffer = data;
				readOffset = position;
				position += 4;
			}
			FloatBytes value;
			value.Value = 0f;
			int offset = readOffset;
			value.Byte3 = readBuffer[offset];
			value.Byte2 = readBuffer[++offset];
			value.Byte1 = readBuffer[++offset];
			value.Byte0 = readBuffer[++offset];
			return value.Value;
		}

		internal virtual double ReadDouble()
		{
			if (limit - position >= 8)
			{
				readBuffer = data;
				readOffset = position;
				position += 8;
			}
			DoubleBytes value;
			value.Value = 0.0;
			int offset = readOffset;
			value.Byte7 = readBuffer[offset];
			value.Byte6 = readBuffer[++offset];
			value.Byte5 = readBuffer[++offset];
			value.Byte4 = readBuffer[++offset];
			value.Byte3 = readBuffer[++offset];
			value.Byte2 = readBuffer[++offset];
			value.Byte1 = readBuffer[++offset];
			value.Byte0 = readBuffer[++offset];
			return value.Value;
		}

		/// <summary>
		/// Three shorts in the order hours, minutes, seconds; TimeSpan normalises overflow, so 0,
		/// 90, 0 becomes one hour thirty minutes.
		/// </summary>
		internal virtual TimeSpan ReadTimeSpan()
		{
			short hours = ReadInt16();
			short minutes = ReadInt16();
			short seconds = ReadInt16();
			return new TimeSpan(hours, minutes, seconds);
		}

		/// <summary>
		/// Takes the same three shorts as ReadTimeSpan and attaches them to the local current date,
		/// because the wire carries no date part.
		/// </summary>
		internal virtual DateTime ReadTime()
		{
			short hours = ReadInt16();
			short minutes = ReadInt16();
			short seconds = ReadInt16();
			TimeSpan timeSpan = new TimeSpan(hours, minutes, seconds);
			DateTime now = DateTime.Now;
			int year = now.Year;
			now = DateTime.Now;
			int month = now.Month;
			now = DateTime.Now;
			return new DateTime(year, month, now.Day).Add(timeSpan);
		}

		/// <summary>
		/// Three shorts year, month, day at midnight; invalid parts such as month 0 make the
		/// DateTime constructor throw ArgumentOutOfRangeException.
		/// </summary>
		internal virtual DateTime ReadDate()
		{
			short year = ReadInt16();
			short month = ReadInt16();
			short day = ReadInt16();
			return new DateTime(year, month, day, 0, 0, 0, 0);
		}

		/// <summary>
		/// Wire layout is a big-endian int, two big-endian shorts and eight raw bytes, matching the
		/// Guid constructor's four parts.
		/// </summary>
		internal virtual Guid ReadGuid()
		{
			int part1 = ReadInt32();
			short part2 = ReadInt16();
			short part3 = ReadInt16();
			byte[] tail = ReadBytes(8);
			return new Guid(part1, part2, part3, tail);
		}

		/// <summary>
		/// Six shorts followed by an int holding nanoseconds.
		/// </summary>
		internal virtual DateTime ReadDateTime()
		{
			short year = ReadInt16();
			short month = ReadInt16();
			short day = ReadInt16();
			short hour = ReadInt16();
			short minute = ReadInt16();
			short second = ReadInt16();
			// Dividing by 100 turns nanoseconds into 100-ns ticks: 123456700 becomes 1234567
			// ticks, or 0.1234567 seconds, and the last two digits are dropped.
			long ticks = ReadInt32() / 100;
			return new DateTime(year, month, day, hour, minute, second).AddTicks(ticks);
		}

		/// <summary>
		/// Reads the same layout as ReadDateTime but returns text, zero-padding month, day, hour,
		/// minute and second to two digits while leaving the year as written.
		/// </summary>
		internal virtual string ReadDateTimeText()
		{
			short year = ReadInt16();
			short month = ReadInt16();
			short day = ReadInt16();
			short hour = ReadInt16();
			short minute = ReadInt16();
			short second = ReadInt16();
			int fraction = ReadInt32();
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(year);
			stringBuilder.Append("-");
			if (month < 10)
			{
				stringBuilder.Append("0");
			}
			stringBuilder.Append(month);
			stringBuilder.Append("-");
			if (day < 10)
			{
				stringBuilder.Append("0");
			}
			stringBuilder.Append(day);
			stringBuilder.Append(" ");
			if (hour < 10)
			{
				stringBuilder.Append("0");
			}
			stringBuilder.Append(hour);
			stringBuilder.Append(":");
			if (minute < 10)
			{
				stringBuilder.Append("0");
			}
			stringBuilder.Append(minute);
			stringBuilder.Append(":");
			if (second < 10)
			{
				stringBuilder.Append("0");
			}
			stringBuilder.Append(second);
			stringBuilder.Append(".");
			// The nanosecond field is always padded to nine digits, so 5000 appears as 000005000
			// and the text keeps its fixed width.
			stringBuilder.Append(fraction.ToString().PadLeft(9, '0'));
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Reads a big-endian int32 byte count and then decodes that many bytes with textEncoding,
		/// or with UTF-8 when textEncoding is null.
		/// </summary>
		public virtual string ReadLengthPrefixedString(Encoding textEncoding)
		{
			int length = ReadInt32();
			// A zero or negative count, including the -1 that PacketWriter writes for null, yields
			// an empty string after consuming only the prefix.
			if (length <= 0)
			{
				return string.Empty;
			}
			// A count larger than the bytes left is rejected before any decoding takes place.
			if (length > limit - position)
			{
				throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_BAD_RESPONSE);
			}
			if (limit - position >= length)
			{
				readBuffer = data;
				readOffset = position;
				position += length;
			}
			if (length > charBuffer.Length)
			{
				charBuffer = new char[length];
			}
			int chars = ((textEncoding != null) ? textEncoding.GetChars(readBuffer, readOffset, length, charBuffer, 0) : Encoding.UTF8.GetChars(readBuffer, readOffset, length, charBuffer, 0));
			return new string(charBuffer, 0, chars);
		}

		/// <summary>
		/// Cuts the text at the first NUL character; PacketWriter.WriteNullTerminatedString counts
		/// a trailing zero byte in its prefix, and this step removes it.
		/// </summary>
		public string ReadNullTerminatedString(Encoding textEncoding)
		{
			string text = ReadLengthPrefixedString(textEncoding);
			int index = text.IndexOf('\0');
			if (index >= 0)
			{
				text = text.Substring(0, index);
			}
			return text;
		}

		/// <summary>
		/// A negative length or one that exceeds the remaining bytes raises a bad-response
		/// exception, while zero returns an empty array.
		/// </summary>
		public byte[] ReadLengthPrefixedBytes()
		{
			int length = ReadInt32();
			if (length < 0 || length > limit - position)
			{
				throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_BAD_RESPONSE);
			}
			byte[] array = new byte[length];
			ReadFully(array, length);
			return array;
		}

		internal virtual byte[] ReadBytes(int count)
		{
			byte[] array = new byte[count];
			ReadFully(array, count);
			return array;
		}

		/// <summary>
		/// Each ReadBytesInto call either throws or returns the full amount requested, so the loop
		/// finishes after one pass, or none when count is 0.
		/// </summary>
		public void ReadFully(byte[] target, int count)
		{
			for (int i = 0; i < count; i += ReadBytesInto(target, i, count - i))
			{
			}
		}

		/// <summary>
		/// The value is a length-prefixed ASCII string parsed with the invariant culture, so '.' is
		/// always the separator; text that is not a number makes decimal.Parse throw
		/// FormatException.
		/// </summary>
		public decimal ReadDecimal()
		{
			return decimal.Parse(ReadLengthPrefixedString(ProtocolConstants.AsciiEncoding), System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Advances through ReadByte one byte at a time; a count of zero or less does nothing.
		/// </summary>
		public void SkipBytes(int count)
		{
			while (count-- > 0)
			{
				ReadByte();
			}
		}

		public bool IsInterrupted()
		{
			return interrupted;
		}

		/// <summary>
		/// Must be called on the reading thread before Interrupt, because it records the thread
		/// that Interrupt will signal.
		/// </summary>
		public void CaptureThread()
		{
			readerThread = Thread.CurrentThread;
		}

		/// <summary>
		/// Sets the flag first and then interrupts the captured thread; if that thread is blocked
		/// in a wait, sleep or join, it receives ThreadInterruptedException.
		/// </summary>
		public void Interrupt()
		{
			interrupted = true;
			if (readerThread != null)
			{
				readerThread.Interrupt();
			}
		}

		/// <summary>
		/// Clears the interrupt flag and rewinds reading to index zero, leaving limit and data
		/// untouched.
		/// </summary>
		public void Reset()
		{
			interrupted = false;
			readOffset = 0;
			position = 0;
		}
	}
}
