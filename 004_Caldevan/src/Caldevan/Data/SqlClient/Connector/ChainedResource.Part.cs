using System.Text;

namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Server errors of a resource: GetErrors (12) for a connection and statement handle, and the
	/// check of a response's return code.
	/// </summary>
	internal abstract partial class ChainedResource
	{
		internal virtual Encoding Encoding
		{
			get
			{
				return encoding;
			}
			set
			{
				encoding = value;
			}
		}

		/// <summary>
		/// Asks the server for the messages of the last call (statements send 0 and their handle,
		/// the connection its handle and 0). The records are chained in order; null when there
		/// are none or the errors were cleared by MarkCompleted.
		/// </summary>
		internal ProtocolException CreateError(int connectionHandle, int statementHandle)
		{
			if (isDone)
			{
				return null;
			}
			PacketWriter request = new PacketWriter(this);
			request.HeaderId = 12;
			request.WriteInt32(connectionHandle);
			request.WriteInt32(statementHandle);
			PacketReader reply = connection.Execute(request);
			ProtocolException first = null;
			ProtocolException last = null;
			int count = reply.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string state = reply.ReadLengthPrefixedString(reply.TextEncoding);
				int native = reply.ReadInt32();
				string message = reply.ReadLengthPrefixedString(reply.TextEncoding);
				ProtocolException error = new ProtocolException(state, message, native);
				if (first == null)
				{
					first = error;
				}
				else
				{
					last.SetInner(error);
				}
				last = error;
			}
			reply.ReadInt16();
			if (reply.ReturnCode < 0)
			{
				first = new ProtocolException("S1000", ErrorMessages.ErrorLnaGetErrors, reply.ReturnCode);
			}
			return first;
		}

		/// <summary>
		/// A negative return code fetches the server's messages and throws the first one.
		/// </summary>
		internal void CheckError(PacketReader reply)
		{
			if (reply != null && reply.ReturnCode < 0)
			{
				ProtocolException error = GetError();
				if (error == null)
				{
					error = new ProtocolException("S1000", ErrorMessages.ErrorSqlUnknown + " : " + reply.ReturnCode, reply.ReturnCode);
				}
				throw ToPsqlException(error);
			}
		}

		/// <summary>
		/// Number is the server's native error code, SQLState its state.
		/// </summary>
		internal static PsqlException ToPsqlException(ProtocolException error)
		{
			return PsqlException.CreateWithSqlState(error.ErrorCode, error.SqlState, error.Message);
		}
	}
}
