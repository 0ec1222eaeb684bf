/*
 * Builds an outgoing packet in a growable byte buffer and sends it as plain bytes or encrypted.
 * Writing starts at offset 30, which leaves room for the header; integer and floating-point writes
 * are big-endian, and strings and byte arrays carry a 4-byte length prefix. On sending,
 * WriteHeader takes the current position as the packet length, writes the 30 header bytes that
 * PacketHeaderReader checks, and restores position. WriteEncryptedToStream then pads the packet to
 * a multiple of 8, encrypts it and puts a signature and length in front, the layout
 * PacketHeaderReader.ReadEncryptedPayload expects. If a tracker is set, it brackets each socket
 * write.
 */
using System;
using System.IO;
using System.Text;

namespace Caldevan.Data.SqlClient.Protocol
{

/// <summary> This class writes the protocol packet and computes its header.</summary>
internal class PacketWriter : BufferSettings
{
	private const int ChunkSize = 128;

	private int headerId;
	private short headerType;
	private short headerFlags;
	private System.Text.Encoding encoding;
	private byte[] buffer;
	private int capacity;
	/// <summary>
	/// The next write goes here; writes at or past capacity grow the buffer first.
	/// </summary>
	private int position;
	/// <summary>
	/// Bytes in the packet, set from position by WriteHeader or by the copying constructor;
	/// WriteToStream sends exactly this many.
	/// </summary>
	private int length;
	private static readonly byte[] Signature;
	private const int BlockSize = 256;
	private byte[] scratch;
	private int mark;
	private MemoryStream encryptedStream;
	internal MessageReader tracker;

	internal virtual int HeaderId
	{
		get{ return headerId;}
        set { headerId = value;}
    }
	
	internal virtual short HeaderType
	{
		get{ return headerType;}
        set { headerType = value;}
    }
	
	internal virtual long Position
	{
		get{ return position;}
    }
	
	internal virtual System.Text.Encoding Encoding
	{
		get{ return encoding;}
        set { encoding = value;}
    }

	static PacketWriter()
	{
		Signature = new byte[] { 67, 69, 83, 80 };
	}
	
	/// <summary>
	/// Returns the internal array itself; bytes past GetLength are not part of the packet.
	/// </summary>
	internal byte[] GetBuffer()
	{
		return buffer;
	}
	
	internal PacketWriter(ChainedHandler handler)
	{
		encoding = handler.Encoding;
		buffer = AllocateLargeBuffer(0);
		capacity = buffer.Length;
		scratch = buffer;
		// The first 30 bytes are kept for the header that WriteHeader fills in at send time.
		position = 30;
	}
	
	internal PacketWriter(ChainedHandler handler, byte[] data, int count)
	{
		encoding = handler.Encoding;
		buffer = AllocateLargeBuffer(count);
		Array.Copy(data, 0, buffer, 0, count);
		capacity = buffer.Length;
		scratch = buffer;
		// Position and length both start at count, so later writes go after the copied bytes.
		position = count;
		length = count;
	}
	
	internal int GetLength()
	{
		return length;
	}
	
   internal virtual void  SeekToEnd()
	{
		position = length;
	}
	
	internal virtual void SetPosition(int value)
	{
		position = value;
	}
	
	internal virtual void WriteTimeSpan(System.TimeSpan value)
	{
		WriteInt16(System.Convert.ToInt16(value.Hours));
		WriteInt16(System.Convert.ToInt16(value.Minutes));
		WriteInt16(System.Convert.ToInt16(value.Seconds));
	}
	
	internal virtual void WriteTimeOfDay(System.DateTime value)
	{
		WriteInt16(System.Convert.ToInt16(value.Hour));
		WriteInt16(System.Convert.ToInt16(value.Minute));
		WriteInt16(System.Convert.ToInt16(value.Second));
	}
	
