/*
 * Decodes values from a received packet body held in data, reading forward from position and, for
 * the checked reads, not past limit. Multi-byte integers and floating-point values are big-endian:
 * each read moves position past the value, keeps its start in sourceOffset, and puts the first
 * byte into the most significant slot of an explicit-layout union. Strings are either a given byte
 * count decoded with the current Encoding or a 4-byte length followed by the bytes, and both go
 * through a reusable char buffer. Date and time values are runs of Int16 fields plus an Int32
 * nanosecond count, in the same layout PacketWriter produces. An interrupted flag and a captured
 * thread let another thread wake the reader.
 */
using System;
using System.Threading;
using System.Text;
using System.Runtime.InteropServices;

namespace Caldevan.Data.SqlClient.Protocol
{

/// <summary> This class reads the protocol packet data.</summary>
internal class PacketReader : BufferSettings
{
	/// <summary>
	/// Each union overlays a value on its bytes; on a little-endian host Byte0 is least
	/// significant, so filling from the highest byte down turns wire order into the value.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	internal struct Int16Union
	{
		[FieldOffset(0)]
		internal short Value;
		[FieldOffset(0)]
		internal byte Byte0;
		[FieldOffset(1)]
		internal byte Byte1;
	}

	[StructLayout(LayoutKind.Explicit)]
	internal struct UInt16Union
	{
		[FieldOffset(0)]
		internal ushort Value;
		[FieldOffset(0)]
		internal byte Byte0;
		[FieldOffset(1)]
		internal byte Byte1;
	}

	[StructLayout(LayoutKind.Explicit)]
	internal struct Int32Union
	{
		[FieldOffset(0)]
		internal int Value;
		[FieldOffset(0)]
		internal byte Byte0;
		[FieldOffset(1)]
		internal byte Byte1;
		[FieldOffset(2)]
		internal byte Byte2;
		[FieldOffset(3)]
		internal byte Byte3;
	}

	[StructLayout(LayoutKind.Explicit)]
	internal struct UInt32Union
	{
		[FieldOffset(0)]
		internal uint Value;
		[FieldOffset(0)]
		internal byte Byte0;
		[FieldOffset(1)]
		internal byte Byte1;
		[FieldOffset(2)]
		internal byte Byte2;
		[FieldOffset(3)]
		internal byte Byte3;
	}

	[StructLayout(LayoutKind.Explicit)]
	internal struct Int64Union
	{
		[FieldOffset(0)]
		internal long Value;
		[FieldOffset(0)]
		internal byte Byte0;
		[FieldOffset(1)]
		internal byte Byte1;
		[FieldOffset(2)]
		internal byte Byte2;
		[FieldOffset(3)]
		internal byte Byte3;
		[FieldOffset(4)]
		internal byte Byte4;
		[FieldOffset(5)]
		internal byte Byte5;
		[FieldOffset(6)]
		internal byte Byte6;
		[FieldOffset(7)]
		internal byte Byte7;
	}

	[StructLayout(LayoutKind.Explicit)]
	internal struct UInt64Union
	{
		[FieldOffset(0)]
		internal ulong Value;
		[FieldOffset(0)]
		internal byte Byte0;
		[FieldOffset(1)]
		internal byte Byte1;
		[FieldOffset(2)]
		internal byte Byte2;
		[FieldOffset(3)]
		internal byte Byte3;
		[FieldOffset(4)]
		internal byte Byte4;
		[FieldOffset(5)]
		internal byte Byte5;
		[FieldOffset(6)]
		internal byte Byte6;
		[FieldOffset(7)]
		internal byte Byte7;
	}

	[StructLayout(LayoutKind.Explicit)]
	internal struct SingleUnion
	{
		[FieldOffset(0)]
		internal float Value;
		[FieldOffset(0)]
		internal byte Byte0;
		[FieldOffset(1)]
		internal byte Byte1;
		[FieldOffset(2)]
		internal byte Byte2;
		[FieldOffset(3)]
		internal byte Byte3;
	}

