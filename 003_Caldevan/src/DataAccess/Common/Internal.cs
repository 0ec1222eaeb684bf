/*
 * Gathers static helpers and shared enums. CommonUtilities converts between SecureString, string
 * and encoded bytes, and coerces loose values to bool, int and text. It also builds a read-only
 * schema table, opens TCP clients, formats bytes as hex, and scans strings and byte arrays. It
 * classifies foreign data readers by type name, and scrambles text into a hex string (EncodeText)
 * with DecodeText running the steps backwards. The class keeps no mutable state, only the constant
 * hex table, so each helper stands alone and may be called in any order. The other namespaces
 * declare enums and a struct that overlays a long and a double.
 */
using Microsoft.Win32;
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Globalization;

namespace DataAccess.Common
{
    internal static class CommonUtilities
    {
        internal const string revision = "$Revision$";
        /// <summary>
        /// Name of the extra, non-standard column that CreateSchemaTable appends after the
        /// SchemaTableColumn ones.
        /// </summary>
        internal const string CharacterSetNameColumn = "CharacterSetName";

        /// <summary>
        /// Upper-case digits indexed by a 4-bit value, so a byte prints as HexDigits[b &gt;&gt; 4]
        /// then HexDigits[b &amp; 0xf]; 0x3C gives "3C".
        /// </summary>
        static private readonly char[]  HexDigits = new char[] {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};
        /// <summary>
        /// Copies the secret into an unmanaged Unicode buffer and builds a managed string from it,
        /// then zeroes and frees that buffer in finally. The plain copy therefore lives only in the
        /// returned string. Null gives null.
        /// </summary>
        internal static string SecureStringToString(SecureString value)
        {
            if (value == null)
                return null;

            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        /// <summary>
        /// Uses the code page of the given encoding, or code page 0, which Encoding.GetEncoding
        /// maps to the platform default, when none is given. Only the code page is kept, because
        /// the encoding object is fetched again by number. Characters are read straight from an
        /// unmanaged BSTR copy into an unmanaged buffer sized for the worst case.
        /// </summary>
        internal static unsafe Byte[] SecureStringToBytes(SecureString value, Encoding encoder = null)
        {
            var codePage = encoder != null ? encoder.CodePage : 0;
            encoder = Encoding.GetEncoding(codePage);

            var maxByteCount = encoder.GetMaxByteCount(value.Length);
            var unmanagedAddress = Marshal.AllocHGlobal(maxByteCount);
            var unmanagedUnicodeAddress = Marshal.SecureStringToBSTR(value);

            try
            {
                char* unmanagedUnicodeCharAddress = (char*)unmanagedUnicodeAddress.ToPointer();
                byte* unmanagedAnsiCharAddress = (byte*)unmanagedAddress.ToPointer();

                // GetBytes returns the count actually written, at most maxByteCount, and only that
                // many bytes are copied into the right-sized managed array.
                int ansiBytesBuilt = encoder.GetBytes(unmanagedUnicodeCharAddress, value.Length, unmanagedAnsiCharAddress, maxByteCount);
                byte[] result = new byte[ansiBytesBuilt];
                for (int i = 0; i < ansiBytesBuilt; i++)
                {
                    result[i] = *unmanagedAnsiCharAddress;
                    unmanagedAnsiCharAddress++;
                }

                return (result);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Both unmanaged copies are released whether encoding succeeded or threw; the BSTR
                // holding the characters is zeroed first.
                Marshal.FreeHGlobal(unmanagedAddress);
                Marshal.ZeroFreeBSTR(unmanagedUnicodeAddress);
            }
        }
        /// <summary>
        /// Copies the characters from the pinned string into a new SecureString and makes it
        /// read-only, so callers cannot append or change it. Null or empty text gives null, not an
        /// empty SecureString.
        /// </summary>
        public unsafe static SecureString ToSecureString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            else
            {
                fixed (char* pvalue = value)
                {
                    SecureString result = new SecureString(pvalue, value.Length);
                    result.MakeReadOnly();
                    return result;
                }
            }
        }