	internal virtual void WriteDate(System.DateTime value)
	{
		WriteInt16(System.Convert.ToInt16(value.Year));
		WriteInt16(System.Convert.ToInt16(value.Month));
		WriteInt16(System.Convert.ToInt16(value.Day));
	}
	
	internal virtual void WriteDateTime(System.DateTime value)
	{
		// The sub-second ticks times 100 give nanoseconds: 1234567 ticks become 123456700, and
		// ReadDateTime turns that back into 1234567 ticks.
		int nanoseconds = ((int) (value.Ticks - new System.DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second).Ticks)) * 100;
		
		WriteInt16((short) value.Year);
		WriteInt16((short) value.Month);
		WriteInt16((short) value.Day);
		WriteInt16((short) value.Hour);
		WriteInt16((short) value.Minute);
		WriteInt16((short) value.Second);
		WriteInt32(nanoseconds);
	}
	
	internal virtual void WriteDateTimeText(System.String value)
	{
		// Fields are taken from fixed positions, as in ReadDateTimeText output: a fraction of
		// "000005000" after index 20 gives 5000, and text of 20 chars or fewer gives 0.
		short year = System.Convert.ToInt16(value.Substring(0, (4) - (0)));
		WriteInt16(year);
		short month = System.Convert.ToInt16(value.Substring(5, (7) - (5)));
		WriteInt16(month);
		short day = System.Convert.ToInt16(value.Substring(8, (10) - (8)));
		WriteInt16(day);
		short hour = System.Convert.ToInt16(value.Substring(11, (13) - (11)));
		WriteInt16(hour);
		short minute = System.Convert.ToInt16(value.Substring(14, (16) - (14)));
		WriteInt16(minute);
		short second = System.Convert.ToInt16(value.Substring(17, (19) - (17)));
		WriteInt16(second);
		int fraction = value.Length > 20 ? System.Convert.ToInt32(System.Convert.ToInt32(value.Substring(20, value.Length - 20))) : 0;
		WriteInt32(fraction);
	}
	
	public void  WriteString(System.String value, System.Text.Encoding textEncoding)
	{
		if (value == null)
		{
			// A null string is sent as length -1, which ReadStringWithLength reads back as an
			// empty string.
			WriteInt32(- 1);
		}
		else
		{
			byte[] bytes = textEncoding.GetBytes(value);
			WriteInt32Bytes(bytes.Length);
			WriteRange(bytes, 0, bytes.Length);
		}
		}
	
	public void  WriteNullTerminatedString(System.String value, System.Text.Encoding textEncoding)
	{
		if (value == null)
		{
			WriteInt32(- 1);
		}
		else
		{
			byte[] bytes = textEncoding.GetBytes(value);
			// The length includes the terminator: "ab" is written as 3, then 'a', 'b' and a zero
			// byte.
			WriteInt32(bytes.Length + 1);
			WriteRange(bytes, 0, bytes.Length);
			WriteByte((byte) 0);
		}
	}
	
	internal virtual void  WriteLengthPrefixedBytes(byte[] value)
	{
		if (value == null)
		{
			// Null is written as a 0 prefix, the same bytes as an empty array.
			WriteInt32(0);
		}
		else
		{
			WriteInt32(value.Length);
			WriteRange(value, 0, value.Length);
		}
	}
	
	internal virtual void  WriteLengthPrefixedSlice(byte[] value, int count)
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
	
