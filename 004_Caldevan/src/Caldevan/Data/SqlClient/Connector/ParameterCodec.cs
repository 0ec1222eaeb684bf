/*
 * Encodes and decodes typed parameter values on the wire. Each value starts with a 16-bit type
 * code and a 32-bit length, where -1 marks null, followed by the body. WriteValue picks a type
 * code from the CLR type and passes it to WriteTypedValue. That method sends nulls through
 * WriteNull and other values through WriteValueBody.
 */
using System;
using System.IO;

namespace Caldevan.Data.SqlClient.Connector
{
	internal sealed partial class ParameterCodec
	{
		internal static object ReadValue(PacketReader reader)
		{
			short type = reader.ReadInt16();
			return ReadTypedValue(reader, type);
		}

		internal static int ReadBinary(PacketReader reader, byte[] buffer)
		{
			short type = reader.ReadInt16();
			if (type != 1 && type != -8 && type != -2)
			{
				throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
			}
			int length = reader.ReadInt32();
			// For example, length 5 with total 8 reads 5 bytes into buffer and skips 3. For the
			// unknown-length marker, the length becomes total minus 1.
			if (length == ProtocolConstants.UnknownLength || length > 0)
			{
				int total = reader.ReadInt32();
				if (length == ProtocolConstants.UnknownLength)
				{
					length = total - 1;
				}
				// The buffer must hold the whole length and total must not be shorter than it, or
				// the read fails before any bytes are taken.
				if (length < 0 || buffer == null || length > buffer.Length || total < length)
				{
					throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
				}
				reader.ReadFully(buffer, length);
				reader.SkipBytes(total - length);
				// For type 1 a trailing zero byte is dropped from the count, so "abc" followed by
				// a zero byte returns 3.
				if (type == 1 && length > 0 && buffer[length - 1] == 0)
				{
					length--;
				}
				return length;
			}
			// Null returns -1, and a length of zero or any other negative value returns 0.
			if (length == -1)
			{
				return -1;
			}
			return 0;
		}

		internal static void WriteValue(PacketWriter writer, object value)
		{
			short type;
			// Null is coded as type 1, so a null parameter goes out as a null string. Int32 and
			// Int64 both get type 4.
			if (value == null || value is System.String || value is System.IO.StreamReader)
			{
				type = 1;
			}
			else if (value is System.Int64)
			{
				type = 4;
			}
			else if (value is System.Int32)
			{
				type = 4;
			}
			else if (value is System.Int16)
			{
				type = 5;
			}
			else if (value is System.Single)
			{
				type = 7;
			}
			else if (value is System.Double)
			{
				type = 8;
			}
			else if (value is System.DateTime)
			{
				type = 9;
			}
			else if (value is sbyte[] || value is System.IO.Stream)
			{
				type = -2;
			}
			else if (value is System.Boolean)
			{
				type = -7;
			}
			else if (value is System.Byte)
			{
				type = -6;
			}
			else if (value is System.Guid)
			{
				type = -11;
			}
			else
			{
				throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
			}
			WriteTypedValue(writer, type, value);
		}

		internal static void WriteTypedValue(PacketWriter writer, short type, object value)
		{
			if (value == null)
			{
				WriteNull(writer, type);
				return;
			}
			// Type -11 goes out tagged 1 and type 14 tagged 10, while WriteValueBody still
			// receives the original type.
			if (type == -11)
			{
				writer.WriteInt16((short)1);
				WriteValueBody(writer, type, value);
			}
			else if (type == 14)
			{
				writer.WriteInt16((short)10);
				WriteValueBody(writer, type, value);
			}
			else
			{
				writer.WriteInt16(type);
				WriteValueBody(writer, type, value);
			}
		}

		internal static void WriteNull(PacketWriter writer, short type)
		{
			// A null is written as the tag, a length of -1, then a zero placeholder sized for the
			// type. Types -11 and 14 are tagged 1, as in WriteTypedValue.
			if (type == -11 || type == 14)
			{
				writer.WriteInt16((short)1);
			}
			else
			{
				writer.WriteInt16(type);
			}
			writer.WriteInt32(-1);
			// Types -28 and -26 get a 16-bit zero placeholder, and string-like types get none.
			if (type != -28 && type != -26)
			{
				switch (type)
				{
				case -11:
				case -8:
				case -2:
				case 1:
				case 14:
				{
					break;
				}
				case -7:
				{
					writer.WriteBoolean(false);
					break;
				}
				case -6:
				{
					writer.WriteInt16((short)0);
					break;
				}
				case -18:
				case -16:
				case 4:
				{
					writer.WriteInt32(0);
					break;
				}
				case -17:
				case -15:
				case 5:
				{
					writer.WriteInt16((short)0);
					break;
				}
				case 7:
				{
					writer.WriteSingle(0f);
					break;
				}
				case 8:
				{
					writer.WriteDouble(0.0);
					break;
				}
				case 9:
				{
					writer.WriteInt32(0);
					writer.WriteInt16((short)0);
					break;
				}
				case 10:
				{
					writer.WriteInt32(0);
					writer.WriteInt16((short)0);
					break;
				}
				case 11:
				{
					writer.WriteInt32(0);
					writer.WriteInt32(0);
					writer.WriteInt32(0);
					writer.WriteInt32(0);
					break;
				}
				default:
				{
					// An unknown type throws after the tag and length have already been written to
					// writer.
					throw PsqlException.CreateReasonException(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
				}
				}
			}
			else
			{
				writer.WriteInt16((short)0);
			}
		}

		internal static void WriteInt(PacketWriter writer, int value)
		{
			// Always writes three big-endian fields: type 4, length 4, then the value.
			writer.WriteInt16BigEndian(4);
			writer.WriteInt32BigEndian(4);
			writer.WriteInt32BigEndian(value);
		}

		internal static void WriteVarString(PacketWriter writer, string value)
		{
			writer.WriteInt16BigEndian(1);
			// The length counts characters. Null writes -1 and an empty string writes 0, and
			// neither writes a body.
			int length = ((object)value != null) ? value.Length : -1;
			writer.WriteInt32BigEndian(length);
			if (length > 0)
			{
				writer.WriteCharsBigEndian(value);
			}
		}

		internal static void WriteString(PacketWriter writer, string value)
		{
			writer.WriteInt16((short)1);
			int length = ((object)value != null) ? value.Length : -1;
			writer.WriteInt32BigEndian(length);
			if (length > 0)
			{
				writer.WriteChars(value);
			}
		}

		internal static void WriteBytes(PacketWriter writer, short type, byte[] data, int length)
		{
			writer.WriteInt16(type);
			writer.WriteInt32BigEndian(length);
			if (length > 0)
			{
				writer.WriteBytesPrefix(data, length);
			}
		}
	}
}
