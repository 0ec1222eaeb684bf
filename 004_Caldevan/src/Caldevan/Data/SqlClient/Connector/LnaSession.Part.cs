using System.IO;
using System.Net.Sockets;

namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Socket and request/response exchange of a session. One request is written and its response
	/// read under a lock on the socket, so callers cannot interleave packets.
	/// </summary>
	internal partial class LnaSession
	{
		public virtual void Connect()
		{
			lock (this)
			{
				// A second call on an open session keeps the socket and the request counter.
				if (!IsOpen)
				{
					try
					{
						Client = new TcpClient(Settings.ServerName, Settings.Port);
					}
					catch (SocketException ex)
					{
						// Nothing listening, or no such host: a link failure like a broken read.
						throw ErrorFactory.BulkCopyAborted(ex);
					}
					// Zero or negative values keep the socket defaults.
					if (ReceiveTimeout > 0)
					{
						Client.ReceiveTimeout = ReceiveTimeout;
					}
					if (SendTimeout > 0)
					{
						Client.SendTimeout = SendTimeout;
					}
					OpenStreams();
					// Request numbering restarts at zero for each new connection.
					Sequence = 0;
					IsOpen = true;
				}
			}
		}

		public virtual PacketReader Execute(PacketWriter writer)
		{
			return ExecuteInto(writer, new PacketReader());
		}

		/// <summary>
		/// Sends the request and reads the response into reader. Disconnect (10) and free
		/// statement (18) on a closed session return null; every other request throws there.
		/// </summary>
		public virtual PacketReader ExecuteInto(PacketWriter writer, PacketReader reader)
		{
			if (!IsOpen)
			{
				if (writer.HeaderId == 10 || writer.HeaderId == 18)
				{
					return null;
				}
				throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_SESSION_CLOSED);
			}
			reader.TextEncoding = writer.TextEncoding;
			try
			{
				lock (Client)
				{
					if (Statistics != null)
					{
						Statistics.ServerRoundTrips++;
					}
					// This request takes the current number; the short counter wraps.
					writer.HeaderCode = Sequence++;
					if (IsEncrypted)
					{
						writer.WriteEncryptedToStream(Writer, Cipher);
					}
					else
					{
						writer.FlushToStream(Writer);
					}
					if (Statistics != null)
					{
						Statistics.PacketsSent++;
					}
					try
					{
						ResponseReader header = new ResponseReader();
						Stream input = Reader;
						if (IsEncrypted)
						{
							// Header and payload are read from the decrypted body.
							input = header.ReadEncryptedBody(Reader, Cipher);
						}
						header.ReadHeader(input);
						reader.ReadPayload(input, header);
						if (Statistics != null)
						{
							Statistics.PacketsReceived++;
						}
					}
					catch (IOException ex)
					{
						// A failed read leaves the link at an unknown position, so the session is
						// closed.
						Disconnect();
						throw ErrorFactory.BulkCopyAborted(ex);
					}
				}
			}
			catch (IOException ex)
			{
				// A failed disconnect is reported as error 3113, which CloseSession ignores.
				if (writer.HeaderId == 10)
				{
					throw new ProtocolException(3113);
				}
				throw ErrorFactory.BulkCopyAborted(ex);
			}
			return reader;
		}
	}
}
