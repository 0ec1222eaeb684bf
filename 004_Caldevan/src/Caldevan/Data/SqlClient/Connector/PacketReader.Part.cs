using System.IO;

namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Filling the reader with the payload of one response.
	/// </summary>
	internal partial class PacketReader
	{
		/// <summary>
		/// Return code of the response header (0 success, negative codes are errors).
		/// </summary>
		internal virtual short ReturnCode
		{
			get
			{
				return responseReader.HeaderStatus;
			}
		}

		/// <summary>
		/// Reads the payload announced by the header just read, and starts reading at its first
		/// byte.
		/// </summary>
		internal void ReadPayload(Stream stream, ResponseReader header)
		{
			responseReader = header;
			int count = header.BodyLength;
			if (data == null || data.Length < count)
			{
				data = AllocateBuffer(count);
			}
			int total = 0;
			while (total < count)
			{
				int read = stream.Read(data, total, count - total);
				if (read <= 0)
				{
					throw new IOException(ErrorMessages.ErrorLnaSessionClosed);
				}
				total += read;
			}
			readBuffer = data;
			readOffset = 0;
			position = 0;
			limit = count;
		}
	}
}