	[StructLayout(LayoutKind.Explicit)]
	internal struct DoubleUnion
	{
		[FieldOffset(0)]
		internal double Value;
		[FieldOffset(0)]
		internal byte Byte0;
		[FieldOffset(1)]
		internal byte Byte1;
		[FieldOffset(2)]
		internal byte Byte2;
		[FieldOffset(3)]
		internal byte Byte3;
		[FieldOffset(4)]
		internal byte Byte4;
		[FieldOffset(5)]
		internal byte Byte5;
		[FieldOffset(6)]
		internal byte Byte6;
		[FieldOffset(7)]
		internal byte Byte7;
	}

	private bool interrupted = false;

	private bool flagged = false;
	private const int BlockSize = 256;
	private System.Text.Encoding encoding;
	internal BufferSettings currentPacket;
	private PacketHeaderReader headerReader;
	/// <summary>
	/// Reused for every string decode and replaced by a larger array only when a string's byte
	/// count exceeds its length, so ordinary strings need no new buffer.
	/// </summary>
	private char[] chars = new char[16384];
	/// <summary>
	/// While true, TryReadByte reports the end of data at limit; if false it never reports the end.
	/// </summary>
	private bool checkEnd = true;
	private System.Threading.Thread ownerThread;
	private byte[] data;
	private int position;
	private int limit;
	private byte[] source;
	private byte[] headerBytes;
	private int sourceOffset;

	internal virtual System.Text.Encoding Encoding
	{
		get{ return encoding;}
		set
		{
				encoding = value;
		}
	}
	
	internal virtual bool IsFlagged
	{
		get{ return flagged;}
		set
		{
				flagged = value;
		}
	}

	internal virtual PacketHeaderReader HeaderReader
	{
		set
		{
			headerReader = value;
		}
	}

	internal PacketReader()
	{
		source = data;
		// The packet this reader works on is the reader itself.
		currentPacket = this;
		headerBytes = new byte[14];
		position = 0;
	}
	
	private void  Advance(int count)
	{
		if (count <= limit - position)
		{
			source = data;
			sourceOffset = position;
			position += count;
		}
	}
	
	/// <summary>
	/// Checks only the array bounds, not limit, so it can read bytes past limit that are still in
	/// the array.
	/// </summary>
	internal byte ReadByte()
	{
		return data[position++];
	}
	
	internal byte TryReadByte(out bool atEnd)
	{
		// At the end it returns 0 and leaves position where it is, so the caller must test atEnd
		// and not the returned byte.
		atEnd = checkEnd && position == limit;
		if (atEnd)
			return 0;
		else
			return data[position++];
	}
	
	internal void  UnreadByte()
	{
		// Steps back one byte, for example after a TryReadByte peek; nothing stops position going
		// below zero.
		position--;
	}
	
	internal bool ReadBoolean()
	{
		byte value = ReadByteUnchecked();
		if (value == 0)
			return false;
		else
			return true;
	}
	
	internal virtual System.String ReadStringWithEncoding(int count, System.Text.Encoding textEncoding)
	{
		System.Text.Encoding previous = encoding;
		encoding = textEncoding;
		try
		{
			return ReadStringOfLength(count);
		}
		finally
		{
			// Runs even when the read throws, so the reader's own encoding always comes back.
			encoding = previous;
		}
	}
	
	internal virtual System.String ReadStringOfLength(int count)
	{
		// A count of zero or less gives an empty string and leaves position unchanged.
		if (count <= 0)
			return System.String.Empty;
		
		if (limit - position >= count)
		{
			source = data;
			sourceOffset = position;
			position += count;
		}
		else
		{
			// When fewer than count bytes remain, it throws before position moves.
			throw new System.IO.IOException(ErrorMessages.BadResponseMessage);
		}
		
		if (count > chars.Length)
		{
			chars = new char[count];
		}
		// GetChars returns how many chars it produced, which can be fewer than count: in UTF-8 the
		// two bytes C3 A9 give one char.
		int charCount = encoding.GetChars(source, sourceOffset, count, chars, 0);
		return new String(chars, 0, charCount);
	}

