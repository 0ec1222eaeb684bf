using System;
using System.IO;
using System.Security.Cryptography;
using System.Resources;

namespace Caldevan.Data.SqlClient.Lna
{
	/// <summary>
	/// LNA security context. Handles key exchange and encryption if negotiated.
	/// </summary>
	internal class Context
	{
		#region Internals

		internal Context(System.IO.Stream sm_in, System.IO.Stream sm_out)
		{
			// Setup the server stream
			m_in = sm_in;
			m_out = sm_out;
		}
		#endregion

		#region Properties

		// Client property settings
		public int client_whenEncrypt = ENCRYPTION_IF_NEEDED;
		public int client_encryptLevel = MEDIUM_ENCRYPTION;

		// Server property values (negotiated with the client)
		public int m_whenEncrypt = ENCRYPTION_IF_NEEDED;
		public int m_encryptLevel = MEDIUM_ENCRYPTION;

		public int keysize;
		public byte[] skeySpec;

		#endregion

		#region Methods

		/// <summary>
		/// Unwrap a session key encoded by the server. A Blowfish key is built
		/// from the seed table and used to decrypt the wrapped key.
		/// </summary>
		/// <param name="wrappedKey">Client session key encrypted by server encryption key</param>
		/// <returns>The session key, or null if it could not be unwrapped</returns>
		public byte[] unwrapKey(Byte[] wrappedKey)
		{

			try
			{
				int DESKEY_LEN = 16;
				int TEMP_KEY_LEN = 16;

				// create an array of the seeds that are being used for BlowFish
				byte[] publickey = new byte[DESKEY_LEN];
				byte[] wrapvalue = new byte[TEMP_KEY_LEN + 8];	// length 16 plus a blowfish block

				int i, j;
				for (i = 0, j = 55; i < DESKEY_LEN; i++, j--)
				{
					publickey[i] = Convert.ToByte(s_seed[j]);
				}

				// Blowfish decryption
				Blowfish_NET.Blowfish ICrypto = new Blowfish_NET.Blowfish(publickey);
				ICrypto.Decrypt(wrappedKey, wrapvalue, 0, 0, wrappedKey.Length);

				// Remove the padding
				int temp1 = Convert.ToInt32(wrapvalue[wrappedKey.Length - 1]);
				int temp2 = wrappedKey.Length - temp1;
				if (temp1 <= DESKEY_LEN / 2)
				{
					keysize = temp2;		// Update keysize with the size for the key
				}
				else
				{
					keysize = temp2 - temp1 + 1;	// Update keysize with the size for the key
				}
				byte[] sKey = new byte[keysize];
				for (j = 0; j < keysize; j++)
				{
					sKey[j] = wrapvalue[j];
				}
				return sKey;
			}
			catch
			{
			}
            return null;
		}

		#endregion

		public bool initiate(byte[] privateKey, byte[] publicKey)
		{

			bool bReturnValue = false;

			while (m_state != READY)
			{
				switch (m_state)
				{
					case IDLE:
				{
					PSCHelloMessage msg = new PSCHelloMessage();
					msg.setBufferCount(1);
					msg.setStatus(PSC_OK);
					msg.setLength(28);
					msg.setHandshakeType(PSCHelloMessage.PSC_HELLO);
					msg.setVersion(1, 0);
					msg.setWireEncryption(client_whenEncrypt);
					msg.setEncryptionLevel(client_encryptLevel);
					msg.setBufferType(PSCBuffer.PSC_HANDSHAKE);
					// issue the challenge
					m_state = HANDSHAKING;
					sendPSCBufferSet(new PSCBufferSet(msg));
					break;

				}
					case HANDSHAKING:
				{
					// server should have responded
					PSCBufferSet set2 = recvHandshakeBufferSet();

					// try to unwrap the session key
					PSCHandshakeBuffer msg = set2.getBuffer1(0);

					if (msg == null)
						throw PsqlException.create(PsqlExceptionReason.CALDEVAN_ENCRYPTION_ERROR);

					PSCBuffer buffer = msg.process(this);

					// save the responce
					if (m_whenEncrypt != ENCRYPTION_NO)
					{
						skeySpec = unwrapKey(buffer.getByteArray());
						if (skeySpec == null)
							throw PsqlException.create(PsqlExceptionReason.CALDEVAN_ENCRYPTION_ERROR);
						bReturnValue = true;
					}

					m_state = READY;
					break;
				}
				}
			}
			return bReturnValue;
		}

