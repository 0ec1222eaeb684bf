/*
 * Parameter metadata array filled by ReadEntries from a count, one entry per count and a trailing
 * 16-bit value.
 */
namespace Caldevan.Data.SqlClient.Connector
{
	internal class ParameterInfoList
	{
		private ParameterInfo[] entries;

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

		internal ParameterInfo GetEntry(int index)
		{
			return entries[index];
		}

		public void ReadEntries(PacketReader reader)
		{
			int count = reader.ReadInt32();
			// A negative count gives an empty list, but the trailing value is still read.
			if (count < 0)
			{
				count = 0;
			}
			entries = new ParameterInfo[count];
			for (int i = 0; i < count; i++)
			{
				entries[i] = new ParameterInfo();
				entries[i].Read(reader);
			}
			reader.ReadInt16();
		}
	}
}