	internal int ReadCount()
	{
		return ReadInt32();
	}

	internal int ReadBytesInto(byte[] target, int offset, int count)
	{
		int start = position;
		int end = start + count;

		if (limit - position >= count)
		{
			source = data;
			sourceOffset = position;
			position += count;
		}
		else
		{
			throw new System.IO.IOException(ErrorMessages.BadResponseMessage);
		}

		// Copies the count bytes starting at the old position into target from index 0 onward.
		int index = 0;
		for (int i = start; i < end; i++)
		{
			target[index++] = source[i];
		}
		return count;
	}
	
	internal virtual sbyte ReadSByte()
	{
		return (sbyte) ReadByte();
	}

	internal virtual byte ReadByteUnchecked()
	{
		return data[position++];
	}

	internal virtual short ReadInt16()
	{
		if (limit - position >= 2)
		{
			source = data;
			sourceOffset = position;
			position += 2;
		}
        Int16Union value;
		value.Value = 0;
		byte[] bytes = source;
		int index = sourceOffset;
		// The first wire byte becomes the high byte: 12 34 gives 4660, and FF FE gives -2.
		value.Byte1 = bytes[index];
		value.Byte0 = bytes[index = index + 1];
		return value.Value;
	}

	internal ushort ReadUInt16()
	{
		if (limit - position >= 2)
		{
			source = data;
			sourceOffset = position;
			position += 2;
		}
		UInt16Union value;
		value.Value = 0;
		byte[] bytes = source;
		int index = sourceOffset;
		// The same layout as ReadInt16, but unsigned, so FF FE gives 65534.
		value.Byte1 = bytes[index];
		value.Byte0 = bytes[index = index + 1];
		return value.Value;
	}

	internal virtual int ReadInt32()
	{
		if (limit - position >= 4)
		{
			source = data;
			sourceOffset = position;
			position += 4;
		}
		else
		{
			// Of the fixed-width reads, this one throws when too few bytes remain; ReadCount and
			// every length prefix go through it.
			throw new System.IO.IOException(ErrorMessages.BadResponseMessage);
		}
		Int32Union value;
		value.Value = 0;
		byte[] bytes = source;
		int index = sourceOffset;
		value.Byte3 = bytes[index];
		value.Byte2 = bytes[index = index + 1];
		value.Byte1 = bytes[index = index + 1];
		value.Byte0 = bytes[index = index + 1];
		return value.Value;
	}

	internal uint ReadUInt32()
	{
		if (limit - position >= 4)
		{
			source = data;
			sourceOffset = position;
			position += 4;
		}
		UInt32Union value;
		value.Value = 0;
		byte[] bytes = source;
		int index = sourceOffset;
		value.Byte3 = bytes[index];
		value.Byte2 = bytes[index = index + 1];
		value.Byte1 = bytes[index = index + 1];
		value.Byte0 = bytes[index = index + 1];
		return value.Value;
	}

	internal virtual long ReadInt64()
	{
		if (limit - position >= 8)
		{
			source = data;
			sourceOffset = position;
			position += 8;
		}
        Int64Union value;
		value.Value = 0;
		byte[] bytes = source;
		int index = sourceOffset;
		// Eight bytes, the first one most significant; 00 00 00 00 00 00 01 00 gives 256.
		value.Byte7 = bytes[index];
		value.Byte6 = bytes[index = index + 1];
		value.Byte5 = bytes[index = index + 1];
		value.Byte4 = bytes[index = index + 1];
		value.Byte3 = bytes[index = index + 1];
		value.Byte2 = bytes[index = index + 1];
		value.Byte1 = bytes[index = index + 1];
		value.Byte0 = bytes[index = index + 1];
		return value.Value;
	}

