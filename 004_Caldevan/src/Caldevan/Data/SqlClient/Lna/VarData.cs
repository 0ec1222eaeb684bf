/*
 * Encodes and decodes typed values in LNA messages, where each item is a 16-bit type code, a
 * 32-bit length and a payload whose shape depends on the code. ReadFrom turns an item into a .NET
 * object, and ReadBytesFrom copies character or binary data into a caller buffer. WriteTo chooses
 * a code from the value's runtime type, writes the header and delegates the payload to
 * WriteSizeAndValue. Null values go to WriteAsNull instead. The remaining helpers write a complete
 * int, string or byte item with the same header layout.
 */
using System;
using System.IO;

namespace Caldevan.Data.SqlClient.Lna
{
    internal sealed class VarData
    {
        internal static object ReadFrom(LnaResponse res)
        {
            // The type code comes first on the wire, so it is read before the length and payload.
            short cDataType = res.ReadInt16();
            return ReadFrom(res, cDataType);
        }

        internal static object ReadFrom(LnaResponse res, short cDataType)
        {
            // The length is always consumed, even for fixed-size types that ignore it, so that the
            // payload read starts at the right position.
            int length = res.ReadInt32();
            switch (cDataType)
            {
                case 1:
                    // The SQL_NTS length marks a null-terminated string.
                    if (length == LnaConstants.SQL_NTS)
                    {
                        return res.ReadNullTermString();
                    }
                    // Any length that is neither SQL_NTS nor positive returns null without reading
                    // a payload.
                    if (length > 0)
                    {
                        string text = res.ReadString();
                        if (text.EndsWith("\0"))
                        {
                            // Trims trailing terminators, e.g. "abc\0" with length 3 gives "abc".
                            return text.TrimEnd('\0');
                        }
                        return text;
                    }
                    return null;
                case -16:
                case 4:
                    // Codes -16 and 4 share the 32-bit signed encoding.
                    return res.ReadInt32();
                case -18:
                    // The unsigned 32-bit value is widened to long so that large values stay
                    // positive; for example, 0xFFFFFFFF gives 4294967295.
                    return (long)res.ReadUInt32();
                case -15:
                case 5:
                    return res.ReadInt16();
                case -17:
                    // The unsigned 16-bit value is widened to int; for example, 0xFFFF gives
                    // 65535.
                    return (int)res.ReadUInt16();
                case 7:
                    return res.ReadSingle();
                case 8:
                    return res.ReadDouble();
                case 9:
                    return res.ReadDate();
                case 10:
                    return res.ReadTime();
                case 14:
                    return res.ReadTimeAsDateTime();
                case 11:
                    return res.ReadTimestamp();
                case 13:
                    return res.ReadTimestampAsString();
                case -11:
                    return res.ReadGuid();
                case -2:
                    if (length == LnaConstants.SQL_NTS || length > 0)
                    {
                        return res.ReadBytes();
                    }
                    return null;
                case -7:
                    return res.ReadBoolean();
                case -26:
                case -6:
                    // The signed byte is cast to byte; in the default unchecked context, -1
                    // becomes 255.
                    return (byte)res.ReadSByte();
                case -28:
                    // The unsigned byte is widened to short.
                    return (short)res.ReadByte();
                default:
                    throw PsqlException.create(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
            }
        }

