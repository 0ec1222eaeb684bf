/*
 * Ordered parameter values, built one per metadata entry and read from or written to packets.
 */
using System.Collections;

namespace Caldevan.Data.SqlClient.Connector
{
	internal partial class ParameterValueList
	{
		private ArrayList values;

		public int Size;

		internal virtual int Count
		{
			get
			{
				if (values == null)
				{
					return 0;
				}
				return values.Count;
			}
		}

		internal ParameterValueList()
		{
			values = new ArrayList();
		}

		internal ParameterValueList(ParameterInfoList infos)
		{
			int count = infos.Count;
			values = new ArrayList();
			for (int i = 0; i < count; i++)
			{
				// Positions start at 1 and direction at 0, so three entries get positions 1, 2 and
				// 3.
				values.Add(new ParameterValue(infos.GetEntry(i), (short)(i + 1), (short)0));
			}
		}

		internal ParameterValue GetValue(int index)
		{
			return (ParameterValue)values[index];
		}

		internal void ReadValues(PacketReader reader)
		{
			// The count is read once, and a count of zero or less reads nothing.
			for (int count = reader.ReadInt32(), i = 0; i < count; i++)
			{
				this.ReadValue(reader);
			}
		}

		internal void WriteValues(PacketWriter writer)
		{
			// Kind 4 values are written before kind 1 values, so the receiver sees them in that
			// order.
			this.WriteValuesOfKind(writer, (short)4);
			this.WriteValuesOfKind(writer, (short)1);
		}
	}
}