	internal ulong ReadUInt64()
	{
		if (limit - position >= 8)
		{
			source = data;
			sourceOffset = position;
			position += 8;
		}
        UInt64Union value;

		value.Value = 0;
		byte[] bytes = source;
		int index = sourceOffset;
		value.Byte7 = bytes[index];
		value.Byte6 = bytes[index = index + 1];
		value.Byte5 = bytes[index = index + 1];
		value.Byte4 = bytes[index = index + 1];
		value.Byte3 = bytes[index = index + 1];
		value.Byte2 = bytes[index = index + 1];
		value.Byte1 = bytes[index = index + 1];
		value.Byte0 = bytes[index = index + 1];
		return value.Value;
	}

	internal virtual float ReadSingle()
	{
		if (limit - position >= 4)
		{
			source = data;
			sourceOffset = position;
			position += 4;
		}
        SingleUnion value;
		value.Value = 0;
		byte[] bytes = source;
		int index = sourceOffset;
		// IEEE 754 bits are rebuilt in big-endian order, so 3F 80 00 00 gives 1.0f.
		value.Byte3 = bytes[index];
		value.Byte2 = bytes[index = index + 1];
		value.Byte1 = bytes[index = index + 1];
		value.Byte0 = bytes[index = index + 1];
		return value.Value;
	}
	
	internal virtual double ReadDouble()
	{
		if (limit - position >= 8)
		{
			source = data;
			sourceOffset = position;
			position += 8;
		}
        DoubleUnion value;
		value.Value = 0;
		byte[] bytes = source;
		int index = sourceOffset;
		// 3F F0 followed by six zero bytes gives 1.0.
		value.Byte7 = bytes[index];
		value.Byte6 = bytes[index = index + 1];
		value.Byte5 = bytes[index = index + 1];
		value.Byte4 = bytes[index = index + 1];
		value.Byte3 = bytes[index = index + 1];
		value.Byte2 = bytes[index = index + 1];
		value.Byte1 = bytes[index = index + 1];
		value.Byte0 = bytes[index = index + 1];
		return value.Value;
	}
	
	internal virtual System.TimeSpan ReadTimeSpan()
	{
		short hours = ReadInt16();
		short minutes = ReadInt16();
		short seconds = ReadInt16();
		// The TimeSpan constructor normalizes its parts, so 0 hours, 90 minutes and 0 seconds give
		// 1:30:00.
		System.TimeSpan span = new System.TimeSpan(hours, minutes, seconds);
		return span;
	}

	internal virtual System.DateTime ReadTimeOfDay()
	{
		short hours = ReadInt16();
		short minutes = ReadInt16();
		short seconds = ReadInt16();
		System.TimeSpan span = new System.TimeSpan(hours, minutes, seconds);
		System.DateTime result;
		// The date part comes from the local clock when the value is read, not from the packet.
		result = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day).Add(span);
		return result;
	}
	
	internal virtual System.DateTime ReadDate()
	{
		short year = ReadInt16();
		short month = ReadInt16();
		short day = ReadInt16();
		// The DateTime constructor throws ArgumentOutOfRangeException for values such as month 0.
		return new System.DateTime(year, month, day, 0, 0, 0, 0);
	}

	internal virtual System.Guid ReadGuid()
	{
		// The first three GUID fields are big-endian on the wire; the last 8 bytes are taken in
		// order.
		int first = ReadInt32();
		short second = ReadInt16();
		short third = ReadInt16();
		byte[] rest = ReadBytes(8);
		return new System.Guid(first, second, third, rest);
	}

	internal virtual System.DateTime ReadDateTime()
	{
		short year = ReadInt16();
		short month = ReadInt16();
		short day = ReadInt16();
		short hour = ReadInt16();
		short minute = ReadInt16();
		short second = ReadInt16();
		int nanoseconds = ReadInt32();
		// Dividing by 100 turns nanoseconds into ticks: 123456789 becomes 1234567, dropping the
		// last two digits.
		long ticks = nanoseconds / 100;
		return new System.DateTime(year, month, day, hour, minute, second).AddTicks(ticks);
	}

