/*
 * One name and id pair, read as an ASCII length-prefixed string followed by a 32-bit id.
 */
namespace Caldevan.Data.SqlClient.Connector
{
	internal class NameEntry
	{
		private string name;

		private int id;

		internal virtual string Name
		{
			get
			{
				return name;
			}
		}

		internal virtual int Id
		{
			get
			{
				return id;
			}
		}

		internal void Read(PacketReader reader)
		{
			name = reader.ReadLengthPrefixedString(ProtocolConstants.AsciiEncoding);
			id = reader.ReadInt32();
		}
	}
}
