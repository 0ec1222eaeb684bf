/*
 * Reads LNA packets from a stream in one of two ways. ReadFrom parses and checks a plain packet
 * header, then records the function, request number, return code and payload size, so the caller
 * can read exactly that many payload bytes next. EncryptedReadFrom reads a length-prefixed
 * Blowfish block, decrypts it, strips the padding and returns a memory stream over the plain bytes
 * for later parsing.
 */
using System;
using System.IO;
using Caldevan.Data.SqlClient.Lna;
using Blowfish_NET;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary> This class abstracts a LNA packet.
	/// 
	/// 
	/// </summary>
	internal class LnaPacket
	{
		internal virtual int Function
		{
			get
			{
				return m_function;
			}
			
		}

		internal virtual System.Int16 RequestNumber
		{
			get
			{
				return m_requestNumber;
			}
		}

		internal virtual System.Int16 ReturnCode
		{
			get
			{
				return m_returnCode;
			}			
		}
		
		internal virtual long TimeRead
		{
			get
			{
				return m_readTime;
			}
		}

		internal virtual int PayloadSize
		{
			get
			{
				return m_payloadSize;
			}			
		}

		private static readonly byte[] signature = new byte[]{(byte) (0x43), (byte) (0x45), (byte) (0x53), (byte) (0x50)};
		private byte[] inbuf;
		private byte[] outbuf;
		private byte[] noutbuf;
		private System.IO.Stream men_Stream;

		private int m_function;
		private short m_requestNumber;
		private short m_returnCode;
		private int m_payloadSize;
		private long m_readTime;

		internal virtual void  ReadFrom(System.IO.Stream inStream)
		{
			NetworkBinaryReader reader = new NetworkBinaryReader(inStream);

			// Hunt for magic cookie
			int magic = 0;
			// Reads 4-byte words until one equals MAGIC, which skips any stray bytes ahead of a
			// header. A read that throws ends the hunt here instead of raising the error.
			do
			{
				try
				{
					magic = reader.ReadInt32();
				}
				catch
				{
					break;
				}
			}
			while (magic != LnaConstants.MAGIC);

			int payloadSizePlusFour = reader.ReadInt32();

			reader.ReadInt16();
			reader.ReadInt16();

			int dataSize1 = reader.ReadInt32();
			int dataSize2 = reader.ReadInt32();
			m_function = reader.ReadInt32();

			m_requestNumber = reader.ReadInt16();
			m_returnCode = reader.ReadInt16();
			reader.ReadInt16();

			// The header must agree with itself. The total size must equal the packet overhead
			// plus the data size, the two data-size copies must match, and the data size must at
			// least cover the data overhead; otherwise an IOException is thrown.
			if (magic != LnaConstants.MAGIC || payloadSizePlusFour != LnaConstants.LNA_PACKET_OVERHEAD + dataSize1 || dataSize1 != dataSize2 || dataSize2 < LnaConstants.LNA_DATA_OVERHEAD)
			{
				throw new IOException(LocalStrings.ERR_LNA_BAD_RESPONSE);

			}
			dataSize2 -= LnaConstants.LNA_DATA_OVERHEAD;
			m_payloadSize = dataSize2;
			m_readTime = (DateTime.Now.Ticks - 621355968000000000) / 10000;
		}

		internal virtual Stream EncryptedReadFrom(System.IO.Stream inStream, Blowfish mBlowfish)
		{
			// The first four bytes come before the length and are not used further here.
			byte[] Seed = new byte[4];
			inStream.Read(Seed, 0, 4);

			NetworkBinaryReader reader = new NetworkBinaryReader(inStream);

			int length = reader.ReadInt32();

			inbuf = new byte[length];
			outbuf =new byte[length];

			int chunk = 0;
			int total = 0;

			// Read may return fewer bytes than asked, so the loop repeats until the whole block is
			// in. A read of zero or less means the stream ended early.
			while (total < length) 
			{
				chunk = inStream.Read(inbuf, total, length - total);
				if (chunk <= 0)
				{
					throw new IOException(LocalStrings.ERR_LNA_BAD_RESPONSE);
				}
				total += chunk;
			}

			mBlowfish.Decrypt(inbuf, outbuf, 0, 0, length);
			// The last decrypted byte is the pad count that EncryptedWriteTo adds, from 1 to 8.
			// For example, a 24-byte block ending in 5 yields 19 data bytes. A larger value means
			// the block had no such padding, so it is passed through whole.
			int padlen = System.Convert.ToInt32(outbuf[(int) length - 1]);

			if (padlen <= 8) 
			{
				int dataLen = (int) length - padlen;
				noutbuf = new byte[dataLen];
				for (int d = 0; d < dataLen; d++) 
				{
					noutbuf[d] = (byte) outbuf[d];
				}
				men_Stream = new System.IO.MemoryStream(noutbuf);
			} 
			else 
			{
				//Handle a non-blowfish encrypted packet
				men_Stream = new System.IO.MemoryStream(outbuf);
			}
			
			return men_Stream;
		}
	}
}
