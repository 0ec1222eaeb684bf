using System;

namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Connect (65): the connection string goes out scrambled, the reply builds the Session.
	/// </summary>
	internal partial class ByteMixer
	{
		/// <summary>
		/// Sends the connection string in this object's encoding and returns the session the
		/// server opened; an error reply closes that session and throws.
		/// </summary>
		internal Session Connect(string connectionString)
		{
			isDone = false;
			byte[] text = encoding.GetBytes(connectionString);
			// The first two bytes carry the low 16 bits of the client clock in milliseconds.
			byte[] data = new byte[text.Length + 2];
			long milliseconds = (DateTime.Now.Ticks - 621355968000000000L) / 10000L;
			data[0] = (byte)(milliseconds & 255);
			data[1] = (byte)((milliseconds >> 8) & 255);
			Array.Copy(text, 0, data, 2, text.Length);
			Mix(data);
			PacketWriter request = new PacketWriter(this);
			request.HeaderId = 65;
			request.WriteBytes(data);
			request.WriteInt32(256);
			PacketReader reply = connection.Execute(request);
			Session session = new Session(this);
			session.ReadSession(reply);
			try
			{
				if (reply.ReturnCode == -19)
				{
					session.CheckError(reply);
				}
				CheckError(reply);
			}
			catch (PsqlException)
			{
				session.Flush();
				throw;
			}
			return session;
		}
	}
}
