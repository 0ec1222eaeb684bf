/*
 * Exposes the char-buffer parsers of PrimitiveParser under ConvertTo… names for the CSV field
 * code, and HexConverter gives the same parser class a second name. Both classes derive from
 * PrimitiveParser, which lets their bodies call its static Parse… and hex methods without a type
 * prefix. Each CommonConvert method passes its arguments through unchanged and returns the
 * parser's result. Format, range and bounds handling therefore all belong to PrimitiveParser.
 */
namespace MiviTra.Common
{
    using DataAccess.Common;

    /// <summary>
    /// The char-buffer converters for CSV fields, under the names the callers use; the work is done
    /// by PrimitiveParser (003_Caldevan/src/DataAccess/Common/PrimitiveParser.cs, compiled in).
    /// </summary>
    internal class CommonConvert : PrimitiveParser
    {
        /// <summary>
        /// Each converter reads count characters starting at value[index]. Nothing is checked or
        /// trimmed at this level, so an empty span or a bad character gets whatever answer the
        /// matching PrimitiveParser method gives.
        /// </summary>
        internal static decimal ConvertToDecimal(char[] value, int index, int count) { return ParseDecimal(value, index, count); }
        internal static double ConvertToDouble(char[] value, int index, int count) { return ParseDouble(value, index, count); }
        internal static float ConvertToFloat(char[] value, int index, int count) { return ParseSingle(value, index, count); }
        internal static long ConvertToInt64(char[] value, int index, int count) { return ParseInt64(value, index, count); }
        internal static ulong ConvertToUInt64(char[] value, int index, int count) { return ParseUInt64(value, index, count); }
        internal static int ConvertToInt32(char[] value, int index, int count) { return ParseInt32(value, index, count); }
        internal static uint ConvertToUInt32(char[] value, int index, int count) { return ParseUInt32(value, index, count); }
        internal static short ConvertToInt16(char[] value, int index, int count) { return ParseInt16(value, index, count); }
        internal static ushort ConvertToUInt16(char[] value, int index, int count) { return ParseUInt16(value, index, count); }
        /// <summary>
        /// The Int8 name maps to the signed ParseSByte and the UInt8 name maps to ParseByte, so
        /// these two pair by signedness and not by the word "byte".
        /// </summary>
        internal static sbyte ConvertToInt8(char[] value, int index, int count) { return ParseSByte(value, index, count); }
        internal static byte ConvertToUInt8(char[] value, int index, int count) { return ParseByte(value, index, count); }
        internal static System.DateTime ConvertToDateTime(char[] value, int index, int count) { return ParseDateTime(value, index, count); }
        internal static System.Guid ConvertToGuid(char[] value, int index, int count) { return ParseGuid(value, index, count); }
        /// <summary>
        /// Two overloads share this name. This one returns the decoded bytes as an array, and the
        /// next one writes them into the caller's buffer starting at offset.
        /// </summary>
        internal static byte[] ConvertHexToBytes(char[] value, int index, int count) { return ParseHexBytes(value, index, count); }
        internal static void ConvertHexToBytes(char[] value, int index, int count, byte[] buffer, int offset) { DecodeHexInto(value, index, count, buffer, offset); }
        /// <summary>
        /// This runs the other way: count bytes from value[index] become hex text.
        /// </summary>
        internal static string ConvertBytesToHex(byte[] value, int index, int count) { return BytesToHex(value, index, count); }
    }

    /// <summary>
    /// The hex codec under the name CsvDataWriter uses (BytesToHex comes from PrimitiveParser).
    /// </summary>
    internal class HexConverter : PrimitiveParser
    {
    }
}