        /// <summary>
        /// Strings are compared case-insensitively with "True"/"yes" and "False"/"no", first as
        /// given and then trimmed, so " YES " is true. Any other string reaches bool.Parse, which
        /// throws FormatException. Other values go through IConvertible, so 5 gives true and 0
        /// false. A DateTime, or a type that is not IConvertible, raises InvalidCastException,
        /// which becomes the exception from ErrorFactory.ar.
        /// </summary>
        internal static bool ToBoolean2(object value)
        {
            bool result;
            string lvalue = value as string;
            if (null != lvalue)
            {
                if (StringComparer.InvariantCultureIgnoreCase.Equals(lvalue, bool.TrueString) || StringComparer.InvariantCultureIgnoreCase.Equals(lvalue, "yes"))
                    return true;

                if (StringComparer.InvariantCultureIgnoreCase.Equals(lvalue, bool.FalseString) || StringComparer.InvariantCultureIgnoreCase.Equals(lvalue, "no"))
                    return false;

                // The trimmed retry handles padding such as "no\t" that the exact comparisons
                // above miss.
                string trimmedValue = lvalue.Trim();
                if (StringComparer.InvariantCultureIgnoreCase.Equals(trimmedValue, bool.TrueString) || StringComparer.InvariantCultureIgnoreCase.Equals(trimmedValue, "yes"))
                    return true;

                if (StringComparer.InvariantCultureIgnoreCase.Equals(trimmedValue, bool.FalseString) || StringComparer.InvariantCultureIgnoreCase.Equals(trimmedValue, "no"))
                    return false;

                return bool.Parse(lvalue);
            }
            else
            {
                try
                {
                    result = ((IConvertible)value).ToBoolean(null);
                }
                catch (InvalidCastException)
                {
                    throw ErrorFactory.ar();
                }
            }
            return result;
        }

        /// <summary>
        /// Converts through IConvertible with the current culture. A double rounds to nearest with
        /// ties to even, so 3.7 gives 4 and 2.5 gives 2, and "42" is parsed. Only
        /// InvalidCastException is mapped to ErrorFactory.ar; OverflowException and FormatException
        /// pass through.
        /// </summary>
        internal static int ToInt322(object value)
        {
            int result;
            try
            {
                result = ((IConvertible)value).ToInt32(null);
            }
            catch (InvalidCastException)
            {
                throw ErrorFactory.ar();
            }
            return result;
        }

        /// <summary>
        /// A null provider means numbers and dates format with the current culture, so 1.5 prints
        /// as "1,5" under a decimal-comma culture. A non-IConvertible value leads to the
        /// ErrorFactory.ar exception.
        /// </summary>
        internal static string ToText(object value)
        {
            string result;
            try
            {
                result = ((IConvertible)value).ToString(null);
            }
            catch (InvalidCastException)
            {
                throw ErrorFactory.ar();
            }
            return result;
        }

