/*
 * Reads and checks the fixed 30-byte header of an incoming packet, then can read an encrypted
 * block and turn it into a decrypted payload stream. ReadHeader fills the header buffer from the
 * stream and decodes its fields in wire order with ReadInt32 and ReadInt16, which move a shared
 * offset cursor through that buffer. ReadEncryptedPayload is a separate step: it reads a 4-byte
 * signature, a 4-byte length and the cipher text, decrypts it and strips trailing padding. The
 * values ReadHeader decodes are exposed through read-only properties.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Caldevan.Data.SqlClient.Protocol
{

/// <summary> This class reads the protocol packet header.</summary>
internal class PacketHeaderReader
{
	/// <summary>
	/// Overlays an int on its four bytes so each byte can be set on its own; on a little-endian
	/// host Byte0 is the least significant byte.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	internal struct IntByteUnion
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
	
	private static readonly byte[] Signature;
	private byte[] encryptedData;
	private byte[] decryptedData;
	private byte[] payload;
	private Stream payloadStream;
	private int headerId;
	private short headerType;
	private short headerFlags;
	private int dataLength; // data length - 14
	private byte[] header; // packet header
	private byte[] source;
	private int sourceOffset;
	private int offset;
	private int available;
	private long receiveTime;
	internal BufferSettings basePacket;

	
	static PacketHeaderReader()
	{
		Signature = new byte[] { 67, 69, 83, 80 };
	}
		
	internal PacketHeaderReader()
	{
		// Holds exactly one header; ReadHeader fills all 30 bytes before it decodes any field.
		header = new byte[30];
		offset = 0;
	}
	
	internal virtual int HeaderId
	{
		get
		{
			return headerId;
		}
	}
	
	internal virtual short HeaderType
	{
		get
		{
			return headerType;
		}
	}
	
	internal virtual short HeaderFlags
	{
		get
		{
			return headerFlags;
		}
	}
	
	internal virtual long ReceiveTime
	{
		get
		{
				return receiveTime;
		}
	}
	
	internal virtual int DataLength
	{
		get
		{
			return this.dataLength;
		}
	}

	/// <summary>
	/// Records where the next count bytes start in source and sourceOffset, for ReadInt32, and
	/// moves the cursor past them; if fewer than count bytes remain before available, nothing
	/// moves.
	/// </summary>
	private void  Advance(int count)
	{
		if (count <= available - offset)
		{
			source = header;
			sourceOffset = offset;
			offset += count;
		}
	}

	internal byte ReadByte()
	{
		return header[offset++];
	}

	internal short ReadInt16()
	{
		// The first byte read becomes the high byte, so the bytes 01 02 give 258; C# evaluates the
		// operands left to right, and this order depends on it.
		return (short)((ReadByte() << 8) | ReadByte());
	}

	internal int ReadInt32()
	{
		Advance(4);
		IntByteUnion value;
		value.Value = 0;
		byte[] bytes = source;
		int index = sourceOffset;
		// The first wire byte goes into Byte3, the most significant on a little-endian host, so
		// the bytes 00 00 01 00 decode to 256.
		value.Byte3 = bytes[index];
		value.Byte2 = bytes[index = index + 1];
		value.Byte1 = bytes[index = index + 1];
		value.Byte0 = bytes[index = index + 1];
		return value.Value;
	}

	/// <summary>Fill the packet header properties
	/// </summary>
	internal virtual void  ReadHeader(Stream stream)
	{
		int total = 0;
		available = 30;
		int read = 0;
		offset = 0;
		int magic = 0;
		try
		{
			// Stream.Read may return fewer bytes than asked for, so the loop runs until all 30
			// have arrived; a zero-byte read means the peer has closed.
			while (total < available)
			{
				read = stream.Read(header, total, available - total);
				if (read == 0)
				{
					throw ErrorFactory.CreateConnectionError(null);
				}
				total += read;
			}
			magic = ReadInt32();
			if (magic != 666000666)
				throw PsqlException.Create(PsqlFieldType.Bit17);
			// Fields in wire order take 4+4+2+2+4+4+4+2+2+2 = 30 bytes, the whole header.
			int packetLength = ReadInt32();
			short dataCrc = ReadInt16();
			ReadInt16();
			int bodyLength = ReadInt32();
			int length = ReadInt32();
			headerId = ReadInt32();
			headerType = ReadInt16();
			headerFlags = ReadInt16();
			ReadInt16();
			// Example: a bodyLength of 114 requires a packetLength of 130 and a length of 114,
			// which leaves a dataLength of 100 once 14 is removed.
			if (magic != 666000666 || packetLength != 16 + bodyLength || length != bodyLength || length < 14)
			{
				throw new System.IO.IOException(ErrorMessages.BadResponseMessage);
			}
			length -= 14;
			dataLength = length;
			// Ticks are 100 ns units, so subtracting a fixed tick offset and dividing by 10000
			// gives milliseconds; the clock read is local time.
			receiveTime = (System.DateTime.Now.Ticks - 621355968000000000L) / 10000L;
		}
		catch (System.IO.IOException ex)
		{
			// The IOException thrown above for a bad header has no inner exception, so it also
			// becomes the session-closed error; only an inner socket error with native code 10060
			// rethrows the original exception.
			if (ex.InnerException is System.Net.Sockets.SocketException)
			{
				if (((System.Net.Sockets.SocketException) ex.InnerException).NativeErrorCode == 10060)
				{					
					throw ex;
				}
			}
			throw new System.IO.IOException(ErrorMessages.SessionClosedMessage);
		}
	}

	internal virtual Stream ReadEncryptedPayload(Stream stream, Blowfish cipher)
	{
		byte[] signature = new byte[4];
		source = new byte[4];
		sourceOffset = 0;
		stream.Read(signature, 0, 4);
		stream.Read(source, 0, 4);
		int length = ReadInt32();
		// The length must be a positive multiple of the 8-byte cipher block: 24 passes, while 20
		// or 4 throw.
		if (length < 8 || length % 8 != 0)
		{
			throw new System.IO.IOException(ErrorMessages.BadResponseMessage);
		}
		encryptedData = ReadBlock(stream, length);
		decryptedData = new byte[length];
		cipher.Decrypt(encryptedData, decryptedData, 0, 0, length);
		// The last decrypted byte gives the pad count that PacketWriter.WriteEncryptedToStream
		// adds (1 to 8); with length 24 and a last byte of 5, the payload keeps 19 bytes, and a
		// value above 8 keeps the whole buffer.
		int padding = System.Convert.ToInt32(decryptedData[length - 1]);
		if (padding <= 8)
		{
			int payloadLength = length - padding;
			payload = new byte[payloadLength];
			for (int i = 0; i < payloadLength; i++)
			{
				payload[i] = decryptedData[i];
			}
			payloadStream = new MemoryStream(payload);
		}
		else
			payloadStream = new MemoryStream(decryptedData);
		
		return payloadStream;
	}

	private static byte[] ReadBlock(Stream stream, int length)
	{
		// The chunk is at most 8192 bytes, so a 100-byte block allocates only 100; a zero-byte
		// read before length bytes arrive throws.
		byte[] chunk = new byte[Math.Min(length, 8192)];
		using (MemoryStream received = new MemoryStream(chunk.Length))
		{
			int total = 0;
			while (total < length)
			{
				int read = stream.Read(chunk, 0, Math.Min(chunk.Length, length - total));
				if (read == 0)
				{
					throw ErrorFactory.CreateConnectionError(null);
				}
				received.Write(chunk, 0, read);
				total += read;
			}
			return received.ToArray();
		}
	}
}
}
