namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Text written in the writer's own encoding.
	/// </summary>
	internal partial class PacketWriter
	{
		/// <summary>
		/// Int32 byte length, then the bytes.
		/// </summary>
		internal void WriteChars(string value)
		{
			WriteString(value, encoding);
		}

		/// <summary>
		/// Int32 byte length plus one, the bytes and the terminator.
		/// </summary>
		internal void WriteCharsBigEndian(string value)
		{
			WriteNullTerminatedString(value, encoding);
		}

		internal void WriteDecimalText(string value)
		{
			WriteString(value, encoding);
		}
	}
}
