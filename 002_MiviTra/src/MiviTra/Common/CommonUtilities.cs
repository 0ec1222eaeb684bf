/*
 * Shared conversion, schema, networking and byte helpers for the data provider code. The
 * conversion methods turn values into bool, int or string and map an InvalidCastException to
 * Errors.InvalidConversion. The other helpers build an empty read-only schema table layout, open
 * TCP connections, render bytes as uppercase hex, search byte arrays and classify readers by type
 * name. They also scramble text with byte rounds, and EncryptText and DecryptText must be used as
 * a pair because each reverses the other's rounds and TextCodec step.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MiviTra.Common
{
    internal static class CommonUtilities
    {
        internal const string RevisionTag = "$Revision:   1.20.1.0  $";
        internal const string CharacterSetName = "CharacterSetName";

        /// <summary>
        /// Indexed by a nibble from 0 to 15, so every hex helper here emits uppercase digits.
        /// </summary>
        private static readonly char[] HexDigits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

        private static bool IsText(string value, string first, string second)
        {
            return StringComparer.InvariantCultureIgnoreCase.Equals(value, first) || StringComparer.InvariantCultureIgnoreCase.Equals(value, second);
        }

        /// <summary>
        /// Strings are matched case-insensitively against true/yes and false/no, first as given and
        /// then trimmed, so " Yes " yields true; any other string goes to bool.Parse, which throws
        /// FormatException when it cannot read it. Other values convert through IConvertible, and a
        /// value that cannot convert surfaces as Errors.InvalidConversion; a null value is not a
        /// string and reaches the interface call, which throws NullReferenceException.
        /// </summary>
        internal static bool ToBoolean2(object value)
        {
            string text = value as string;
            if (text != null)
            {
                if (IsText(text, "true", "yes"))
                    return true;
                if (IsText(text, "false", "no"))
                    return false;

                string trimmed = text.Trim();
                if (IsText(trimmed, "true", "yes"))
                    return true;
                if (IsText(trimmed, "false", "no"))
                    return false;

                return bool.Parse(text);
            }

            try
            {
                return ((IConvertible)value).ToBoolean(null);
            }
            catch (InvalidCastException)
            {
                throw Errors.InvalidConversion();
            }
        }

        /// <summary>
        /// Only InvalidCastException is translated; a FormatException or OverflowException from the
        /// conversion itself, such as for a string that is not a number, passes through unchanged.
        /// </summary>
        internal static int ToInt(object value)
        {
            try
            {
                return ((IConvertible)value).ToInt32(null);
            }
            catch (InvalidCastException)
            {
                throw Errors.InvalidConversion();
            }
        }

        /// <summary>
        /// The null format provider means the current culture shapes the text produced for numbers
        /// and dates.
        /// </summary>
        internal static string ConvertToText(object value)
        {
            try
            {
                return ((IConvertible)value).ToString(null);
            }
            catch (InvalidCastException)
            {
                throw Errors.InvalidConversion();
            }
        }

        /// <summary>
        /// Builds an empty table with the standard SchemaTableColumn columns plus CharacterSetName,
        /// in a fixed order; capacity only presizes the row storage.
        /// </summary>
        internal static DataTable CreateSchemaTable(int capacity)
        {
            DataTable schemaTable = new DataTable("SchemaTable");
            // The invariant locale keeps sorting and string comparison in the table independent of
            // the current culture.
            schemaTable.Locale = CultureInfo.InvariantCulture;
            schemaTable.MinimumCapacity = capacity;

            DataColumn columnName = new DataColumn(SchemaTableColumn.ColumnName, typeof(string));
            DataColumn columnOrdinal = new DataColumn(SchemaTableColumn.ColumnOrdinal, typeof(int));
            DataColumn columnSize = new DataColumn(SchemaTableColumn.ColumnSize, typeof(int));
            DataColumn numericPrecision = new DataColumn(SchemaTableColumn.NumericPrecision, typeof(short));
            DataColumn numericScale = new DataColumn(SchemaTableColumn.NumericScale, typeof(short));
            DataColumn dataType = new DataColumn(SchemaTableColumn.DataType, typeof(Type));
            DataColumn providerType = new DataColumn(SchemaTableColumn.ProviderType, typeof(int));
            DataColumn isLong = new DataColumn(SchemaTableColumn.IsLong, typeof(bool));
            DataColumn allowDBNull = new DataColumn(SchemaTableColumn.AllowDBNull, typeof(bool));
            DataColumn isAliased = new DataColumn(SchemaTableColumn.IsAliased, typeof(bool));
            DataColumn isExpression = new DataColumn(SchemaTableColumn.IsExpression, typeof(bool));
            DataColumn isKey = new DataColumn(SchemaTableColumn.IsKey, typeof(bool));
            DataColumn isUnique = new DataColumn(SchemaTableColumn.IsUnique, typeof(bool));
            DataColumn baseSchemaName = new DataColumn(SchemaTableColumn.BaseSchemaName, typeof(string));
            DataColumn baseTableName = new DataColumn(SchemaTableColumn.BaseTableName, typeof(string));
            DataColumn baseColumnName = new DataColumn(SchemaTableColumn.BaseColumnName, typeof(string));
            DataColumn characterSetName = new DataColumn(CharacterSetName, typeof(string));

            // These defaults fill rows that leave the columns unset: no character set, ordinal 0
            // and not a long column.
            characterSetName.DefaultValue = DBNull.Value;
            columnOrdinal.DefaultValue = 0;
            isLong.DefaultValue = false;

            DataColumnCollection columns = schemaTable.Columns;
            columns.Add(columnName);
            columns.Add(columnOrdinal);
            columns.Add(columnSize);
            columns.Add(numericPrecision);
            columns.Add(numericScale);
            columns.Add(dataType);
            columns.Add(providerType);
            columns.Add(isLong);
            columns.Add(allowDBNull);
            columns.Add(isAliased);
            columns.Add(isExpression);
            columns.Add(isKey);
            columns.Add(isUnique);
            columns.Add(baseSchemaName);
            columns.Add(baseTableName);
            columns.Add(baseColumnName);
            columns.Add(characterSetName);

            // Read-only columns reject edits to rows already in the table, so callers must set
            // every value before adding a row.
            foreach (DataColumn column in columns)
            {
                column.ReadOnly = true;
            }
            return schemaTable;
        }

        /// <summary>
        /// A literal IPv4 or IPv6 address connects with a socket of its own address family; any
        /// other host string goes to the TcpClient constructor, which resolves the name and
        /// connects. Both paths connect synchronously and let a SocketException escape on failure.
        /// </summary>
        internal static TcpClient ConnectTcp(string host, int port)
        {
            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
                return new TcpClient(host, port);

            TcpClient client = new TcpClient(address.AddressFamily);
            client.Connect(address, port);
            return client;
        }

        /// <summary>
        /// Returns the first handler in the invocation list whose target instance is a
        /// DbCommandBuilder, or null; a static method handler has no target and is never matched.
        /// </summary>
        internal static Delegate FindCommandBuilderDelegate(MulticastDelegate handler)
        {
            if (handler == null)
                return null;

            foreach (Delegate entry in handler.GetInvocationList())
            {
                if (entry.Target is DbCommandBuilder)
                    return entry;
            }
            return null;
        }

        /// <summary>
        /// Renders the first count bytes as two hex digits each, high nibble first: 0xAF gives
        /// (0xAF &gt;&gt; 4) &amp; 15 = 10, which is 'A', then 0xAF &amp; 15 = 15, which is 'F'. A
        /// count beyond the array length throws IndexOutOfRangeException.
        /// </summary>
        internal static string BytesToHex(byte[] bytes, int count)
        {
            StringBuilder builder = new StringBuilder(count * 2);
            for (int i = 0; i < count; i++)
            {
                builder.Append(HexDigits[(bytes[i] >> 4) & 15]);
                builder.Append(HexDigits[bytes[i] & 15]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// With separate set, a space follows every byte including the last, so {0x01, 0xFF}
        /// becomes "01 FF "; the range from offset to offset + count must lie inside the array.
        /// </summary>
        internal static string BytesToHexRange(byte[] bytes, int offset, int count, bool separate)
        {
            int end = offset + count;
            StringBuilder builder = new StringBuilder();
            for (int i = offset; i < end; i++)
            {
                builder.Append(HexDigits[(bytes[i] >> 4) & 15]);
                builder.Append(HexDigits[bytes[i] & 15]);
                if (separate)
                    builder.Append(" ");
            }
            return builder.ToString();
        }

        internal static string ByteToHex(byte value)
        {
            return new string(new char[] { HexDigits[(value >> 4) & 15], HexDigits[value & 15] });
        }

        /// <summary>
        /// Returns -1 for an empty or all-whitespace string.
        /// </summary>
        internal static int FirstNonWhiteSpaceIndex(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (!char.IsWhiteSpace(text[i]))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns '\0' for an empty or all-whitespace string, which cannot be told apart from text
        /// whose first non-whitespace character is itself '\0'.
        /// </summary>
        internal static char FirstNonWhiteSpaceChar(string text)
        {
            foreach (char character in text)
            {
                if (!char.IsWhiteSpace(character))
                    return character;
            }
            return '\0';
        }

        /// <summary>
        /// Forward search for the first patternLength bytes of pattern, beginning at start; returns
        /// the match index or -1, and -1 at once for a non-positive length. For buffer {1, 2, 3, 2,
        /// 3}, pattern {2, 3} and start 2, index 2 fails on its first byte and index 3 matches,
        /// giving 3.
        /// </summary>
        internal static int IndexOfBytes(byte[] buffer, int start, byte[] pattern, int patternLength)
        {
            if (patternLength <= 0)
                return -1;

            // The upper bound keeps i + matched inside the buffer, since a candidate needs
            // patternLength bytes from i.
            for (int i = start; i <= buffer.Length - patternLength; i++)
            {
                if (buffer[i] != pattern[0])
                    continue;

                int matched = 1;
                while (matched < patternLength && buffer[i + matched] == pattern[matched])
                {
                    matched++;
                }
                if (matched == patternLength)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Matches on reader.ToString(), which is the full type name for a reader class that does
        /// not override ToString; several reader type names share one code, and any other text
        /// gives ErrorCode.Unknown.
        /// </summary>
        internal static ErrorCode GetReaderKind(IDataReader reader)
        {
            switch (reader.ToString())
            {
                case "DDTek.Data.Common.CsvDataReader":
                    return ErrorCode.Timeout;
                case "DDTek.Oracle.OracleDataReader":
                case "DDTek.Oracle.OracleSynchronizedDataReader":
                    return ErrorCode.Syntax;
                case "DDTek.DB2.DB2DataReader":
                    return ErrorCode.Disconnected;
                case "DDTek.Sybase.SybaseDataReader":
                    return ErrorCode.Overflow;
                case "DDTek.SQLServer.SQLServerDataReader":
                    return ErrorCode.Constraint;
                case "IBM.Data.DB2.DB2DataReader":
                    return ErrorCode.Unsupported;
                case "System.Data.SqlClient.SqlDataReader":
                    return ErrorCode.Duplicate;
                case "Oracle.DataAccess.OracleDataReader":
                case "Oracle.DataAccess.Client.OracleDataReader":
                    return ErrorCode.Invalid;
                case "CoreLab.Oracle.OracleDataReader":
                case "CoreLab.Data.Oracle.OracleDataReader":
                case "Devart.Data.Oracle.OracleDataReader":
                case "Devart.Data.Oracle.OracleArrayDataReader":
                    return ErrorCode.Expired;
                case "Sybase.AdoNet2.AseClient.AseDataReader":
                    return ErrorCode.Stale;
                case "System.Data.OdbcDataReader":
                    return ErrorCode.Corrupt;
                case "System.Data.OleDbDataReader":
                    return ErrorCode.Locked;
                case "System.Data.OracleClient.OracleDataReader":
                    return ErrorCode.Missing;
                case "Caldevan.Data.SqlClient.PsqlDataReader":
                    return ErrorCode.Denied;
                case "DDTek.Shadow.ShadowDataReader":
                    return ErrorCode.Truncated;
                default:
                    return ErrorCode.Unknown;
            }
        }

        /// <summary>
        /// Encodes the text as UTF-16 bytes, then mixes each pair of bytes (i, i + 1) over 32
        /// rounds: each round adds delta to a byte-sized running sum, updates the first byte from a
        /// function of the second, then the second from the new first. The result goes through
        /// TextCodec.EncodeBytes; an empty string skips the loop and encodes no bytes.
        /// </summary>
        internal static string EncryptText(string text)
        {
            byte[] data = Encoding.Unicode.GetBytes(text);
            int length = data.Length;
            byte delta = 158;
            byte[] key = new byte[16]; // key placeholder

            if (length == 1)
            {
                data[0] = (byte)(data[0] ^ key[0]);
            }
            else
            {
                for (int i = 0; i < length; i += 2)
                {
                    byte sum = 0;
                    for (int round = 0; round < 32; round++)
                    {
                        sum += delta;
                        if (i + 1 == length)
                        {
                            data[i] += (byte)((data[i] << 4) + key[0] ^ data[i] + (sum ^ data[i] >> 5) + key[1]);
                            data[i] += (byte)((data[i] << 4) + key[2] ^ data[i] + sum ^ (data[i] >> 5) + key[3]);
                        }
                        else
                        {
                            data[i] += (byte)((data[i + 1] << 4) + key[0] ^ data[i + 1] + sum ^ (data[i + 1] >> 5) + key[1]);
                            data[i + 1] += (byte)((data[i] << 4) + key[2] ^ data[i] + sum ^ (data[i] >> 5) + key[3]);
                        }
                    }
                }
            }
            return TextCodec.EncodeBytes(data, 0, data.Length);
        }

        /// <summary>
        /// Reverses EncryptText: decodes the characters with TextCodec.DecodeChars, undoes the byte
        /// pairs from the last pair back to the first, and reads the result as UTF-16 text.
        /// </summary>
        internal static string DecryptText(string text)
        {
            char[] characters = text.ToCharArray();
            byte[] data = TextCodec.DecodeChars(characters, 0, characters.Length);
            int length = data.Length;
            byte delta = 158;
            byte[] key = new byte[16]; // key placeholder

            if (length == 1)
            {
                data[0] = (byte)(data[0] ^ key[0]);
            }
            else
            {
                // Starts at the even index of the last pair: for length 6, (6 - 1) / 2 * 2 = 4, so
                // pairs are undone at 4, 2 and 0.
                for (int i = (length - 1) / 2 * 2; i >= 0; i -= 2)
                {
                    // Starts where encryption ended: (byte)(158 << 5) is 5056 modulo 256, which is
                    // 192, the same as the sum after 32 byte additions of delta; each round then
                    // subtracts delta after use, mirroring the add-before-use order in
                    // EncryptText.
                    byte sum = (byte)(delta << 5);
                    for (int round = 0; round < 32; round++)
                    {
                        if (i + 1 == length)
                        {
                            data[i] -= (byte)((data[i] << 4) + key[2] ^ data[i] + sum ^ (data[i] >> 5) + key[3]);
                            data[i] -= (byte)((data[i] << 4) + key[0] ^ data[i] + sum ^ (data[i] >> 5) + key[1]);
                        }
                        else
                        {
                            // The second byte is restored first because encryption computed it
                            // from the already updated first byte.
                            data[i + 1] -= (byte)((data[i] << 4) + key[2] ^ data[i] + sum ^ (data[i] >> 5) + key[3]);
                            data[i] -= (byte)((data[i + 1] << 4) + key[0] ^ data[i + 1] + sum ^ (data[i + 1] >> 5) + key[1]);
                        }
                        sum -= delta;
                    }
                }
            }
            return Encoding.Unicode.GetString(data);
        }

        /// <summary>
        /// Joins the parts left to right with Path.Combine, where a later rooted part replaces
        /// everything before it; a null array yields null, and an empty array throws
        /// IndexOutOfRangeException when reading parts[0].
        /// </summary>
        internal static string CombinePaths(params string[] parts)
        {
            if (parts == null)
                return null;

            string path = parts[0];
            for (int i = 1; i < parts.Length; i++)
            {
                path = System.IO.Path.Combine(path, parts[i]);
            }
            return path;
        }
    }
}
