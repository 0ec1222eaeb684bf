namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Wire form of one bound parameter: number, direction (1 input, 2 input/output, 4 output,
	/// 5 return value), SQL type, a size triple and the value.
	/// </summary>
	internal partial class ParameterValue
	{
		internal ParameterValue(ParameterInfo info) : base(info)
		{
		}

		internal virtual short Direction
		{
			get
			{
				return direction;
			}
			set
			{
				direction = value;
			}
		}

		/// <summary>
		/// Reads an output parameter: number, direction, SQL type, precision, scale, maximum size
		/// and the value with its own type code.
		/// </summary>
		internal override void Read(PacketReader reader)
		{
			index = reader.ReadInt16();
			direction = reader.ReadInt16();
			DataType = reader.ReadInt16();
			int fullPrecision = reader.ReadInt32();
			Precision = (short)fullPrecision;
			Scale = reader.ReadInt16();
			Length = reader.ReadInt32();
			parameterValue = ParameterCodec.ReadValue(reader);
			SelectBinding(fullPrecision);
		}

		internal void WriteTo(PacketWriter writer)
		{
			short type = DataType;
			short bindType = (BindType != 0) ? BindType : BindTypeOf(type);
			writer.WriteInt16(index);
			writer.WriteInt16(direction);
			// A GUID goes out under the character type.
			writer.WriteInt16((type == -11) ? (short)1 : type);
			if (type == 1 || type == 12 || type == -1 || type == -11)
			{
				writer.WriteInt32(0);
				writer.WriteInt16(Scale);
				writer.WriteInt32(300);
			}
			else if (type == -5)
			{
				Length = 38;
				writer.WriteInt32(38);
				writer.WriteInt16((short)0);
				writer.WriteInt32(38);
			}
			else if (parameterValue is long || parameterValue is uint || parameterValue is ulong)
			{
				Length = 38;
				writer.WriteInt32(0);
				writer.WriteInt16((short)0);
				writer.WriteInt32(38);
			}
			else
			{
				Length = 200;
				writer.WriteInt32(8);
				writer.WriteInt16((short)3);
				writer.WriteInt32(200);
			}
			// Numeric, decimal and bigint values travel as text.
			if (type == 2 || type == 3 || type == -5)
			{
				object text = parameterValue;
				if (parameterValue is bool)
				{
					text = (bool)parameterValue ? "1" : "0";
				}
				else if (parameterValue != null)
				{
					text = parameterValue.ToString();
				}
				ParameterCodec.WriteTypedValue(writer, bindType, text);
			}
			else
			{
				ParameterCodec.WriteTypedValue(writer, bindType, parameterValue);
			}
		}

		/// <summary>
		/// Bind type of a user parameter whose bind type was not set, from its SQL type: text,
		/// numeric, decimal and bigint as characters; integer, smallint, tinyint and bit, real,
		/// double, date, time, timestamp, GUID and binary in their own form.
		/// </summary>
		private static short BindTypeOf(short sqlType)
		{
			switch (sqlType)
			{
			case 4:
				return 4;
			case 5:
				return 5;
			case -6:
			case -7:
				return -6;
			case 7:
				return 7;
			case 6:
			case 8:
				return 8;
			case 9:
				return 9;
			case 10:
				return 10;
			case 11:
				return 11;
			case -11:
				return -11;
			case -2:
			case -3:
			case -4:
				return -2;
			default:
				return 1;
			}
		}
	}
}
