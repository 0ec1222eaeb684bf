namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Column descriptions of a result (the 003 ChangeLog under the name the callers use).
	/// </summary>
	internal partial class DeletionSet
	{
		internal int Count
		{
			get
			{
				return (Rows == null) ? 0 : Rows.Count;
			}
		}

		internal RowRecord GetItem(int index)
		{
			return Rows[index];
		}

		/// <summary>
		/// A count (negative means none), the columns, then an Int16 that is dropped.
		/// </summary>
		internal void Read(PacketReader reader)
		{
			int count = reader.ReadInt32();
			if (count < 0)
			{
				count = 0;
			}
			Rows = new System.Collections.Generic.List<RowRecord>(count);
			for (int i = 0; i < count; i++)
			{
				RowRecord column = new RowRecord();
				column.Read(reader);
				Rows.Add(column);
			}
			reader.ReadInt16();
		}

		/// <summary>
		/// The column bindings of a fetch: the count as Int16 and Int32, then each binding.
		/// </summary>
		internal void WriteBindings(PacketWriter writer)
		{
			writer.WriteInt16((short)Count);
			writer.WriteInt32(Count);
			for (int i = 0; i < Count; i++)
			{
				Rows[i].WriteBinding(writer);
			}
		}
	}
}
