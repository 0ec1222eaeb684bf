/*
 * Converts one typed value between its wire form and a .NET object. Both directions work on an
 * Int32 length followed by a body. ReadTypedValue reads the length first and then decodes the body
 * by type code. WriteValueBody writes a length and then the body, choosing the form from both the
 * type code and the runtime type of the value. For readers and other objects that are not bytes or
 * text, it writes -2 instead of a body.
 */
using System;

namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Size and value of a typed value (after its type code), in both directions.
	/// </summary>
	internal sealed partial class ParameterCodec
	{
		internal static object ReadTypedValue(PacketReader reader, short type)
		{
			// The length is read for every type, but only character (1) and binary (-2) look at
			// it; the other types read their fixed-size body directly.
			int length = reader.ReadInt32();
			switch (type)
			{
			case 1:
				// An unknown length means the text runs to a terminator instead of carrying its
				// own length prefix.
				if (length == ProtocolConstants.UnknownLength)
				{
					return reader.ReadNullTerminatedString(reader.TextEncoding);
				}
				if (length > 0)
				{
					string text = reader.ReadLengthPrefixedString(reader.TextEncoding);
					// Trailing terminators are removed, so "ab\0\0" comes back as "ab".
					if (text.EndsWith("\0"))
					{
						return text.TrimEnd('\0');
					}
					return text;
				}
				return null;
			case -16:
			case 4:
				return reader.ReadInt32();
			case -18:
				// The unsigned value is widened to long, so 4000000000 stays positive instead of
				// wrapping to a negative int.
				return (long)reader.ReadUInt32();
			case -15:
			case 5:
				return reader.ReadInt16();
			case -17:
				return (int)reader.ReadUInt16();
			case 7:
				return reader.ReadSingle();
			case 8:
				return reader.ReadDouble();
			case 9:
				return reader.ReadDate();
			case 10:
				return reader.ReadTimeSpan();
			case 14:
				return reader.ReadTime();
			case 11:
				return reader.ReadDateTime();
			case 13:
				return reader.ReadDateTimeText();
			case -11:
				return reader.ReadGuid();
			case -2:
				if (length == ProtocolConstants.UnknownLength || length > 0)
				{
					return reader.ReadLengthPrefixedBytes();
				}
				return null;
			case -7:
				return reader.ReadBoolean();
			case -26:
			case -6:
				// The signed byte is reinterpreted as a byte, so -1 on the wire comes back as 255.
				return (byte)reader.ReadSByte();
			case -28:
				return (short)reader.ReadByte();
			default:
				throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
			}
		}

		internal static void WriteValueBody(PacketWriter writer, short type, object value)
		{
			string text;
			int size;
			switch (type)
			{
			case -11:
				text = value.ToString();
				writer.WriteInt32(writer.TextEncoding.GetBytes(text).Length);
				writer.WriteChars(text);
				return;
			case -5:
			case 2:
			case 3:
				// These types get no length prefix from this method, and an empty string writes no
				// bytes at all.
				if (value is bool)
				{
					value = (bool)value ? "1" : "0";
				}
				if (value is string)
				{
					byte[] bytes = writer.TextEncoding.GetBytes((string)value);
					if (bytes.Length > 0)
					{
						writer.WriteBytes(bytes);
					}
				}
				return;
			case -1:
			case 1:
				if (value is bool)
				{
					value = (bool)value ? "1" : "0";
				}
				if (value is char || value is decimal || value is string)
				{
					text = Convert.ToString(value);
					size = writer.TextEncoding.GetBytes(text).Length;
					writer.WriteInt32(size);
					if (size > 0)
					{
						if (value is decimal)
						{
							writer.WriteDecimal((decimal)value);
						}
						else
						{
							writer.WriteChars(text);
						}
					}
				}
				else
				{
					// Readers and other objects are sent later as data at execution.
					writer.WriteInt32(-2);
				}
				return;
			case -18:
				text = Convert.ToString(value);
				size = writer.TextEncoding.GetBytes(text).Length;
				writer.WriteInt32(size);
				if (size > 0)
				{
					writer.WriteChars(text);
				}
				return;
			case -16:
			case 4:
				if (value is long)
				{
					// A long bound as an integer is sent as text: 5000000000L becomes size 10
					// followed by the ten digit characters.
					goto case -18;
				}
				writer.WriteInt32(4);
				writer.WriteInt32((value is bool) ? ((bool)value ? 1 : 0) : Convert.ToInt32(value));
				return;
			case -17:
			case -15:
			case 5:
				writer.WriteInt32(2);
				// For type -17 the unsigned value is reinterpreted without an overflow check, so
				// 65535 goes out as the Int16 bits of -1.
				writer.WriteInt16((value is bool) ? (short)((bool)value ? 1 : 0) : (type == -17 ? unchecked((short)Convert.ToUInt16(value)) : Convert.ToInt16(value)));
				return;
			case 7:
				writer.WriteInt32(4);
				writer.WriteSingle((value is bool) ? ((bool)value ? 1f : 0f) : Convert.ToSingle(value));
				return;
			case 8:
				writer.WriteInt32(8);
				writer.WriteDouble((value is bool) ? ((bool)value ? 1d : 0d) : Convert.ToDouble(value));
				return;
			case 9:
				writer.WriteInt32(6);
				writer.WriteDate((DateTime)value);
				return;
			case 10:
				writer.WriteInt32(6);
				writer.WriteTimeSpan((TimeSpan)value);
				return;
			case 14:
				writer.WriteInt32(6);
				writer.WriteTime((DateTime)value);
				return;
			case 11:
			case 13:
				writer.WriteInt32(16);
				// A string value here is written as date-time text under the same declared size of
				// 16.
				if (!(value is DateTime))
				{
					writer.WriteDateTimeString((string)value);
					return;
				}
				writer.WriteDateTime((DateTime)value);
				return;
			case -2:
				if (value is byte[])
				{
					size = ((byte[])value).Length;
					writer.WriteInt32(size);
					if (size > 0)
					{
						writer.WriteBytes((byte[])value);
					}
				}
				else
				{
					writer.WriteInt32(-2);
				}
				return;
			case -7:
				writer.WriteInt32(1);
				writer.WriteBoolean((bool)value);
				return;
			case -6:
				writer.WriteInt32(1);
				if (value is sbyte)
				{
					writer.WriteByte((byte)(sbyte)value);
					return;
				}
				// Values above 127 are rejected before conversion; for example, 200 throws the
				// bind-size error instead of wrapping.
				if (Convert.ToInt32(value) > sbyte.MaxValue)
				{
					throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_SQL_INVALID_BIND_SIZE);
				}
				writer.WriteByte((byte)Convert.ToSByte(value));
				return;
			case -28:
			case -26:
				writer.WriteInt32(1);
				// Convert.ToByte throws an OverflowException for values outside 0 to 255.
				writer.WriteByte(Convert.ToByte(value));
				return;
			default:
				throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
			}
		}
	}
}