       #region PSQL
        /// <summary>
        /// Builds an empty table of seventeen typed columns named by SchemaTableColumn, ending with
        /// CharacterSetName. hintSize only pre-sizes row storage and is not a row limit.
        /// </summary>
        internal static DataTable CreateSchemaTable(int hintSize)
        {
            DataTable   schemaTable = new DataTable("SchemaTable");

                        // The invariant locale keeps string comparison in the table independent of
                        // the user's culture.
                        schemaTable.Locale          = CultureInfo.InvariantCulture;
                        schemaTable.MinimumCapacity = hintSize;

            DataColumn  ColumnName          = new DataColumn(SchemaTableColumn.ColumnName          , typeof(String));
            DataColumn  ColumnOrdinal       = new DataColumn(SchemaTableColumn.ColumnOrdinal       , typeof(Int32));
            DataColumn  ColumnSize          = new DataColumn(SchemaTableColumn.ColumnSize          , typeof(Int32));
            DataColumn  NumericPrecision    = new DataColumn(SchemaTableColumn.NumericPrecision    , typeof(Int16));
            DataColumn  NumericScale        = new DataColumn(SchemaTableColumn.NumericScale        , typeof(Int16));

            DataColumn  DataType            = new DataColumn(SchemaTableColumn.DataType            , typeof(Type));
            DataColumn  ProviderType        = new DataColumn(SchemaTableColumn.ProviderType        , typeof(Int32));
            DataColumn  IsLong              = new DataColumn(SchemaTableColumn.IsLong              , typeof(Boolean));

            DataColumn  AllowDBNull         = new DataColumn(SchemaTableColumn.AllowDBNull         , typeof(Boolean));
            DataColumn  IsAliased           = new DataColumn(SchemaTableColumn.IsAliased           , typeof(Boolean));
            DataColumn  IsExpression        = new DataColumn(SchemaTableColumn.IsExpression        , typeof(Boolean));
            DataColumn  IsKey               = new DataColumn(SchemaTableColumn.IsKey               , typeof(Boolean));
            DataColumn  IsUnique            = new DataColumn(SchemaTableColumn.IsUnique            , typeof(Boolean));

            DataColumn  BaseSchemaName      = new DataColumn(SchemaTableColumn.BaseSchemaName      , typeof(String));
            DataColumn  BaseTableName       = new DataColumn(SchemaTableColumn.BaseTableName       , typeof(String));
            DataColumn  BaseColumnName      = new DataColumn(SchemaTableColumn.BaseColumnName      , typeof(String));
            DataColumn  CharacterSetName    = new DataColumn(CommonUtilities.CharacterSetNameColumn, typeof(String));

            // A new row starts with DBNull, 0 and false in these three columns when the caller
            // leaves them unset.
            CharacterSetName.DefaultValue   = DBNull.Value;
            ColumnOrdinal.DefaultValue      = 0;
            IsLong.DefaultValue             = false;


            // Columns are added in this order, so their ordinals are fixed and code reading the
            // table by index depends on it.
            DataColumnCollection    columns = schemaTable.Columns;
                                    columns.Add(ColumnName);
                                    columns.Add(ColumnOrdinal);
                                    columns.Add(ColumnSize);
                                    columns.Add(NumericPrecision);
                                    columns.Add(NumericScale);
                                    columns.Add(DataType);
                                    columns.Add(ProviderType);
                                    columns.Add(IsLong);
                                    columns.Add(AllowDBNull);
                                    columns.Add(IsAliased);
                                    columns.Add(IsExpression);
                                    columns.Add(IsKey);
                                    columns.Add(IsUnique);
                                    columns.Add(BaseSchemaName);
                                    columns.Add(BaseTableName);
                                    columns.Add(BaseColumnName);
                                    columns.Add(CharacterSetName);

            // Making every column read-only still allows setting values on a new row before
            // Rows.Add. Changing a row already in the table throws ReadOnlyException, so each row
            // must be filled before it is added.
            for (int i = 0; i < columns.Count; i++)
            {
                columns[i].ReadOnly = true;
            }
            return schemaTable;
        }

        /// <summary>
        /// Returns a client already connected. A literal such as "::1" is parsed and the socket is
        /// created for that address family, so IPv6 literals work. Other text goes to the TcpClient
        /// constructor, which resolves the name and connects, raising SocketException on failure.
        /// </summary>
        internal static TcpClient OpenTcpClient(String hostname, int portNumber)
        {
            IPAddress ipAddress = null;
            if (IPAddress.TryParse(hostname, out ipAddress))
            {
                // Avoid DNS lookups when a string representation for the IP address was given.
                TcpClient client = new TcpClient(ipAddress.AddressFamily);
                client.Connect(ipAddress, portNumber);
                return client;
            }
            else
            {
                return new TcpClient(hostname, portNumber);
            }
        }