	internal virtual System.String ReadDateTimeText()
	{
		short year = ReadInt16();
		short month = ReadInt16();
		short day = ReadInt16();
		short hour = ReadInt16();
		short minute = ReadInt16();
		short second = ReadInt16();
		int nanoseconds = ReadInt32();
		// Builds year-month-day hour:minute:second.nanoseconds, zero-padding every part but the
		// year; hour 7, minute 5, second 0 and 5000 ns give 07:05:00.000005000.
		System.Text.StringBuilder text = new System.Text.StringBuilder();
		text.Append(year);
		text.Append("-");
		if (month < 10)
			text.Append("0");
		text.Append(month);
		text.Append("-");
		if (day < 10)
			text.Append("0");
		text.Append(day);
		text.Append(" ");
		if (hour < 10)
			text.Append("0");
		text.Append(hour);
		text.Append(":");
		if (minute < 10)
			text.Append("0");
		text.Append(minute);
		text.Append(":");
		if (second < 10)
			text.Append("0");
		text.Append(second);
		text.Append(".");
		text.Append(nanoseconds.ToString().PadLeft(9, '0'));
		return text.ToString();
	}
	
	public virtual string ReadStringWithLength(System.Text.Encoding textEncoding)
	{
		// The 4-byte prefix gives the byte count; zero or a negative value, such as the -1 that
		// WriteString writes for null, returns an empty string.
		int count = ReadInt32();
		if (count <= 0)
			return System.String.Empty;
		
		if ((limit - position) >= count)
		{
			source = data;
			sourceOffset = position;
			position += count;
		}
		
		if (count > chars.Length)
		{
			chars = new char[count];
		}
		int charCount;
		// A null encoding means UTF-8.
		if (textEncoding == null)
		{
			charCount = System.Text.Encoding.UTF8.GetChars(source, sourceOffset, count, chars, 0);
		}
		else
		{
			charCount = textEncoding.GetChars(source, sourceOffset, count, chars, 0);
		}
		return new String(chars, 0, charCount);
	}
	
	public string ReadNullTerminatedString(System.Text.Encoding textEncoding)
	{
		string text = ReadStringWithLength(textEncoding);
		// Cuts at the first NUL; WriteNullTerminatedString counts the trailing zero in its length,
		// so "ab" arrives as 3 bytes and comes back as "ab".
		int end = text.IndexOf('\0');
		if (end >= 0)
			text = text.Substring(0, end);
		return text;
	}

	public byte[] ReadLengthPrefixedBytes()
	{
		int count = ReadInt32();
		// A negative prefix makes the array allocation throw OverflowException.
		byte[] result = new byte[count];
		ReadFully(result, count);
		return result;
	}
	
	internal virtual byte[] ReadBytes(int count)
	{
		byte[] result = new byte[count];
		ReadFully(result, count);
		return result;
	}
	
		public void ReadFully(byte[] target, int count)
	{
		int total = 0;
		// ReadBytesInto either returns the full count or throws, so this loop ends after one pass.
		while (total < count)
		{
			total += ReadBytesInto(target, total, count - total);
		}
	}
	
	public decimal ReadDecimal()
	{
		// The text is an ASCII length-prefixed string, parsed with the invariant culture so '.' is
		// always the decimal point.
		return decimal.Parse(ReadStringWithLength(Constants.AsciiEncoding), System.Globalization.CultureInfo.InvariantCulture);
	}
	
		public void SkipBytes(int count)
	{
		// Each skipped byte goes through ReadByte, so limit is not checked.
		while (count-- > 0)
			ReadByte();
	}
	
	public bool IsInterrupted()
	{
		return interrupted;
	}
	
	public void CaptureThread()
	{
		ownerThread = System.Threading.Thread.CurrentThread;
	}
	
	public void InterruptThread()
	{
		// The flag is set first, so a reader polling IsInterrupted sees it even when no thread was
		// captured; Thread.Interrupt makes a blocked wait, sleep or join throw
		// ThreadInterruptedException, or the next one if the thread is not blocked.
		interrupted = true;
		if (ownerThread == null)
			return ;
		ownerThread.Interrupt();
	}
	
	public void ResetReader()
	{
		// Rewinds to the start of data and keeps limit, so the same bytes can be read again.
		interrupted = false;
		sourceOffset = 0;
		position = 0;
	}
}
}