        internal static int ReadBytesFrom(LnaResponse res, byte[] value_Renamed)
        {
            short cDataType = res.ReadInt16();
            if (cDataType != 1 && cDataType != -2)
            {
                throw PsqlException.create(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
            }
            int size = res.ReadInt32();
            if (size == LnaConstants.SQL_NTS || size > 0)
            {
                // A second int follows the data length and gives the size actually sent on the
                // wire.
                int bufferSize = res.ReadInt32();
                if (size == LnaConstants.SQL_NTS)
                {
                    // For a null-terminated item, the data excludes the terminator; for example, a
                    // bufferSize of 6 gives a size of 5.
                    size = bufferSize - 1;
                }
                res.ReadBytes(value_Renamed, size);
                // Skips whatever follows the data within the sent buffer, such as the terminator
                // or padding, so the stream stays aligned. In the bufferSize 6 example, this skips
                // 1 byte.
                res.skipBytes(bufferSize - size);
                // For character data, a trailing zero byte is dropped from the returned count; for
                // example, 4 bytes ending in 0 return 3.
                if (cDataType == 1 && size > 0 && value_Renamed[size - 1] == 0)
                {
                    size--;
                }
            }
            else if (size == LnaConstants.SQL_NULL_DATA)
            {
                // -1 lets callers tell SQL NULL apart from an empty value, which returns 0.
                size = -1;
            }
            else
            {
                size = 0;
            }
            return size;
        }

        internal static void WriteTo(LnaRequest req, object value_Renamed)
        {
            short cDataType;
            // Nulls are typed as character here, but WriteTo(req, code, value) then sends them
            // through WriteAsNull with that code.
            if (value_Renamed == null || value_Renamed is string || value_Renamed is StreamReader)
            {
                cDataType = 1;
            }
            else if (value_Renamed is long)
            {
                // A long gets the 32-bit code, but WriteSizeAndValue then sends it as decimal text
                // under that code.
                cDataType = 4;
            }
            else if (value_Renamed is int)
            {
                cDataType = 4;
            }
            else if (value_Renamed is short)
            {
                cDataType = 5;
            }
            else if (value_Renamed is float)
            {
                cDataType = 7;
            }
            else if (value_Renamed is double)
            {
                cDataType = 8;
            }
            else if (value_Renamed is DateTime)
            {
                cDataType = 9;
            }
            else if (value_Renamed is sbyte[] || value_Renamed is Stream)
            {
                cDataType = -2;
            }
            else if (value_Renamed is bool)
            {
                cDataType = -7;
            }
            else if (value_Renamed is byte)
            {
                // A byte is mapped to the signed tiny code. WriteSizeAndValue therefore rejects
                // values above 127; for example, a byte of 200 throws ERR_SQL_INVALID_BIND_SIZE.
                cDataType = -6;
            }
            else if (value_Renamed is Guid)
            {
                cDataType = -11;
            }
            else
            {
                // Types with no mapping here, such as decimal or char, throw an exception.
                // WriteSizeAndValue can still send them when a caller passes code 1 or -1
                // explicitly.
                throw PsqlException.create(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
            }
            WriteTo(req, cDataType, value_Renamed);
        }

        internal static void WriteTo(LnaRequest req, short cDataType, object value_Renamed)
        {
            if (value_Renamed == null)
            {
                WriteAsNull(req, cDataType);
                return;
            }
            // The code on the wire can differ from the code that selects the payload: GUID (-11)
            // is announced as character (1) and code 14 as 10. The payload is still chosen by the
            // original code.
            if (cDataType == -11)
            {
                req.Write((short)1);
            }
            else if (cDataType == 14)
            {
                req.Write((short)10);
            }
            else
            {
                req.Write(cDataType);
            }
            WriteSizeAndValue(req, cDataType, value_Renamed);
        }

        internal static void WriteSizeAndValue(LnaRequest req, short cDataType, object value_Renamed)
        {
            int size;
            byte[] bytes;
            string text;
            switch (cDataType)
            {
                // Unlike the other cases, no length is written here before the payload.
                case -11:
                    req.WriteGuid((Guid)value_Renamed);
                    return;
                case -5:
                case 2:
                case 3:
                    // For codes -5, 2 and 3, a bool becomes the text "1" or "0". Only strings
                    // produce payload bytes, which are written raw in the request's Encoding.
                    if (value_Renamed is bool)
                    {
                        value_Renamed = (bool)value_Renamed ? "1" : "0";
                    }
                    if (value_Renamed is string)
                    {
                        bytes = req.Encoding.GetBytes((string)value_Renamed);
                        size = bytes.Length;
                        if (size > 0)
                        {
                            req.WriteBytes(bytes);
                        }
                    }
                    return;
                case -1:
                case 1:
                    if (value_Renamed is bool)
                    {
                        value_Renamed = (bool)value_Renamed ? "1" : "0";
                    }
                    // Char and decimal values are sent as their Convert.ToString text.
                    if (value_Renamed is char || value_Renamed is decimal)
                    {
                        text = Convert.ToString(value_Renamed);
                        bytes = req.Encoding.GetBytes(text);
                        size = bytes.Length;
                        // The length is the encoded byte count, not the character count; for
                        // example, "é" under UTF-8 gives 2.
                        req.Write(size);
                        if (size > 0)
                        {
                            req.WriteString(text);
                        }
                    }
                    else if (value_Renamed is string)
                    {
                        bytes = req.Encoding.GetBytes((string)value_Renamed);
                        size = bytes.Length;
                        req.Write(size);
                        if (size > 0)
                        {
                            req.WriteString((string)value_Renamed);
                        }
                    }
                    else
                    {
                        // Any other value gets the SQL_DATA_AT_EXEC marker as its length, and no
                        // payload follows here.
                        req.Write(LnaConstants.SQL_DATA_AT_EXEC);
                    }
                    return;
                case -18:
                    // An unsigned 32-bit value is sent as decimal text; for example, 4000000000
                    // gives length 10 followed by "4000000000".
                    text = Convert.ToString(value_Renamed);
                    bytes = req.Encoding.GetBytes(text);
                    size = bytes.Length;
                    req.Write(size);
                    if (size > 0)
                    {
                        req.WriteString(text);
                    }
                    return;
                case -16:
                case 4:
                    // A long under a 32-bit code is also sent as text; for example, 5L sends
                    // length 1 and then "5". Every other value gets a fixed length of 4 and an
                    // Int32.
                    if (value_Renamed is long)
                    {
                        text = Convert.ToString(value_Renamed);
                        bytes = req.Encoding.GetBytes(text);
                        size = bytes.Length;
                        req.Write(size);
                        if (size > 0)
                        {
                            req.WriteString(text);
                        }
                        return;
                    }
                    req.Write(4);
                    if (value_Renamed is bool)
                    {
                        req.Write((bool)value_Renamed ? 1 : 0);
                        return;
                    }
                    req.Write(Convert.ToInt32(value_Renamed));
                    return;
                case -17:
                case -15:
                case 5:
                    req.Write(2);
                    if (value_Renamed is bool)
                    {
                        req.Write((short)((bool)value_Renamed ? 1 : 0));
                        return;
                    }
                    // For -17, the value is converted to UInt16 and its bits are reinterpreted as
                    // short; for example, 65535 is written as -1.
                    req.Write(cDataType == -17 ? unchecked((short)Convert.ToUInt16(value_Renamed)) : Convert.ToInt16(value_Renamed));
                    return;
                case 7:
                    req.Write(4);
                    if (value_Renamed is bool)
                    {
                        req.Write((bool)value_Renamed ? 1f : 0f);
                        return;
                    }
                    req.Write(Convert.ToSingle(value_Renamed));
                    return;
                case 8:
                    req.Write(8);
                    if (value_Renamed is bool)
                    {
                        req.Write((bool)value_Renamed ? 1d : 0d);
                        return;
                    }
                    req.Write(Convert.ToDouble(value_Renamed));
                    return;
                case 9:
                    // Date, time and code-14 values all declare a length of 6. Code 9 and code 14
                    // require a DateTime, and code 10 requires a TimeSpan; any other value fails
                    // the cast.
                    req.Write(6);
                    req.WriteDate((DateTime)value_Renamed);
                    return;
                case 10:
                    req.Write(6);
                    req.WriteTime((TimeSpan)value_Renamed);
                    return;
                case 14:
                    req.Write(6);
                    req.WriteTimeAsDateTime((DateTime)value_Renamed);
                    return;
                case 11:
                case 13:
                    // Timestamps declare a length of 16. A value that is not a DateTime is cast to
                    // string and written as timestamp text.
                    req.Write(16);
                    if (!(value_Renamed is DateTime))
                    {
                        req.WriteTimestampAsString((string)value_Renamed);
                        return;
                    }
                    req.WriteTimestamp((DateTime)value_Renamed);
                    return;
                case -2:
                    // Only a byte[] is written inline with its length. Anything else, such as a
                    // Stream, gets the SQL_DATA_AT_EXEC marker and no payload.
                    if (value_Renamed is byte[])
                    {
                        size = ((byte[])value_Renamed).Length;
                        req.Write(size);
                        if (size > 0)
                        {
                            req.WriteBytes((byte[])value_Renamed);
                        }
                    }
                    else
                    {
                        req.Write(LnaConstants.SQL_DATA_AT_EXEC);
                    }
                    return;
                case -7:
                    // BinaryWriter.Write(bool) writes a single byte, which matches the declared
                    // length of 1.
                    req.Write(1);
                    ((BinaryWriter)req).Write((bool)value_Renamed);
                    return;
                case -6:
                    req.Write(1);
                    if (value_Renamed is sbyte)
                    {
                        ((BinaryWriter)req).Write((sbyte)value_Renamed);
                        return;
                    }
                    // A non-sbyte value is converted through Int32 first, so values above 127
                    // raise ERR_SQL_INVALID_BIND_SIZE instead of being written.
                    if (Convert.ToInt32(value_Renamed) > sbyte.MaxValue)
                    {
                        throw PsqlException.create(PsqlExceptionReason.ERR_SQL_INVALID_BIND_SIZE);
                    }
                    ((BinaryWriter)req).Write(Convert.ToSByte(value_Renamed));
                    return;
                case -28:
                case -26:
                    // Convert.ToByte throws OverflowException for values outside 0 to 255.
                    req.Write(1);
                    ((BinaryWriter)req).Write(Convert.ToByte(value_Renamed));
                    return;
                default:
                    throw PsqlException.create(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
            }
        }

        internal static void WriteAsNull(LnaRequest req, short cDataType)
        {
            // The code is written as given, without the GUID and code-14 remapping that WriteTo
            // applies. SQL_NULL_DATA follows, then a zero placeholder shaped like the type's
            // payload. Character and binary types get no placeholder.
            req.Write(cDataType);
            req.Write(LnaConstants.SQL_NULL_DATA);
            switch (cDataType)
            {
                case -18:
                case -16:
                case 4:
                    req.Write(0);
                    return;
                case -17:
                case -15:
                case 5:
                    req.Write((short)0);
                    return;
                case 7:
                    req.Write(0f);
                    return;
                case 8:
                    req.Write(0d);
                    return;
                case 9:
                case 10:
                case -11:
                    // An int plus a short gives the 6-byte shape used for date, time and GUID.
                    req.Write(0);
                    req.Write((short)0);
                    return;
                case 11:
                    // Four ints give the 16-byte shape that timestamps declare in
                    // WriteSizeAndValue.
                    req.Write(0);
                    req.Write(0);
                    req.Write(0);
                    req.Write(0);
                    return;
                case -7:
                    ((BinaryWriter)req).Write(false);
                    return;
                case -28:
                case -26:
                case -6:
                    ((BinaryWriter)req).Write((byte)0);
                    return;
                case -2:
                case 1:
                    return;
                // Codes with no null layout here, including 13, 14, -1, 2, 3 and -5, throw an
                // exception.
                default:
                    throw PsqlException.create(PsqlExceptionReason.ERR_LNA_INVALID_DATA_TYPE);
            }
        }

        internal static void WriteIntTo(LnaRequest req, int value_Renamed)
        {
            // Writes a complete item: code 4, length 4, then the value.
            req.Write((short)4);
            req.Write(4);
            req.Write(value_Renamed);
        }

        internal static void WriteStringTo(LnaRequest req, string value_Renamed)
        {
            // A null string gets SQL_NULL_DATA as its length and no payload; an empty string gets
            // a length of 0 and no payload.
            req.Write((short)1);
            // The length is the encoded byte count, matching the bytes that are sent.
            int length = value_Renamed != null ? req.Encoding.GetBytes(value_Renamed).Length : LnaConstants.SQL_NULL_DATA;
            req.Write(length);
            if (length > 0)
            {
                req.WriteString(value_Renamed);
            }
        }

        internal static void WriteNullTermStringTo(LnaRequest req, string value_Renamed)
        {
            req.Write((short)1);
            // The length here is the character count, not the encoded byte count; for example,
            // "abc" gives 3. The payload is written with a terminator by WriteNullTermString.
            int length = value_Renamed != null ? value_Renamed.Length : LnaConstants.SQL_NULL_DATA;
            req.Write(length);
            if (length > 0)
            {
                req.WriteNullTermString(value_Renamed);
            }
        }

        /// <summary>
        /// Only the first size bytes of the array are sent. A size of zero or less, such as
        /// SQL_NULL_DATA, writes just the header.
        /// </summary>
        internal static void WriteBytesTo(LnaRequest req, short cDataType, byte[] value_Renamed, int size)
        {
            req.Write(cDataType);
            req.Write(size);
            if (size > 0)
            {
                req.WriteBytes(value_Renamed, size);
            }
        }
    }
}