        /// <summary>
        /// Returns the delegate in the invocation list whose target is a DbCommandBuilder.
        /// </summary>
        /// <param name="isNullDelegate">Delegate whose invocation list is searched</param>
        /// <returns>The matching delegate, or null if there is none</returns>
        internal static Delegate FindDbCommandBuilderDelegate(MulticastDelegate isNullDelegate)
        {
            if (null != isNullDelegate)
            {
                Delegate[] invocationList = isNullDelegate.GetInvocationList();
                for (int i = 0; i < invocationList.Length; i++)
                {
                    // The is test also matches subclasses, and only the first match is returned.
                    // Delegates bound to static methods have a null Target and never match.
                    if (invocationList[i].Target is DbCommandBuilder)
                    {
                        return invocationList[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the first length bytes as two digits each with no separator, so {0x0A, 0xFF} with
        /// length 2 gives "0AFF". length must not exceed bytes.Length.
        /// </summary>
        internal static string BytesToHex(byte[] bytes, int length)
        {
            StringBuilder s = new StringBuilder(length * 2);
            for (int i = 0; i < length; i++)
            {
                s.Append(HexDigits[(bytes[i] >> 4) & 0xf]);
                s.Append(HexDigits[bytes[i] & 0xf]);
            }
            return s.ToString();
        }

        // Output a byte array as a hex string.
        // Input
        //  byte[] bytes        - input array of bytes
        //  int    offset       - offset to start from
        //  int    length       - number of bytes to output
        //  bool   addBlanks    - if true will put a blank after every byte
        internal static string BytesToSpacedHex(byte[] bytes, int offset, int length, bool addBlanks)
        {
            // byteEnd is exclusive, so offset 1 and length 2 print bytes 1 and 2. With blanks, a
            // space follows every byte including the last: {0x01, 0x2B} gives "01 2B ".
            int             byteEnd = offset + length;
            StringBuilder   s       = new StringBuilder();
            for (int i = offset; i < byteEnd; i++)
            {
                s.Append(HexDigits[(bytes[i] >> 4) & 0xf]);
                s.Append(HexDigits[bytes[i] & 0xf]);
                if (addBlanks)
                {
                    s.Append(" ");
                }
            }
            return s.ToString();
        }

        /// <summary>
        /// Keeps the leading zero, so 0x07 gives "07".
        /// </summary>
        internal static string ByteToHex(byte bytes)
        {
            char[] ch = new char[2] {HexDigits[(bytes >> 4) & 0xf], HexDigits[bytes & 0xf]};
            return new string(ch);
        }

        // Find the 1st non white space in a string
        // Input
        //  string  s   - input string
        // Output
        //  int         - the index to the 1st non white space in a string, -1 if input is all white space
        internal static int IndexOfNonWhitespace(string s)
        {
            // Char.IsWhiteSpace counts tabs and line breaks too, so "\t\n x" gives 3; empty input
            // gives -1.
            for (int l = 0; l < s.Length; l++)
                if (!Char.IsWhiteSpace(s[l])) return l;
            return -1;
        }

        // Return the 1st non white character in a string
        // Input
        //  string  s   - the string to check
        // Output
        //  char        - The 1st character non white space or '\0' if all white space
        internal static char FirstNonWhitespaceChar(string s)
        {
            // Returns the character, not its index, so "  SELECT" gives 'S'. Empty input also
            // gives '\0'.
            for (int l = 0; l < s.Length; l++)
            {
                char ch = s[l];
                if (!Char.IsWhiteSpace(ch)) return ch;
            }
            return '\0';
        }

        // Search for the 1st occurance of a byte array in another byte array
        // Input
        //  byte[] s            - the bytes to search
        //  int    startIndex   - index to start the search
        //  byte[] find         - the bytes to search for
        //  int    findLength   - number of bytes in the array to search for
        // Output
        //  int                 - index to the 1st occurance or -1 if not found
        internal static int IndexOfBytes(byte[] s, int startIndex, byte[] find, int findLength)
        {
            // A zero or negative findLength matches nothing, and only the first findLength bytes
            // of find are used. The outer bound s.Length - findLength keeps the inner comparison
            // inside s, and if find is longer than what remains, the result is -1. Example: s =
            // {1, 2, 3, 2, 3}, find = {2, 3}, findLength 2, startIndex 2 tries positions 2 and 3
            // and returns 3.
            if (findLength <= 0)
                return -1;
            for (int looper = startIndex; looper <= s.Length - findLength; looper++)
            {
                if (s[looper] == find[0])
                {
                    bool matched = true;
                    int subLoop = 1;
                    // Compares the remaining bytes one by one and stops at the first difference.
                    while (matched && subLoop < findLength)
                    {
                        if (s[looper + subLoop] == find[subLoop])
                            subLoop++;
                        else
                            matched = false;
                    }
                    if (matched)
                        return looper;
                }
            }
            return -1;
        }

        // Classify a data reader by its type name
        // Input
        //  IDataReader reader - the reader to classify
        // Output
        //  the matching reader type, or Default if unrecognised
        internal static DataReaderType GetDataReaderType(System.Data.IDataReader reader)
        {
            DataReaderType retype;
            // ToString gives the full type name only when the reader does not override it. An
            // overridden ToString, or any unlisted name, falls back to Default. Several case
            // labels share one result.
            string typename = reader.ToString();

            switch (typename)
            {
                default:
                    retype = DataReaderType.Default;
                    break;

                case "IBM.Data.DB2.DB2DataReader":
                    retype = DataReaderType.IbmDb2;
                    break;

                case "DDTek.DB2.DB2DataReader":
                    retype = DataReaderType.DdtekDb2;
                    break;
                case "Sybase.AdoNet2.AseClient.AseDataReader":
                    retype = DataReaderType.AseClient;
                    break;
                case "DDTek.Sybase.SybaseDataReader":
                    retype = DataReaderType.DdtekSybase;
                    break;
                case "DDTek.Shadow.ShadowDataReader":
                    retype = DataReaderType.DdtekShadow;
                    break;
                case "DDTek.Data.Common.CsvDataReader":
                    retype = DataReaderType.Csv;
                    break;

                case "DDTek.Oracle.OracleDataReader":
                case "DDTek.Oracle.OracleSynchronizedDataReader":
                    retype = DataReaderType.DdtekOracle;
                    break;
                case "System.Data.OracleClient.OracleDataReader":
                    retype = DataReaderType.OracleClient;
                    break;
                case "Oracle.DataAccess.OracleDataReader":
                case "Oracle.DataAccess.Client.OracleDataReader":
                    retype = DataReaderType.OracleDataAccess;
                    break;
                case "CoreLab.Oracle.OracleDataReader":
                case "CoreLab.Data.Oracle.OracleDataReader":
                case "Devart.Data.Oracle.OracleDataReader":
                case "Devart.Data.Oracle.OracleArrayDataReader":
                    retype = DataReaderType.DevartOracle;
                    break;

                case "DDTek.SQLServer.SQLServerDataReader":
                    retype = DataReaderType.DdtekSqlServer;
                    break;
                case "System.Data.SqlClient.SqlDataReader":
                    retype = DataReaderType.SqlClient;
                    break;
                case "Caldevan.Data.SqlClient.PsqlDataReader":
                    retype = DataReaderType.PsqlDataReader;
                    break;
                case "System.Data.OdbcDataReader":
                    retype = DataReaderType.Odbc;
                    break;
                case "System.Data.OleDbDataReader":
                    retype = DataReaderType.OleDb;
                    break;
            }
            return retype;
        }

        /// <summary>
        /// Encrypts a string by performing an XOR bit operation on each of its characters.
        /// </summary>
        /// <param name="value">
        /// String to encrypt.
        /// </param>
        /// <returns>
        /// Encrypted string
        /// </returns>
        internal static string EncodeText(String value)
        {
            //Convert the string to a byte array
            byte[] bArray = Encoding.Unicode.GetBytes(value);
            // Encoding.Unicode yields two bytes per character, so the array length is even and the
            // loop works on whole pairs bArray[i], bArray[i + 1].
            int length = bArray.Length;

            // sum is a byte increased by r each round, so after a pair's 32 rounds it equals 32 ×
            // r modulo 256. That is the value (byte)(r << 5) at which DecodeText starts.
            byte r = 0x9E;
            byte[] key = new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00}; // placeholder key
            if (length != 1)
            {
                // In each round the first byte is changed from a mix of the second byte, sum and
                // key bytes, then the second byte from the new first byte. Results are cast to
                // byte and added with wrap-around, as arithmetic is unchecked by default.
                for (int i = 0; i < length; i += 2)
                {
                    byte sum = 0;
                    for (int j = 0; j < 32; j++)
                    {
                        sum += r;
                        if (i + 1 == length)
                        {
                            bArray[i] += (byte)((bArray[i] << 4) + key[0] ^ bArray[i] + (sum ^ (bArray[i] >> 5)) + key[1]);
                            bArray[i] += (byte)((bArray[i] << 4) + key[2] ^ bArray[i] + sum ^ (bArray[i] >> 5) + key[3]);
                        }
                        else
                        {
                            // With the shifts in parentheses and + binding tighter than ^, each
                            // term reads ((x << 4) + key[0]) ^ (x + sum) ^ ((x >> 5) + key[1]).
                            bArray[i] += (byte)((bArray[i + 1] << 4) + key[0] ^ bArray[i + 1] + sum ^ (bArray[i + 1] >> 5) + key[1]);
                            bArray[i + 1] += (byte)((bArray[i] << 4) + key[2] ^ bArray[i] + sum ^ (bArray[i] >> 5) + key[3]);
                        }
                    }
                }
            }
            else
            {
                bArray[0] ^= key[0];
            }

            //Convert the byte array to a string and return it
            return PrimitiveParser.BytesToHex(bArray, 0, bArray.Length);
        }

        /// <summary>
        /// Decrypts a string.
        /// </summary>
        /// <param name="value">
        /// Encrypted string.
        /// </param>
        /// <returns>
        /// Decrypted string
        /// </returns>
        internal static String DecodeText(String value)
        {
            //Convert the hex string to a byte array
            byte[] bArray = PrimitiveParser.ParseHexBytes(value.ToCharArray(), 0, value.ToCharArray().Length);
            // Walks the same pairs as EncodeText from last to first and undoes each round in
            // reverse. The restored bytes are read back as UTF-16, two per character.
            int length = bArray.Length;

            byte r = 0x9E;
            byte[] key = new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00}; // placeholder key
            if (length != 1)
            {
                // Starts at the last even index: length 6 gives (5 / 2) * 2 = 4, so pairs start at
                // 4, 2 and 0.
                for (int i = (length - 1) / 2 * 2; i >= 0; i -= 2)
                {
                    // sum begins where EncodeText ended and drops by r after each round, so rounds
                    // replay from last to first.
                    byte sum = (byte)(r << 5);
                    for (int j = 0; j < 32; j++)
                    {
                        if (i + 1 == length)
                        {
                            bArray[i] -= (byte)((bArray[i] << 4) + key[2] ^ bArray[i] + sum ^ (bArray[i] >> 5) + key[3]);
                            bArray[i] -= (byte)((bArray[i] << 4) + key[0] ^ bArray[i] + sum ^ (bArray[i] >> 5) + key[1]);
                        }
                        else
                        {
                            // The second byte is restored first, because EncodeText changed it
                            // last and from the already-changed first byte. The first byte is then
                            // restored from the restored second byte.
                            bArray[i + 1] -= (byte)((bArray[i] << 4) + key[2] ^ bArray[i] + sum ^ (bArray[i] >> 5) + key[3]);
                            bArray[i] -= (byte)((bArray[i + 1] << 4) + key[0] ^ bArray[i + 1] + sum ^ (bArray[i + 1] >> 5) + key[1]);
                        }
                        sum -= r;
                    }
                }
            }
            else
            {
                bArray[0] ^= key[0];
            }

            //convert the byte array(in a string format) into a string and return it
            return Encoding.Unicode.GetString(bArray);
        }

        // Combines a set of directories.
        // This method should simulate the Path.Combine method in .Net 4.0 & above.
        // Input
        //  varied sets of path parts to add together, ending in a long string
        // Output
        //  a path string
        internal static string CombinePaths(params string[] paths)
        {
            // Folds the parts left to right with Path.Combine, so ("a", "b", "c") gives "a\b\c" on
            // Windows. As with Path.Combine, a rooted later part discards what came before. A null
            // array gives null, and at least one part is expected.
            if (paths == null)
            {
                return null;
            }
            else
            {
                var data = paths[0];

                for (int i = 1; i < paths.Length; i++)
                {
                    data = Path.Combine(data, paths[i]);
                }
                return data;
            }
        }
        /// <summary>
        /// Zeroes every element in place, so the caller's array no longer holds the data. Assigning
        /// null changes only the local parameter, and the caller keeps its now-zeroed array. Null
        /// is ignored.
        /// </summary>
        internal static void ClearBytes(byte[] array)
        {
            if (array != null)
            {
                System.Array.Clear(array, 0, array.Length);
                array = null;
            }
        }

        /// <summary>
        /// Round-trips through a plain managed string upper-cased with current-culture rules and
        /// returns a new read-only SecureString; empty input comes back as null via ToSecureString.
        /// </summary>
        internal static SecureString ToUpperSecureString(SecureString app)
        {
            return ToSecureString(SecureStringToString(app).ToUpper());
        }
        #endregion

        /// <summary>
        /// True for null, empty or all-whitespace text, so "  \r\n" is blank and " ;" is not.
        /// </summary>
        public static bool IsBlank(string commandText)
        {
            if ((commandText == null))
            {
                return true;
            }

            for (int i = 0; i < commandText.Length; i++)
            {
                if (!Char.IsWhiteSpace(commandText[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// ("x", true, false) gives " x" and ("x", true, true) gives " x ".
        /// </summary>
        public static string WrapWithSpaces(string null_corrected_parameter, bool addSpaceForInsert, bool addSpaceForConcat)
        {
            // String.Format is too slow
            return ((addSpaceForInsert ? " " : string.Empty) + null_corrected_parameter + (addSpaceForConcat ? " " : string.Empty));
        }
    }
}

namespace DataAccess.Common
{
    /// <summary>
    /// Common Ansi/Unicode mode enum use for Parameter
    /// </summary>
    public enum CommonParameterMode
    {
        /// <summary>
        /// ANSI is 0, so an unset mode reads as ANSI.
        /// </summary>
        ANSI = 0,
        NativeByOrdinal = 1,
        NativeByName = 2
    };

    internal enum ValueKind
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
        Fifth = 4,
        Sixth = 5
    }

    internal enum SortOrder
    {
        Ascending = 0,
        Descending = 1,
        Unsorted = 2
    }

    /// <summary>
    /// Type of data reader
    /// </summary>
    internal enum DataReaderType
    {
        /// <summary>
        /// Values are implicit from Default = 0, so inserting a member shifts every later value.
        /// </summary>
        Default,
        Csv,
        DdtekDb2,
        DdtekOracle,
        DdtekSqlServer,
        DdtekSybase,
        DdtekShadow,
        PsqlDataReader,
        OracleClient,
        SqlClient,
        OleDb,
        Odbc,
        DevartOracle,
        OracleDataAccess,
        IbmDb2,
        AseClient,
        Reserved16,
        Reserved17,
    };

    internal enum ExportFormat
    {
        Plain = 0,
        Quoted = 1,
        Escaped = 2,
        Binary = 3
    }

    internal enum ImportFormat
    {
        Standard = 0,
        Extended = 1,
        Compact = 2,
        Verbose = 3
    }

    [Flags]
    internal enum ValidationFlags
    {
        Required = 0x01,
        Numeric = 0x02,
        Range = 0x04,
        Length = 0x08,
        Pattern = 0x10,
        Unique = 0x20,
        Nullable = 0x40,
        Strict = 0x80,
        /// <summary>
        /// AllChecks equals Strict, so the two cannot be told apart at run time. Everything is -1,
        /// all bits set, so it contains every flag.
        /// </summary>
        AllChecks = 0x80,
        Everything = -1
    }

    internal enum ReaderTracker
    {
        ExplicitOnly,
        Auto,
    }

    internal enum RetryPolicy
    {
        Never = 0,
        Once = 1,
        Always = 2
    }

    internal enum BufferMode
    {
        Unbuffered = 0,
        Small = 1,
        Medium = 2,
        Large = 3,
        Huge = 4,
        Adaptive = 5
    }

    internal enum PoolSizeBehaviors
    {
        HardCap,
        SoftCap
    };

    /// <summary>
    /// Structure used to cast back and forth between bit containers
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct NumericBits
    {
        /// <summary>
        /// Both fields start at byte 0 and share the same 8 bytes. Writing FloatValue = 1.0 and
        /// reading IntegerValue gives 0x3FF0000000000000, the IEEE 754 bit pattern, with no numeric
        /// conversion.
        /// </summary>
        [FieldOffset(0)] internal long IntegerValue;
        [FieldOffset(0)] internal double FloatValue;
    }
}

namespace Sql.Parser
{
    /// <summary>
    /// Token/Classification type.
    /// </summary>
    internal enum TokenType
    {
        /// <summary>
        /// EndOfInput is 0, so a default-initialised TokenType reads as end of input.
        /// </summary>
        EndOfInput = 0,
        Identifier = 1,
        Number = 2,
        Symbol = 3,
        Keyword = 4
    };
}

namespace MiviTra.License
{
    internal enum LicenseType
    {
        /// <summary>
        /// No member is 0, so default(LicenseType) is not a named value.
        /// </summary>
        Trial = 1,
        Standard = 2,
        Professional = 3,
        Enterprise = 4,
        Site = 5,
        Volume = 6,
        Evaluation = 7,
        Developer = 8,
        Unlimited = 999
    }
}