	public void  WriteDecimal(decimal value)
	{
		WriteAsciiString(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
	}
	
	public void  WriteToStream(System.IO.Stream stream)
	{
		// WriteHeader takes the packet length from the current position, so position must be at
		// the end of the body when this is called.
		WriteHeader();
		if (tracker != null)
		{
			tracker.BeginSocketWrite();
			stream.Write(buffer, 0, length);
			tracker.EndSocketWrite(length);
		}
		else
		{
			stream.Write(buffer, 0, length);
		}
		stream.Flush();
	}
	
	public void  WriteEncryptedToStream(System.IO.Stream stream, Blowfish cipher)
	{
		WriteHeader();
		
		// The pad is always 1 to 8 bytes, never 0: length 130 gives 6 and 136 in total, and length
		// 136 gives 8 and 144.
		long padding = 8 - length % 8;
		long dataLength = length;
		long paddedLength = dataLength + padding;
		
		byte[] plain = new byte[paddedLength + 8];
		byte[] output = new byte[paddedLength + 8];
		byte[] lengthBytes = new byte[8];
		
		//long value to a byte array
		lengthBytes = System.BitConverter.GetBytes(paddedLength);
		
		//Arranging buffer and rewrite the data structure
		output[0] = Signature[0];
		output[1] = Signature[1];
		output[2] = Signature[2];
		output[3] = Signature[3];
		// BitConverter gives little-endian bytes on a little-endian host, so indices 3 down to 0
		// write the low four bytes big-endian, which ReadEncryptedPayload decodes.
		output[4] = lengthBytes[3];
		output[5] = lengthBytes[2];
		output[6] = lengthBytes[1];
		output[7] = lengthBytes[0];
		
		Array.Copy(buffer, 0, plain, 0, length);
		for (int i = 0; i < padding; i++)
		{
			plain[dataLength + i] = (byte) padding;
		}
		
		cipher.Encrypt(plain, output, 0, 8, ((int) paddedLength));	
		encryptedStream = new MemoryStream(output);
		NetworkBinaryWriter writer = new NetworkBinaryWriter(encryptedStream);
		
		encryptedStream.Write(output, 0, output.Length);
		
		if (tracker != null)
		{
			tracker.BeginSocketWrite();
			// MemoryStream.WriteTo sends its whole contents, the 8-byte prefix plus the cipher
			// text, paddedLength + 8 bytes in all.
			encryptedStream.WriteTo(stream);
			tracker.EndSocketWrite(output.Length);
		}
		else
		{
			encryptedStream.WriteTo(stream);
		}
		
		stream.Flush();
	}
	
	internal void  WriteByte(byte value)
	{
		if (position + 1 > capacity)
		{
			EnsureCapacity(position + 1);
		}
		buffer[position++] = value;
	}
	
	internal virtual void  WriteByteValue(int value)
	{
		WriteByte((byte) value);
	}
	
	internal virtual void  WriteInt32(int value)
	{
		WriteInt32Bytes(value);
	}
	
	internal virtual void  WriteInt16(short value)
	{
		WriteInt16Bytes((int) value);
	}
	
	internal void  WriteInt64(long value)
	{
		WriteInt64Bytes(value);
	}
	
	internal virtual void  WriteSingle(float value)
	{
		WriteSingleBytes(value);
	}
	
	internal virtual void  WriteDouble(double value)
	{
		WriteDoubleBytes(value);
	}

	internal virtual void  WriteBoolean(bool value)
	{
			if (value)
				WriteByteValue(1);
			else
				WriteByteValue(0);
	}
	
	internal virtual void  WriteInt16Bytes(int value)
	{
		if (position + 2 > capacity)
		{
			EnsureCapacity(position + 2);
		}
		// High byte first: 258 is written as 01 02.
		buffer[position++] = (byte) ((value >> 8) & 255);
		buffer[position++] = (byte) ((value >> 0) & 255);
	}
	
	internal virtual void  WriteInt32Bytes(int value)
	{
		if (position + 4 > capacity)
		{
			EnsureCapacity(position + 4);
		}
		// The top byte needs no mask because the cast keeps only the low 8 bits; -1 is written as
		// FF FF FF FF.
		buffer[position++] = (byte) ((value >> 24));
		buffer[position++] = (byte) ((value >> 16) & 255);
		buffer[position++] = (byte) ((value >> 8) & 255);
		buffer[position++] = (byte) ((value >> 0) & 255);
	}
	
	internal void  WriteInt64Bytes(long value)
	{
		scratch = System.BitConverter.GetBytes(value);
		// Reversing the BitConverter output on a little-endian host gives big-endian order, which
		// ReadInt64 reads.
		Array.Reverse(scratch, 0, 8);
		WriteRange(scratch, 0, 8);
	}
	
	internal void  WriteUInt8(uint value)
	{
		WriteByte((byte) value);
	}
	
	internal void  WriteUInt16(uint value)
	{
		WriteByte((byte) ((value >> 8) & 255));
		WriteByte((byte) ((value >> 0) & 255));
	}
	
	internal void  WriteUInt32(uint value)
	{
		WriteByte((byte) ((value >> 24)));
		WriteByte((byte) ((value >> 16) & 255));
		WriteByte((byte) ((value >> 8) & 255));
		WriteByte((byte) ((value >> 0) & 255));
	}
	
	internal void  WriteUInt64(ulong value)
	{
		scratch = System.BitConverter.GetBytes(value);
		Array.Reverse(scratch, 0, 8);
		WriteRange(scratch, 0, 8);
	}
	
	internal void  WriteSingleBytes(float value)
	{
		scratch = System.BitConverter.GetBytes(value);
		Array.Reverse(scratch, 0, 4);
		WriteRange(scratch, 0, 4);
	}
	
	internal void  WriteDoubleBytes(double value)
	{
		if (position + 8 > capacity)
		{
			EnsureCapacity(position + 8);
		}
		scratch = System.BitConverter.GetBytes(value);
		Array.Reverse(scratch, 0, 8);
		WriteRange(scratch, 0, 8);
	}
	
	internal void  WriteRange(byte[] data, int offset, int count)
	{
		// A zero or negative count writes nothing and leaves position unchanged.
		if (count <= 0)
			return ;
		if (position + count > capacity)
		{
			EnsureCapacity(position + count);
		}
		Array.Copy(data, offset, buffer, position, count);
		position += count;
	}

   public void SeekToBody()
	{
		// Moves back to the first byte after the header without changing length.
		position = 30;
	}
	
	internal virtual System.String TruncateToByteCount(System.String value, int maxBytes)
	{
		// Cuts to maxBytes chars, then drops one char at a time until the encoded size fits; "aé"
		// with a limit of 2 is 3 bytes in UTF-8 and becomes "a".
		if (value.Length > maxBytes)
			value = value.Substring(0, maxBytes - (0));
		
		byte[] bytes = encoding.GetBytes(value);
		
		while (bytes.Length > maxBytes)
		{
			value = value.Substring(0, (value.Length - 1) - (0));
			bytes = encoding.GetBytes(value);
		}
		return value;
	}
	
	private void  WriteHeader()
	{
		// A 130-byte packet gives packetLength 130 and bodyLength 114, and PacketHeaderReader then
		// reports a dataLength of 100.
		length = position;
		int packetLength = length;
		position = 0;
		int bodyLength = packetLength - 16;	
		WriteInt32Bytes(666000666);
		WriteInt32Bytes(packetLength);
		WriteInt16Bytes(0);
		WriteInt16Bytes(0);
		WriteInt32Bytes(bodyLength);
		WriteInt32Bytes(bodyLength);
		WriteInt32Bytes(headerId);
		WriteInt16Bytes(headerType);
		WriteInt16Bytes(headerFlags);
		WriteInt16Bytes(0);
		position = length;
	}
	
	private void  EnsureCapacity(int required)
	{
		// The size doubles until it fits: a 256-byte buffer that needs 700 grows to 1024, and
		// Array.Resize keeps the bytes already written.
		int newSize = buffer.Length * 2;
		while (newSize < required)
		{
			newSize *= 2;
		}
		
		Array.Resize(ref buffer, newSize);
		
		capacity = buffer.Length;
	}
}
}
