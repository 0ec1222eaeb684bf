/*
 * Holds one TCP connection to the server with its encryption and timeout settings. After the
 * streams are opened, QuoteIdentifier exchanges a 255-byte greeting block with the server. If the
 * reply advertises wire encryption, it negotiates a session key and creates a Blowfish cipher from
 * it. Disconnect closes the streams and client once, under a lock on the instance, and the
 * finalizer calls it as well.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class LnaSession : ILnaConnection
	{
		private const string ClientGreeting = "Client string for PARC version 1 Wire Encryption version 1";

		private const string EncryptionMarker = " Wire Encryption version 1";

		internal TcpClient Client;

		internal SessionSettings Settings;

		internal Stream Reader;

		internal Stream Writer;

		internal short Sequence;

		internal bool IsOpen;

		internal bool IsEncrypted;

		public byte[] EncryptionKey;

		internal Blowfish Cipher;

		internal PsqlEncrypt EncryptMode;

		internal PsqlEncryption EncryptionLevel;

		internal PsqlTimestampType TimestampType;

		internal PsqlConnectionOptions ConnectionOptions;

		internal bool SupportsEncryption;

		internal int ReceiveTimeout;

		internal int SendTimeout;

		internal Core.Common.ConnectionStatistics Statistics;

		internal ServerConnection Connection;

		internal const int MaxPacketSize = 60000;

		/// <summary>
		/// Static, so it is shared by all sessions, and every constructor rewrites it with the same
		/// bytes.
		/// </summary>
		private static byte[] greetingBytes = null;

		private static readonly byte[] protocolSignature = new byte[] { 67, 69, 83, 80 };

		internal LnaSession(SessionSettings settings, PsqlEncrypt encrypt, PsqlEncryption encryption, PsqlTimestampType timestampType, PsqlConnectionOptions options, bool supportsEncryption, int receiveTimeout, int sendTimeout)
		{
			Settings = settings;
			EncryptMode = encrypt;
			EncryptionLevel = encryption;
			TimestampType = timestampType;
			ConnectionOptions = options;
			SupportsEncryption = supportsEncryption;
			ReceiveTimeout = receiveTimeout;
			SendTimeout = sendTimeout;
			greetingBytes = ProtocolConstants.AsciiEncoding.GetBytes("Client string for PARC version 1 Wire Encryption version 1");
		}

		~LnaSession()
		{
			Disconnect();
		}

		public virtual void Disconnect()
		{
			// IsOpen is cleared before closing, so a second call, including the one from the
			// finalizer, does nothing.
			lock (this)
			{
				if (IsOpen)
				{
					IsOpen = false;
					Reader.Close();
					Writer.Close();
					Client.Close();
				}
			}
		}

		public virtual bool IsConnected()
		{
			bool result;
			lock (this)
			{
				result = IsOpen;
			}
			return result;
		}

		public virtual string QuoteIdentifier(string text)
		{
			if (!IsOpen)
			{
				throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_SESSION_CLOSED);
			}
			// The block is always 255 bytes. Text is copied in first and the greeting then
			// overwrites the start, so only text bytes past the greeting's length remain. Text
			// longer than 255 ASCII bytes makes Array.Copy throw.
			byte[] buffer = new byte[255];
			if (text != null)
			{
				byte[] textBytes = ProtocolConstants.AsciiEncoding.GetBytes(text);
				int length = textBytes.Length;
				System.Array.Copy(textBytes, 0, buffer, 0, length);
			}
			System.Array.Copy(greetingBytes, 0, buffer, 0, greetingBytes.Length);
			Writer.Write(buffer, 0, buffer.Length);
			try
			{
				int read = 0;
				int total = 0;
				// Reads until all 255 bytes arrive. A zero-byte read means the stream has closed
				// and ends with an exception.
				while (total < buffer.Length)
				{
					read = Reader.Read(buffer, total, buffer.Length - total);
					if (read == 0)
					{
						throw ErrorFactory.BulkCopyAborted(null);
					}
					total += read;
				}
				if (SupportsWireEncryption(buffer))
				{
					Handshake handshake = new Handshake(Reader, Writer);
					// EncryptMode picks the client mode and EncryptionLevel picks the server mode.
					// A level not listed leaves ServerMode at the Handshake default.
					if (EncryptMode == PsqlEncrypt.Always)
					{
						handshake.ClientMode = Handshake.ModeClear;
					}
					else if (EncryptMode == PsqlEncrypt.Never)
					{
						handshake.ClientMode = Handshake.ModeNone;
					}
					else
					{
						handshake.ClientMode = Handshake.ModeCipher;
					}
					if (EncryptionLevel == PsqlEncryption.High)
					{
						handshake.ServerMode = Handshake.ModeAlt;
					}
					else if (EncryptionLevel == PsqlEncryption.Medium)
					{
						handshake.ServerMode = Handshake.ModeFull;
					}
					else if (EncryptionLevel == PsqlEncryption.Low)
					{
						handshake.ServerMode = Handshake.ModeOn;
					}
					// Only a successful negotiation marks the session encrypted and builds the
					// cipher from the negotiated key; otherwise IsEncrypted keeps its value.
					if (handshake.Negotiate(null, null))
					{
						IsEncrypted = true;
						EncryptionKey = new byte[handshake.DecodedLength];
						EncryptionKey = handshake.SessionKey;
						Cipher = new Blowfish(EncryptionKey);
					}
				}
			}
			catch
			{
				throw;
			}
			// Returns the reply block as ASCII text with surrounding white space trimmed.
			return ProtocolConstants.AsciiEncoding.GetString(buffer).Trim();
		}

		internal virtual void OpenStreams()
		{
			// Both fields take what Client.GetStream() returns, so Client must already be
			// connected.
			Reader = Client.GetStream();
			Writer = Client.GetStream();
		}

		private bool SupportsWireEncryption(byte[] response)
		{
			try
			{
				// Decodes the whole reply as ASCII and looks for the marker anywhere in it. A
				// decoding failure counts as no support.
				return ProtocolConstants.AsciiEncoding.GetString(response, 0, response.Length).IndexOf(LnaSession.EncryptionMarker) != -1;
			}
			catch
			{
				return false;
			}
		}
	}
}