		#region Reading and writing methods

		private void sendPSCBufferSet(PSCBufferSet set)
		{
			try
			{
				int count = set.getBufferCount();
				for (int i = 0; i < count; i++)
				{
					set.getBuffer(i).writeTo(m_out);
				}
			}
			catch
			{
				throw;
			}

		}

		private PSCBufferSet recvHandshakeBufferSet()
		{
			try
			{
				NetworkBinaryReader reader = new NetworkBinaryReader(m_in);
				int nread = 0;
				int expectedSize = reader.ReadInt32();
				if (expectedSize < 0)
					throw PsqlException.create(PsqlExceptionReason.CALDEVAN_ENCRYPTION_ERROR);
				MemoryStream received = new MemoryStream();
				byte[] chunk = new byte[Math.Min(expectedSize, 4096)];
				while (nread < expectedSize)
				{
					int n = reader.Read(chunk, 0, Math.Min(chunk.Length, expectedSize - nread));
					if (n <= 0)
						throw new EndOfStreamException();
					received.Write(chunk, 0, n);
					nread += n;
				}
				byte[] buffer = received.ToArray();
				return new PSCBufferSet(wrapBuffer(buffer, PSCBuffer.PSC_HANDSHAKE));
			}
			catch
			{
				throw;
			}
		}

		private PSCBuffer wrapBuffer(byte[] bbuf, int type)
		{
			byte[] tmpBbuf = bbuf;
			PSCHandshakeMessage message;
			switch (type)
			{
				case PSCBuffer.PSC_HANDSHAKE:
					message = new PSCHandshakeMessage(tmpBbuf);
					message.setBufferType(PSCBuffer.PSC_HANDSHAKE);
					switch (message.getHandshakeType())
					{
						case PSCHandshakeMessage.PSC_HELLO:
						case PSC_HELLO_REPLY:
							return new PSCHelloMessage(tmpBbuf);
						case PSCHandshakeMessage.PSC_KEY_EXCHANGE:
							return new PSCKeyExchangeMessage(tmpBbuf);
					}
					break;
				default:
					return null;
			}
			return null;
		}

		#endregion

		// Handshake type answered by the server with a hello message
		private const int PSC_HELLO_REPLY = 2;

		// Error fields
		private static int PSC_OK = 0;
		private static int PSC_S_START = 5000;
		private static int PAC_E_NO_ENCRYPT_ON_SERVER = PSC_S_START;
		private static int PAC_E_NO_ENCRYPT_ON_CLIENT = (PSC_S_START + 1);

		// Constants
		public static int ENCRYPTION_NO = 0;
		public static int ENCRYPTION_ALWAYS = 1;
		public static int ENCRYPTION_IF_NEEDED = 2;
		public static int DEFAULT_ENCRYPTION = 0;
		public static int WEAK_ENCRYPTION = 1;
		public static int MEDIUM_ENCRYPTION = 2;
		public static int HIGH_ENCRYPTION = 3;
		public static int MAX_ENCRYPTION_LEVEL = 4;
		private static int PSC_E_BUFFER_TOO_SMALL = (PSC_S_START + 2);
		private static int PSC_E_ERROR_STATE = (PSC_S_START + 3);
		private static int PSC_E_CONTEXT_NOT_READY = (PSC_S_START + 4);
		private static int PSC_E_INVALID_CTX_OPERATION = (PSC_S_START + 5);
		private static int PSC_S_CONTINUE_NEEDED = (PSC_S_START + 6);
		private static int PSC_S_COMPLETE_AND_CONTINUE = (PSC_S_START + 7);
		// States
		private const int IDLE = 1;
		private const int HANDSHAKING = 2;
		private const int READY = 3;
		private const int CONTINUE_NEEDED = 4;
		private const int RENEGOTIATION_NEEDED = 5;
		private const int ERROR = 255;
		private const int MAX_KEY_SIZE = 448;
		// Private fields
		private int m_state = IDLE;
		private Stream m_in;
		private Stream m_out;

		// Seed table (placeholder values, 56 entries)
		private int[] s_seed = new int[56];

	}
}
