namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Parameter blocks of an execute request and the output blocks of its reply.
	/// </summary>
	internal partial class ParameterValueList
	{
		internal void Add(ParameterValue value)
		{
			values.Add(value);
		}

		internal void Clear()
		{
			values.Clear();
		}

		/// <summary>
		/// Reads one output block and copies each value to the parameter it names (1-based).
		/// </summary>
		internal void ReadValue(PacketReader reader)
		{
			reader.ReadInt16();
			int count = reader.ReadInt32();
			if (count < 0)
			{
				count = 0;
			}
			ParameterValue received = new ParameterValue();
			for (int i = 0; i < count; i++)
			{
				received.Read(reader);
				short number = received.Index;
				if (number <= 0 || number > Count)
				{
					throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_INVALID_PARAM_NUM);
				}
				GetValue(number - 1).Value = received.Value;
			}
		}

		/// <summary>
		/// Writes the block of every parameter whose direction is not skipDirection: the count as
		/// Int16, then as Int32 (-1 when 0), then the entries, renumbered from 1.
		/// </summary>
		internal void WriteValuesOfKind(PacketWriter writer, short skipDirection)
		{
			int count = 0;
			for (int i = 0; i < Count; i++)
			{
				if (GetValue(i).Direction != skipDirection)
				{
					count++;
				}
			}
			writer.WriteInt16((short)count);
			writer.WriteInt32((count == 0) ? -1 : count);
			for (int i = 0; i < Count; i++)
			{
				ParameterValue value = GetValue(i);
				if (value.Direction != skipDirection)
				{
					// The second block carries 0 for input/output and unknown entries; outputs
					// carry no value.
					if (value.Direction != 1 && value.Direction != 4 && skipDirection == 1)
					{
						value.Value = 0;
					}
					if (value.Direction == 4)
					{
						value.Value = null;
					}
					value.Index = (short)(i + 1);
					value.WriteTo(writer);
				}
			}
		}
	}
}
