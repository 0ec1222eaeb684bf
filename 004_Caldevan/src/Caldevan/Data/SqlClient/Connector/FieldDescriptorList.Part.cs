using System.Collections;

namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class FieldDescriptorList
	{
		/// <summary>
		/// Type descriptions of the connect reply: a count (negative means none), the entries,
		/// then an Int16 that is dropped. Entries are also kept by data type; a later entry of the
		/// same type replaces an earlier one there.
		/// </summary>
		internal void Read(PacketReader reader)
		{
			int count = reader.ReadInt32();
			if (count < 0)
			{
				count = 0;
			}
			entries = new FieldDescriptor[count];
			byId = new Hashtable();
			for (int i = 0; i < count; i++)
			{
				FieldDescriptor entry = new FieldDescriptor();
				entry.Read(reader);
				entries[i] = entry;
				byId[entry.DataType] = entry;
			}
			reader.ReadInt16();
		}
	}
}
