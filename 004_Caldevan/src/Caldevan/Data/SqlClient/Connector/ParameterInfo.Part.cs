namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Reading and binding of a parameter (or column) description. length holds the bind buffer
	/// size and flags the bind (C) type chosen from the SQL type, precision and scale.
	/// </summary>
	internal partial class ParameterInfo
	{
		internal ParameterInfo()
		{
		}

		internal ParameterInfo(ParameterInfo source)
		{
			dataType = source.dataType;
			precision = source.precision;
			scale = source.scale;
			nullable = source.nullable;
			flags = source.flags;
			length = source.length;
		}

		internal virtual short BindType
		{
			get
			{
				return (short)flags;
			}
			set
			{
				flags = value;
			}
		}

		internal virtual short Scale
		{
			get
			{
				return scale;
			}
			set
			{
				scale = value;
			}
		}

		internal virtual short Precision
		{
			get
			{
				return precision;
			}
			set
			{
				precision = value;
			}
		}

		internal virtual short Nullable
		{
			get
			{
				return nullable;
			}
		}

		/// <summary>
		/// Reads one description: SQL type, precision, scale, nullable; the binding follows from
		/// them.
		/// </summary>
		internal virtual void Read(PacketReader reader)
		{
			dataType = reader.ReadInt16();
			int fullPrecision = reader.ReadInt32();
			precision = (short)fullPrecision;
			scale = reader.ReadInt16();
			nullable = reader.ReadInt16();
			SelectBinding(fullPrecision);
		}

		/// <summary>
		/// Picks the bind type and buffer size; a SQL type not listed throws.
		/// </summary>
		protected internal virtual void SelectBinding(int fullPrecision)
		{
			switch (dataType)
			{
			case 1:
			case 12:
				flags = 1;
				// Precision 65500 means unlimited text, read as long data (buffer size 0).
				length = (fullPrecision == 65500) ? 0 : ((fullPrecision > 0) ? fullPrecision + 1 : 255);
				break;
			case 3:
			case 2:
				// Whole numbers of up to 9 digits bind as Int32; others travel as text.
				if (scale == 0 && fullPrecision <= 9)
				{
					flags = 4;
					length = 4;
				}
				else
				{
					flags = 1;
					length = (fullPrecision > 0) ? fullPrecision + 3 : 255;
				}
				break;
			case 4:
				flags = 4;
				length = 4;
				break;
			case -6:
			case 5:
				flags = 5;
				length = 2;
				break;
			case 6:
			case 8:
				flags = 8;
				length = 8;
				break;
			case 7:
				flags = 7;
				length = 4;
				break;
			case 9:
				flags = 9;
				length = 6;
				break;
			case 10:
				flags = 10;
				length = 6;
				break;
			case 11:
				flags = 11;
				length = 6;
				break;
			case -11:
				flags = -11;
				length = 16;
				break;
			case -1:
				flags = 1;
				length = 0;
				break;
			case -2:
			case -3:
				flags = -2;
				length = (fullPrecision > 0) ? fullPrecision : 255;
				break;
			case -4:
				flags = -2;
				length = 0;
				break;
			case -7:
				flags = 5;
				length = 2;
				break;
			default:
				throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_INVALID_DATA_TYPE);
			}
		}
	}
}
