namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// One result column: display size (RecordType), octet length, attributes, label
	/// (RecordName), name, table, owner and qualifier, on top of the SQL type, precision, scale
	/// and nullability of ParameterInfo.
	/// </summary>
	internal partial class RowRecord
	{
		/// <summary>
		/// Attribute bit of a signed numeric column.
		/// </summary>
		private const int SignedFlag = 0x40;

		internal virtual int OctetLength
		{
			get
			{
				return firstNumber;
			}
		}

		internal virtual string ColumnName
		{
			get
			{
				return firstText;
			}
		}

		internal virtual string TableName
		{
			get
			{
				return secondText;
			}
		}

		/// <summary>
		/// Display size, octet length, attributes, SQL type, precision, scale, nullable, then
		/// label, name, table, owner and qualifier in the connection encoding.
		/// </summary>
		internal override void Read(PacketReader reader)
		{
			recordType = reader.ReadInt32();
			firstNumber = reader.ReadInt32();
			secondNumber = reader.ReadInt32();
			// The binding depends on the attributes, which are read first.
			base.Read(reader);
			recordName = reader.ReadLengthPrefixedString(reader.TextEncoding);
			firstText = reader.ReadLengthPrefixedString(reader.TextEncoding);
			secondText = reader.ReadLengthPrefixedString(reader.TextEncoding);
			thirdText = reader.ReadLengthPrefixedString(reader.TextEncoding);
			fourthText = reader.ReadLengthPrefixedString(reader.TextEncoding);
		}

		internal bool IsSigned()
		{
			return (secondNumber & SignedFlag) != 0;
		}

		/// <summary>
		/// A column without a buffer is long data: it has no bytes in the row.
		/// </summary>
		internal bool HasLongData()
		{
			return Length == 0;
		}

		/// <summary>
		/// Unsigned tiny, small and integer columns bind to the unsigned types; the rest as
		/// ParameterInfo.
		/// </summary>
		protected internal override void SelectBinding(int fullPrecision)
		{
			if (IsSigned())
			{
				base.SelectBinding(fullPrecision);
				return;
			}
			switch (DataType)
			{
			case -6:
			case 5:
				BindType = -17;
				Length = 2;
				break;
			case 4:
				BindType = -18;
				Length = 4;
				break;
			default:
				base.SelectBinding(fullPrecision);
				break;
			}
		}

		internal void WriteBinding(PacketWriter writer)
		{
			writer.WriteInt16(BindType);
			writer.WriteInt32(Length);
			writer.WriteInt16((short)((Length == 0) ? 1 : 0));
		}

		/// <summary>
		/// One value of a fetched row: Int32 size (-1 null, -95 unbound), then the bytes of the
		/// bound type. Long columns have nothing in the row.
		/// </summary>
		internal object ReadValue(PacketReader reader)
		{
			if (Length <= 0)
			{
				return null;
			}
			int size = reader.ReadInt32();
			if (size == -1 || size == -95)
			{
				return null;
			}
			switch (BindType)
			{
			case 1:
				return reader.TextEncoding.GetString(reader.ReadBytes(size));
			case 4:
				return (size == 2) ? (object)reader.ReadInt16() : reader.ReadInt32();
			case -18:
				return (uint)((size == 2) ? reader.ReadInt16() : reader.ReadInt32());
			case 5:
				return reader.ReadInt16();
			case -17:
				return (ushort)((size == 2) ? reader.ReadInt16() : reader.ReadInt32());
			case 7:
				return reader.ReadSingle();
			case 8:
				return reader.ReadDouble();
			case 9:
				return reader.ReadDate();
			case 10:
				// Only TIME columns come back as TimeSpan; others bound as time become DateTime.
				if (DataType == 10)
				{
					return reader.ReadTimeSpan();
				}
				return reader.ReadTime();
			case -11:
				return reader.ReadGuid();
			case 11:
				return reader.ReadDateTime();
			case -2:
				return reader.ReadBytes(size);
			}
			throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
		}
	}
}
