/*
 * Array of name entries, read from a packet as a count, that many entries and a trailing 16-bit
 * value.
 */
namespace Caldevan.Data.SqlClient.Connector
{
	internal class NameEntryList
	{
		private NameEntry[] entries;

		internal virtual int Count
		{
			get
			{
				if (entries == null)
				{
					return 0;
				}
				return entries.Length;
			}
		}

		internal NameEntry GetEntry(int index)
		{
			return entries[index];
		}

		internal void Read(PacketReader reader)
		{
			int count = reader.ReadInt32();
			// A negative count reads as empty, but the trailing 16-bit value is still consumed.
			if (count < 0)
			{
				count = 0;
			}
			entries = new NameEntry[count];
			for (int i = 0; i < count; i++)
			{
				entries[i] = new NameEntry();
				entries[i].Read(reader);
			}
			reader.ReadInt16();
		}
	}
}
