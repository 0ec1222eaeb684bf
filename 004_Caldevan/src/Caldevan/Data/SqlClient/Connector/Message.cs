/*
 * Base byte-array message with an offset and kind constants. Subclasses read and write their
 * fields at fixed positions in Data, while Decrypt and WriteTo work on the whole array.
 */
using System.IO;

namespace Caldevan.Data.SqlClient.Connector
{
	internal class Message
	{
		public const int KindEmpty = 0;

		public const int KindHeader = 1;

		public const int KindBody = 2;

		public const int KindTrailer = 3;

		public const int KindFooter = 4;

		protected byte[] Data;

		protected int Offset;

		internal Message()
		{
		}

		internal Message(byte[] data)
		{
			Data = data;
		}

		internal Message(byte[] data, int offset)
		{
			Data = data;
			Offset = offset;
		}

		internal Message(System.IO.Stream stream)
		{
			this.ReadFrom(stream);
		}

		public byte[] GetData()
		{
			return Data;
		}

		public void SetOffset(int offset)
		{
			Offset = offset;
		}

		/// <summary>
		/// Data is null after the parameterless constructor, so this method and WriteTo throw until
		/// Data is set.
		/// </summary>
		public int GetLength()
		{
			return Data.Length;
		}

		public int GetOffset()
		{
			return Offset;
		}

		public Message Decrypt(Handshake handshake)
		{
			try
			{
				byte[] key = handshake.SessionKey;
				byte[] plain = new byte[Data.Length];
				Blowfish cipher = new Blowfish(key);
				// Decrypts all of Data into a new message, using a cipher keyed from the
				// handshake's session key. Any exception gives null.
				cipher.Decrypt(Data, plain, 0, 0, Data.Length);
				return new Message(plain);
			}
			catch
			{
				return null;
			}
		}

		public void WriteTo(System.IO.Stream stream)
		{
			NetworkBinaryWriter writer = new NetworkBinaryWriter(stream);
			// The length goes first as a big-endian int, followed by the raw bytes.
			writer.Write(Data.Length);
			writer.Write(Data, 0, Data.Length);
		}

		public void ReadFrom(System.IO.Stream stream)
		{
		}
	}
}
