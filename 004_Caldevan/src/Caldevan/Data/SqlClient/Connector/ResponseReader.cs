/*
 * Reads response framing from a stream: ReadHeader pulls the fixed 30-byte header, checks its
 * signature and length fields, and keeps the id, code, status and body length. ReadEncryptedBody
 * parses the 8-byte prefix that PacketWriter.WriteEncryptedToStream writes, reads and decrypts the
 * body, and strips the padding. Both parse big-endian integers through headerBuffer, with position
 * and limit bounding each parse.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Caldevan.Data.SqlClient;
namespace Caldevan.Data.SqlClient.Connector
{
	internal class ResponseReader
	{
		/// <summary>
		/// Overlay used to assemble a big-endian int on a little-endian host by filling Byte3
		/// first.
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

		/// <summary>
		/// Kept alongside PacketWriter's copy of the same four-byte prefix.
		/// </summary>
		private static readonly byte[] PacketMagic = new byte[4] { 67, 69, 83, 80 };

		private byte[] encryptedBody;

		private byte[] decryptedBody;

		private byte[] trimmedBody;

		private Stream bodyStream;

		private int headerId;

		private short headerCode;

		private short headerStatus;

		private int bodyLength;

		/// <summary>
		/// Holds the 30 header bytes, and also the 4-byte length during encrypted reads.
		/// </summary>
		private byte[] headerBuffer;

		private byte[] readBuffer;

		private int readOffset;

		private int position;

		private int limit;

		private long receivedAt;

		internal BufferSizes Transport;

		internal virtual int HeaderId
		{
			get
			{
				return headerId;
			}
		}

		internal virtual short HeaderCode
		{
			get
			{
				return headerCode;
			}
		}

		internal virtual short HeaderStatus
		{
			get
			{
				return headerStatus;
			}
		}

		internal virtual long ReceivedAt
		{
			get
			{
				return receivedAt;
			}
		}

		internal virtual int BodyLength
		{
			get
			{
				return bodyLength;
			}
		}

		internal ResponseReader()
		{
			headerBuffer = new byte[30];
			position = 0;
		}

		/// <summary>
		/// Claims count bytes of headerBuffer only when they fit before limit, leaving state
		/// unchanged otherwise.
		/// </summary>
		private void Reserve(int count)
		{
			if (count <= limit - position)
			{
				readBuffer = headerBuffer;
				readOffset = position;
				position += count;
			}
		}

		internal byte ReadByte()
		{
			return headerBuffer[position++];
		}

		internal short ReadInt16()
		{
			// Two header bytes, high byte first.
			return (short)((int)ReadByte() << 8 | ReadByte());
		}

		internal int ReadInt32()
		{
			Reserve(4);
			Int32Bytes value;
			value.Value = 0;
			int offset = readOffset;
			value.Byte3 = readBuffer[offset];
			value.Byte2 = readBuffer[++offset];
			value.Byte1 = readBuffer[++offset];
			value.Byte0 = readBuffer[++offset];
			return value.Value;
		}

		/// <summary>
		/// Fills all 30 header bytes before parsing, because Read may return fewer bytes than
		/// asked.
		/// </summary>
		internal virtual void ReadHeader(Stream stream)
		{
			int total = 0;
			limit = 30;
			int read = (position = 0);
			try
			{
				while (total < limit)
				{
					read = stream.Read(headerBuffer, total, limit - total);
					if (read == 0)
					{
						throw ErrorFactory.BulkCopyAborted(null);
					}
					total += read;
				}
				int signature = ReadInt32();
				if (signature != 666000666)
				{
					throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_BAD_RESPONSE);
				}
				int packetLength = ReadInt32();
				ReadInt16();
				ReadInt16();
				int dataLength = ReadInt32();
				int bodySize = ReadInt32();
				headerId = ReadInt32();
				headerCode = ReadInt16();
				headerStatus = ReadInt16();
				ReadInt16();
				// Requires the packet length to equal 16 plus the data length, the two data-length
				// fields to agree, and at least 14 bytes for the rest of the header.
				if (signature != 666000666 || packetLength != 16 + dataLength || bodySize != dataLength || bodySize < 14)
				{
					throw new IOException(ErrorMessages.ErrorLnaBadResponse);
				}
				// Subtracting the 14 header bytes that follow the length fields leaves only the
				// body size, so 114 becomes 100.
				bodySize -= 14;
				bodyLength = bodySize;
				// Subtracts a fixed tick offset and divides by 10000, turning 100-ns ticks into
				// milliseconds.
				receivedAt = (DateTime.Now.Ticks - 621355968000000000L) / 10000L;
			}
			catch (IOException ex)
			{
				// An IOException wrapping a SocketException with that native code is rethrown as
				// is; any other IOException, including the bad-response one above, becomes a
				// session-closed IOException.
				if (ex.InnerException is SocketException && ((SocketException)ex.InnerException).NativeErrorCode == 10060)
				{
					throw ex;
				}
				throw new IOException(ErrorMessages.ErrorLnaSessionClosed);
			}
		}

		/// <summary>
		/// Expects 4 magic bytes, then a big-endian int32 ciphertext length, then the ciphertext
		/// itself.
		/// </summary>
		internal virtual Stream ReadEncryptedBody(Stream stream, Blowfish cipher)
		{
			byte[] buffer = new byte[4];
			position = 0;
			limit = 4;
			// The first four bytes are read and dropped; the next four go into headerBuffer so
			// ReadInt32, with limit 4, can parse the length.
			stream.Read(buffer, 0, 4);
			stream.Read(headerBuffer, 0, 4);
			int length = ReadInt32();
			if (length <= 0)
			{
				throw new IOException(ErrorMessages.ErrorLnaBadResponse);
			}
			encryptedBody = ReadBody(stream, length);
			decryptedBody = new byte[length];
			cipher.Decrypt(encryptedBody, decryptedBody, 0, 0, length);
			// The last decrypted byte is the padding count written by the sender: 136 bytes ending
			// in 6 leave a 130-byte body.
			int padding = Convert.ToInt32(decryptedBody[length - 1]);
			// A padding value above 8 or above the length is not trimmed, and the full decrypted
			// body is returned instead.
			if (padding <= 8 && padding <= length)
			{
				int size = length - padding;
				trimmedBody = new byte[size];
				for (int i = 0; i < size; i++)
				{
					trimmedBody[i] = decryptedBody[i];
				}
				bodyStream = new MemoryStream(trimmedBody);
			}
			else
			{
				bodyStream = new MemoryStream(decryptedBody);
			}
			return bodyStream;
		}

		/// <summary>
		/// Reads in chunks of at most 8192 bytes until exactly length bytes arrive, and raises a
		/// session-closed IOException if the stream ends first.
		/// </summary>
		private static byte[] ReadBody(Stream stream, int length)
		{
			byte[] chunk = new byte[Math.Min(length, 8192)];
			using (MemoryStream body = new MemoryStream())
			{
				while (body.Length < length)
				{
					int read = stream.Read(chunk, 0, (int)Math.Min(chunk.Length, length - body.Length));
					if (read <= 0)
					{
						throw new IOException(ErrorMessages.ErrorLnaSessionClosed);
					}
					body.Write(chunk, 0, read);
				}
				return body.ToArray();
			}
		}
	}
}
