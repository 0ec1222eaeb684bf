namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class RecordHeader
	{
		/// <summary>
		/// The unscrambled block is the server's output connection string (with CODEPAGE=...),
		/// decoded in the connection encoding.
		/// </summary>
		private void ReadPrefix(byte[] block, PacketReader reader)
		{
			Signature = reader.TextEncoding.GetString(block);
		}
	}
}
