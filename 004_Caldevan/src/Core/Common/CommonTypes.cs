/*
 * Gathers shared pieces of a database client library: option and status enums, provider-facing
 * delegates and interfaces, a hash helper, and CommonHelpers, a stateless static utility class.
 * CommonHelpers moves secrets between SecureString, string and bytes, and coerces option values to
 * bool, int and string. It also builds the schema DataTable for readers, opens TCP connections,
 * and formats and searches bytes. It classifies data readers by their ToString text and scrambles
 * option text into Base64 through CommonEncoding, which DecryptText reverses. The only shared
 * state is the read-only HexDigits table used by the hex formatters.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace Core.Common {
/// <summary>
/// Chooses whether statements are cached only when asked for explicitly or automatically.
/// </summary>
internal enum CommonStatementCacheMode {
    ExplicitOnly,
    Auto
}

/// <summary>
/// Bit flags that combine with |; a caller tests a single option with a bitwise &amp; against the
/// combined value.
/// </summary>
[Flags]
internal enum CommonSchemaOptions {
    ShowDescriptions                        = 0x00000001,
    IncludeSynonyms                         = 0x00000002,
    ShowColumnDefaults                      = 0x00000004,
    ShowParameterDefaults                   = 0x00000008,
    FixParameterDirections                  = 0x00000010,
    ShowProcedureDefinitions                = 0x00000020,
    ShowViewDefinitions                     = 0x00000040,
    /// <summary>
    /// These two names share the value 0x80, so they are the same bit and setting either one sets
    /// both.
    /// </summary>
    ShowObjectsIgnoringPermissions          = 0x00000080,
    IgnoreUserPermissions                   = 0x00000080,
    /// <summary>
    /// Sets all 32 bits, so it also switches on any flag added later; unchecked is needed because
    /// 0xffffffff does not fit in a signed int.
    /// </summary>
    ShowAll                                 = unchecked ((int) 0xffffffff)
}

/// <summary>
/// Orders in which an idle pooled connection can be picked for reuse.
/// </summary>
internal enum CommonConnectionPoolBehavior {
    Fifo,
    LeastRecentlyUsed,
    Lifo,
    MostRecentlyUsed,
    MostFrequentlyUsed,
    LeastFrequentlyUsed
}

/// <summary>
/// Sets whether the maximum pool size is a hard limit or a soft one.
/// </summary>
internal enum CommonMaxPoolSizeBehavior {
    HardCap,
    SoftCap
}

public enum CommonParameterMode {
    ANSI,
    NativeByOrdinal,
    NativeByName
}

internal enum CommonBulkLoadProtocol {
    Auto,
    Bulk,
    Standard
}

/// <summary>
/// Holds stateless static helpers; none of these methods keeps data between calls.
/// </summary>
internal static class CommonHelpers {

    internal const string RevisionMarker = "$Revision$";
    internal const string CharacterSetNameColumn = "CharacterSetName";
    
    /// <summary>
    /// Null input returns null. The secret is copied into unmanaged memory to read it, and the
    /// finally block zeroes and frees that copy even if reading fails. The managed string that is
    /// returned stays in memory until the garbage collector reclaims it.
    /// </summary>
    internal static string SecureStringToString(SecureString value) {
        if (value == null) {
            return null;
        }

        IntPtr bstr = IntPtr.Zero;

        try {
            bstr = Marshal.SecureStringToGlobalAllocUnicode (value);
            return Marshal.PtrToStringUni(bstr);
        } finally {
            Marshal.ZeroFreeGlobalAllocUnicode (bstr);
        }        
    }

    /// <summary>
    /// Converts through the encoding's code page, using the system default ANSI code page when no
    /// encoding is given. It encodes into an unmanaged buffer sized with GetMaxByteCount and copies
    /// out only the bytes actually written. Both unmanaged buffers are released in finally, and the
    /// character copy is zeroed first.
    /// </summary>
    internal unsafe static byte[] SecureStringToBytes(SecureString x, Encoding encoding = null) {              
        int codePage = (encoding != null) ? encoding.CodePage : Encoding.Default.WindowsCodePage;
        encoding = Encoding.GetEncoding (codePage);

        int bytesNeeded = encoding.GetMaxByteCount (x.Length);        
        
        IntPtr bytesBuffer = Marshal.AllocHGlobal (bytesNeeded);
        IntPtr charsBuffer = Marshal.SecureStringToBSTR (x);

        try {
            char* pChars = (char*) charsBuffer.ToPointer();
            byte* pBytes = (byte*) bytesBuffer.ToPointer();

            // amount can be smaller than bytesNeeded because the maximum count is an upper bound.
            // Only amount bytes are copied into the result.
            int amount = encoding.GetBytes (pChars, x.Length, pBytes, bytesNeeded);
            byte[] retVal = new byte[amount];

            for (int i = 0; i < amount; i++) {
                retVal[i] = *pBytes;
                pBytes++;
            }

            return retVal;
        }        
        catch (Exception ex) {
            throw ex;
        }
        finally {
            Marshal.FreeHGlobal (bytesBuffer);
            Marshal.ZeroFreeBSTR (charsBuffer);
        }
    }

    /// <summary>
    /// Null or empty input returns null rather than an empty SecureString. Pinning with fixed lets
    /// the characters be copied straight from the string.
    /// </summary>
    public unsafe static SecureString StringToSecureString(string value) {
        if (String.IsNullOrEmpty (value)) {
            return null;
        }
        
        fixed (char* chars = value) {
            SecureString ss = new SecureString (chars, value.Length);
            // Made read-only so callers cannot append to or change the secret.
            ss.MakeReadOnly ();
            return ss;
        }
    }
    
    /// <summary>
    /// Accepts "true"/"yes" and "false"/"no" in any case, first as given and then trimmed. For
    /// example, " YES " fails the first test, passes after trimming and gives true. Any other text
    /// goes to Boolean.Parse, so "1" throws a FormatException. A value that is not a string is
    /// converted through IConvertible, where an int 0 gives false.
    /// </summary>
    internal static bool ConvertToBoolean(object value) {
        bool retVal;
        string s = value as string;
        if (s != null) {
            if (StringComparer.InvariantCultureIgnoreCase.Equals(s, "true") || StringComparer.InvariantCultureIgnoreCase.Equals(s, "yes"))
                return true;
            else if (StringComparer.InvariantCultureIgnoreCase.Equals(s, "false") || StringComparer.InvariantCultureIgnoreCase.Equals(s, "no"))
                return false;

            string trimmed = s.Trim();
            
            if (StringComparer.InvariantCultureIgnoreCase.Equals(trimmed, "true") || StringComparer.InvariantCultureIgnoreCase.Equals(trimmed, "yes"))
                return true;
            else if (StringComparer.InvariantCultureIgnoreCase.Equals(trimmed, "false") || StringComparer.InvariantCultureIgnoreCase.Equals(trimmed, "no"))
                return false;

            // Parses the untrimmed string; Boolean.Parse itself ignores surrounding whitespace and
            // accepts only "True"/"False" in any case.
            return Boolean.Parse (s);
        }
        
        // A value that does not implement IConvertible fails the cast with InvalidCastException,
        // which is rethrown as the exception CommonHelper.NewArgumentException returns.
        try {
            retVal = ((IConvertible) value).ToBoolean (null);
        } catch (InvalidCastException) {
            throw CommonHelper.NewArgumentException ();
        }

        return retVal;
    }

    /// <summary>
    /// Uses IConvertible with a null format provider, so the current culture applies to any string
    /// parsing. A value that cannot be cast is reported as CommonHelper.NewArgumentException.
    /// </summary>
    internal static int ConvertToInt32(object value) {
        try {
            return ((IConvertible) value).ToInt32 (null);
        } catch (InvalidCastException) {
            throw CommonHelper.NewArgumentException ();
        }
    }
    
    internal static string ConvertToString(object value) {
        try {
            return ((IConvertible) value).ToString (null);
        } catch (InvalidCastException) {
            throw CommonHelper.NewArgumentException ();
        }
    }
    
    /// <summary>
    /// Builds an empty schema table with 17 columns in a fixed order. The order matters because
    /// callers can read the columns by index. The invariant locale keeps comparisons from depending
    /// on the machine's culture.
    /// </summary>
    internal static DataTable CreateSchemaTable(int minimumCapacity) {
        DataTable table = new DataTable("SchemaTable");

        table.Locale = CultureInfo.InvariantCulture;
        table.MinimumCapacity = minimumCapacity;

        DataColumn columnName = new DataColumn (SchemaTableColumn.ColumnName, typeof(string));
        DataColumn ordinal = new DataColumn (SchemaTableColumn.ColumnOrdinal, typeof(int));
        DataColumn size = new DataColumn (SchemaTableColumn.ColumnSize, typeof(int));

        DataColumn precision = new DataColumn (SchemaTableColumn.NumericPrecision, typeof(short));
        DataColumn scale = new DataColumn (SchemaTableColumn.NumericScale, typeof(short));

        DataColumn dataType = new DataColumn (SchemaTableColumn.DataType, typeof(Type));
        DataColumn providerType = new DataColumn (SchemaTableColumn.ProviderType, typeof(int));

        DataColumn islong = new DataColumn (SchemaTableColumn.IsLong, typeof(bool));
        DataColumn allowDBNull = new DataColumn (SchemaTableColumn.AllowDBNull, typeof(bool));

        DataColumn isAliased = new DataColumn (SchemaTableColumn.IsAliased, typeof(bool));
        DataColumn isExpression = new DataColumn (SchemaTableColumn.IsExpression, typeof(bool));
        DataColumn isKey = new DataColumn (SchemaTableColumn.IsKey, typeof(bool));
        DataColumn isUnique = new DataColumn (SchemaTableColumn.IsUnique, typeof(bool));
        DataColumn schemaName = new DataColumn (SchemaTableColumn.BaseSchemaName, typeof(string));
        DataColumn tableName = new DataColumn (SchemaTableColumn.BaseTableName, typeof(string));
        DataColumn columnName2 = new DataColumn (SchemaTableColumn.BaseColumnName, typeof(string));
        DataColumn characterSet = new DataColumn (CharacterSetNameColumn, typeof(string));
        
        // Defaults apply when a row leaves these cells unset: no character set name, ordinal 0 and
        // not long.
        characterSet.DefaultValue = DBNull.Value;
        ordinal.DefaultValue = (int) 0;
        islong.DefaultValue = false;
        
        DataColumnCollection columns = table.Columns;
        columns.Add (columnName);
        columns.Add (ordinal);
        columns.Add (size);
        columns.Add (precision);
        columns.Add (scale);
        columns.Add (dataType);
        columns.Add (providerType);
        columns.Add (islong);
        columns.Add (allowDBNull);
        columns.Add (isAliased);
        columns.Add (isExpression);
        columns.Add (isKey);
        columns.Add (isUnique);
        columns.Add (schemaName);
        columns.Add (tableName);
        columns.Add (columnName2);
        columns.Add (characterSet);
        
        // Every column is marked read-only only after all of them have been added.
        for (int i = 0; i < columns.Count; i++) {
            columns[i].ReadOnly = true;
        }
        
        return table;
    }

    /// <summary>
    /// A literal IP address connects with a client created for that address's family, so IPv6
    /// literals work too. Any other text is treated as a host name, which the TcpClient constructor
    /// resolves and connects to. Both paths return a client that is already connected or throw.
    /// </summary>
    internal static System.Net.Sockets.TcpClient ConnectTcpClient(String host, Int32 port) {
        System.Net.IPAddress address = null;

        if (System.Net.IPAddress.TryParse(host, out address) == true) {
            var client = new System.Net.Sockets.TcpClient(address.AddressFamily);
            client.Connect(address, port);
            return client;
        }
        else {
            return new System.Net.Sockets.TcpClient(host, port);
        }
    }

    /// <summary>
    /// Walks the delegate's invocation list in order and returns the first entry whose target is a
    /// DbCommandBuilder. It returns null if the delegate is null or no entry matches.
    /// </summary>
    internal static Delegate FindCommandBuilderTarget(MulticastDelegate mcd) {
        if ((null != mcd)) {
           Delegate[] array = mcd.GetInvocationList();
           for (int i = 0; i < array.Length; ++i) {
              if (array[i].Target is System.Data.Common.DbCommandBuilder) {
                 return array[i];
              }          
           }        
        }
        return null;    
    }
    //
    // Convert an array of bytes to a hex string
    //
    internal static string BytesToHex(byte[] bytes, int count) {
        // Writes two uppercase hex digits per byte for the first count bytes; for example, {0x0A,
        // 0xFF} with count 2 gives "0AFF".
        StringBuilder sb = new StringBuilder(count * 2);

        for (int i = 0; i < count; i++) {
            sb.Append(HexDigits[(bytes[i] >> 4) & 0xF]);
            sb.Append(HexDigits[bytes[i] & 0xF]);
        }

        return sb.ToString();
    }
    
    //
    // Convert an portion of array of bytes to a hex string
    //
    internal static string BytesToHexRange(byte[] array, int nStartOffset, int nCount, bool fWithBlankSpace)
    {
        // Covers nCount bytes starting at nStartOffset. With spaces on, each pair is followed by a
        // space, so {0x1F, 0x20} gives "1F 20 " with a trailing space.
        StringBuilder sb = new StringBuilder();

        for (int i = nStartOffset; i < (nStartOffset+nCount); i++)
        {
            sb.Append(HexDigits[(array[i] >> 4) & 0xF]);
            sb.Append(HexDigits[array[i] & 0xF]);
            if (fWithBlankSpace)
            {
                sb.Append(" ");
            }
        }

        return sb.ToString();
    }
    
    //
    // Convert a byte to a hex string
    //
    internal static string ByteToHex(byte b) {
        // The high nibble becomes the first character and the low nibble the second, so 0xB7 gives
        // "B7".
        char[] buffer = new char[2];
        buffer[0] = HexDigits[(b >> 4) & 0xF];
        buffer[1] = HexDigits[(b) & 0xF];
        return new string(buffer);
    }

    /// <summary>
    /// Returns -1 for an empty string or one made only of whitespace.
    /// </summary>
    internal static int IndexOfFirstNonWhitespace(string s) {
        for (int i = 0; i < s.Length; i++) {
            if (!Char.IsWhiteSpace(s[i])) {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns the character '\0' when there is no non-whitespace character, so a caller cannot
    /// tell that case apart from a string whose first such character is '\0'.
    /// </summary>
    internal static char FirstNonWhitespaceChar(string s) {
        for (int i = 0; i < s.Length; i++) {
            char ch = s[i];
            if (!Char.IsWhiteSpace(ch)) {
                return ch;
            }
        }

        return (char) 0;
    }

    /// <summary>
    /// Runs a simple scan from startPos for the first qryLen bytes of query. A candidate that would
    /// run past the end of data fails. For example, data {1,2,3,2,3} with query {2,3} and qryLen 2
    /// returns 1. Returns -1 for a non-positive qryLen or when there is no match.
    /// </summary>
    internal static int IndexOfBytes(byte[] data, int startPos, byte[] query, int qryLen) {
        if (qryLen <= 0) {
            return -1;
        }
        
        for (int i = startPos; i < data.Length; i ++) {
            if (data[i] == query[0]) {
                bool match = true;
                int j = 1;
                while (match && j < qryLen) {
                    if (i + j < data.Length && data[i+j] == query[j]) {
                        j ++;
                    }
                    else {
                        match = false;
                    }
                }
                if (match) {
                    return i;
                }
            }
        }
        return -1;
    }
    
    /// <summary>
    /// Matches the reader's ToString text exactly and case-sensitively. A reader that does not
    /// override ToString yields its full type name, so a wrapped or derived reader type falls
    /// through to Unknown. Unsupported and Generic are never returned here.
    /// </summary>
    internal static DataReaderKind GetReaderKind (IDataReader rd) {
        string fullName = rd.ToString();
        switch (fullName) {
        case "DDTek.Data.Common.CsvDataReader":
            return DataReaderKind.Csv;
        case "DDTek.DB2.DB2DataReader":
            return DataReaderKind.Db2;
        case "DDTek.Oracle.OracleDataReader":
        case "DDTek.Oracle.OracleSynchronizedDataReader":
            return DataReaderKind.Oracle;
        case "DDTek.SQLServer.SQLServerDataReader":
            return DataReaderKind.SqlServer;
        case "DDTek.Sybase.SybaseDataReader":
            return DataReaderKind.Sybase;
        case "DDTek.Shadow.ShadowDataReader":
            return DataReaderKind.Shadow;
        case "IBM.Data.DB2.DB2DataReader":
            return DataReaderKind.IbmDb2;
        case "System.Data.SqlClient.SqlDataReader":
            return DataReaderKind.SqlClient;
        case "Oracle.DataAccess.Client.OracleDataReader":
        case "Oracle.DataAccess.OracleDataReader":
            return DataReaderKind.OracleDataAccess;
        case "Devart.Data.Oracle.OracleArrayDataReader":
        case "Devart.Data.Oracle.OracleDataReader":
        case "CoreLab.Data.Oracle.OracleDataReader":
        case "CoreLab.Oracle.OracleDataReader":
            return DataReaderKind.Devart;
        case "Caldevan.Data.SqlClient.PsqlDataReader":
            return DataReaderKind.Caldevan;
        case "System.Data.OracleClient.OracleDataReader":
            return DataReaderKind.OracleClient;
        case "System.Data.OleDbDataReader":
            return DataReaderKind.OleDb;
        case "System.Data.OdbcDataReader":
            return DataReaderKind.Odbc;
        case "Sybase.AdoNet2.AseClient.AseDataReader":
            return DataReaderKind.AseClient;
        default:
            return DataReaderKind.Unknown;
        }
    }
    
    /// <summary>
    /// Encodes the text as UTF-16 bytes and mixes each two-byte pair over 32 rounds, then returns
    /// Base64. DecryptText undoes this. An empty string gives an empty Base64 string.
    /// </summary>
    internal static string EncryptText (string s) {
        byte[] val = Encoding.Unicode.GetBytes (s);
        int length = val.Length;
        byte key = (byte) 158;
        byte w;
        byte[] cryptKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        int i;
        int z;
        
        // UTF-16 output always has an even length, so for text from GetBytes this single-byte
        // branch and the odd-tail branch below do not run.
        if (length == 1) {
            val[0] = (byte) (val[0] ^ cryptKey[0]);
        }
        else {
            for (i = 0; i < length; i += 2) {
                z = 0;
                // z grows by key before each round, so round w uses (w+1) times key; DecryptText
                // starts from key shifted left by 5, which equals 32 times key, and counts down.
                for (w = 0; w < 32; w++) {
                    z += key;
                    if (i + 1 == length) {
                        val[i] += (byte) ((val[i] << 4) + cryptKey[0] ^ val[i] + (z ^ (val[i] >> 5)) + cryptKey[1]);
                        val[i] += (byte) ((val[i] << 4) + cryptKey[2] ^ val[i] + z ^ (val[i] >> 5) + cryptKey[3]);                }
                    else {
                        // + binds tighter than ^, so each line XORs three sums together. Byte
                        // arithmetic wraps modulo 256. The second byte is updated from the first
                        // byte's new value, which is why decryption has to undo the second byte
                        // first.
                        val[i] += (byte) ((val[i + 1] << 4) + cryptKey[0] ^ val[i + 1] + z ^ (val[i + 1] >> 5) + cryptKey[1]);
                        val[i+1] += (byte) ((val[i] << 4) + cryptKey[2] ^ val[i] + z ^ (val[i] >> 5) + cryptKey[3]);
                    }
                }
            }
        }

        return CommonEncoding.ToBase64 (val, 0, val.Length);
    }
    
    /// <summary>
    /// Reverses EncryptText: it decodes the Base64 through CommonEncoding, then walks the pairs
    /// from last to first and runs the rounds in reverse. Each step subtracts the amount the
    /// matching encryption step added while the other byte of the pair holds the same value it had
    /// then, so an encrypted pair returns to its original bytes.
    /// </summary>
    internal static string DecryptText (string s) {
        byte[] val = CommonEncoding.FromBase64 (s.ToCharArray(), 0, s.ToCharArray().Length);
        int length = val.Length;
        byte key = (byte) 158;
        byte w;
        byte[] cryptKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        int i;
        int z;
        
        if (length == 1) {
            val[0] = (byte) (val[0] ^ cryptKey[0]);
        }
        else {
            // Starts at the last even index. Length 6 starts at 4, and length 5 also starts at 4,
            // where the single trailing byte is handled on its own.
            for (i = ((length - 1) / 2) * 2; i >= 0; i -= 2) {
                z = (int) key << 5;
                for (w = 0; w < 32; w++) {
                    if (i + 1 == length) {
                        val[i] -= (byte) ((val[i] << 4) + cryptKey[2] ^ val[i] + z ^ (val[i] >> 5) + cryptKey[3]);
                        val[i] -= (byte) ((val[i] << 4) + cryptKey[0] ^ val[i] + z ^ (val[i] >> 5) + cryptKey[1]);
                    }
                    else { 
                        val[i + 1] -= (byte) ((val[i] << 4) + cryptKey[2] ^ val[i] + z ^ (val[i] >> 5) + cryptKey[3]);
                        val[i] -= (byte) ((val[i + 1] << 4) + cryptKey[0] ^ val[i + 1] + z ^ (val[i + 1] >> 5) + cryptKey[1]);
                    }
                    z -= key;
                }                
            }                
        }        

        // Decodes the restored bytes as UTF-16, matching the encoding used by EncryptText.
        return Encoding.Unicode.GetString (val);
    }

    /// <summary>
    /// Null returns null. Otherwise the segments are joined left to right with Path.Combine, which
    /// drops the earlier result whenever a later segment is rooted; for example, ("a", "b") gives
    /// "a\b" on Windows.
    /// </summary>
    internal static string CombinePaths (params string[] paths) {
        if (paths == null) {
           return null;
        }
        string retVal = paths[0];
        for (int i = 1; i < paths.Length; ++i) {
            retVal = Path.Combine (retVal, paths[i]);
        }
        return retVal;
    }
        
    /// <summary>
    /// Zero-fills the caller's array in place and ignores null.
    /// </summary>
    internal static void ClearBytes(byte[] toClear) {
        if (toClear != null) {
            Array.Clear(toClear, 0, toClear.Length);
            toClear = null;
        }
    }

    /// <summary>
    /// The password passes through a managed string and is upper-cased with the current culture.
    /// Because StringToSecureString maps an empty string to null, an empty password comes back as
    /// null.
    /// </summary>
    internal static SecureString ToUpperSecureString(SecureString password) {
        return StringToSecureString (SecureStringToString (password).ToUpper ());
    }

    /// <summary>
    /// Returns true for null, for empty text and for text made only of whitespace. The explicit
    /// character tests handle common whitespace before falling back to Char.IsWhiteSpace for the
    /// rest.
    /// </summary>
    public static bool IsNullOrWhitespace (string value) {            
        if (value != null) {
            for (int i = 0; i < value.Length; ++i) {
                //Inline Char.IsWhiteSpace for performance reason
                if ('\t' != value[i] && '\n' != value[i] && '\v' != value[i] && '\f' != value[i] && '\r' != value[i] && ' ' != value[i] && 0x85 != value[i] && 0xA0 != value[i] && !Char.IsWhiteSpace(value[i])) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Reads the Enabled value under the FipsAlgorithmPolicy subkey of the LSA key in HKLM. It is
    /// true only when that value is exactly 1, and false when the key or value is absent.
    /// </summary>
    internal static bool IsFipsPolicyEnabled {
        get {
            int value = 0;
            using (RegistryKey mklm = Microsoft.Win32.Registry.LocalMachine.OpenSubKey ("System\\CurrentControlSet\\Control\\Lsa", false)) {
                if (mklm != null) {
                    RegistryKey fips = mklm.OpenSubKey("FipsAlgorithmPolicy");
                    object val = (fips != null) ? fips.GetValue("Enabled") : null;
                    if (val != null) {
                        value = (int) val;
                    }
                }
            }
            return value == 1;
        }
    }

    /// <summary>
    /// Adds one space on each side that is asked for; for example, ("x", true, false) gives " x". A
    /// null value is treated as empty by string concatenation.
    /// </summary>
    public static String PadWithSpaces (String value, bool isPrefixRequired, bool isSuffixRequired) {
        return (isPrefixRequired ? " " : String.Empty) + value + (isSuffixRequired ? " " : String.Empty);
    }
    
    /// <summary>
    /// Uppercase digits indexed by nibble value 0 to 15.
    /// </summary>
    private static readonly char[] HexDigits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
}

}

/// <summary>
/// Computes a 32-bit FNV-1a hash of a string. It XORs each whole 16-bit char rather than its bytes,
/// then multiplies by the FNV prime with wrapping arithmetic. Null hashes to 0, and the empty
/// string hashes to the offset basis.
/// </summary>
internal sealed class FnvHasher {
    internal static UInt32 ComputeHash(string s)
    {
        UInt32 fnv32Hash = 0;

        if (s != null) {
            fnv32Hash = 0x811C9DC5;
            for (int i = 0; i < s.Length; i++)
            {
                unchecked
                {
                    fnv32Hash = (s[i] ^ fnv32Hash) * 0x01000193;
                }
            }
        }
        return fnv32Hash;
    }    
}    

namespace Core.Common {
internal enum ErrorSeverity
{
    Info = 0,
    Warning = 1,
    Error = 2,
}

    /// <summary>
    /// Reader categories returned by CommonHelpers.GetReaderKind.
    /// </summary>
    internal enum DataReaderKind
    {
        Unknown,
        Csv,
        Db2,
        Oracle,
        SqlServer,
        Sybase,
        Shadow,
        Caldevan,
        OracleClient,
        SqlClient,
        OleDb,
        Odbc,
        Devart,
        OracleDataAccess,
        IbmDb2,
        AseClient,
        Unsupported,
        Generic
    }

    internal enum ParseMode
    {
        Plain,
        Quoted,
        Escaped,
        Numeric
    }

    internal enum BindStyle
    {
        Input,
        Output,
        InputOutput,
        ReturnValue
    }

    internal enum SortOrder
    {
        ByName,
        ByOrdinal,
        BySize,
        ByPrecision,
        ByScale,
        ByType
    }

    /// <summary>
    /// Both fields start at offset 0 and share the same eight bytes. Writing AsDouble and then
    /// reading AsLong gives the IEEE 754 bit pattern, so 1.0 reads back as 0x3FF0000000000000.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]

    internal struct LongDoubleUnion
    {
        [FieldOffset(0)]
        internal long AsLong;

        [FieldOffset(0)]
        internal double AsDouble;
    }
}

namespace MiviTra.Parser {
internal enum TokenKind
{
    Unknown,
    Number,
    Text,
    Symbol,
    EndOfInput,
    /// <summary>
    /// None is an alias with the same value as Unknown, so comparisons and switches treat the two
    /// names as one.
    /// </summary>
    None = Unknown
} }

namespace MiviTra.License
{
internal enum LicenseState
{
    Valid,
    Expired,
    Invalid
}
}
namespace MiviTra.License
{
internal enum LicenseType
{
    Trial = 0,
    Full = 1,
    Evaluation = 2,
}
}
namespace Caldevan.Data.SqlClient.Connector
{
    /// <summary>
    /// A connection contract: Execute sends what a PacketWriter holds and returns a PacketReader,
    /// while ExecuteInto is also handed an existing reader.
    /// </summary>
    internal interface ILnaConnection { 
        void Connect();
        void Disconnect();
        bool IsConnected();
        string QuoteIdentifier(string identifier);
        PacketReader Execute(PacketWriter writer);
        PacketReader ExecuteInto(PacketWriter writer, PacketReader reader);
    }
    internal enum LnaMode
    {
        Standard,
        Fast,
        Safe
	}
	/// <summary>
	/// Statement operations addressed by column index, including fetching, reading and setting
	/// values, transaction control, prepare and cancel.
	/// </summary>
	internal interface ILnaStatement {
		void Open();
		void Close();
		bool IsOpen();
		bool IsNullAt(int index);
		bool HasValueAt(int index);
		bool HasRows();
		bool Fetch(int index, bool flag);
		void Reset();
		void Begin();
		void Commit();
		void Rollback();
		void Prepare();
		void Cancel();
		void Release();
		object GetColumnValue(int index);
		object GetValueOrDefault(int index, bool flag);
		void SetValue(int index, object value);
	}
}
namespace Caldevan.Data.SqlClient.Connector
{
    /// <summary>
    /// SendWithReply takes a DeletionSet in addition to the reader that Send takes.
    /// </summary>
    internal interface ILnaSender
    {
        void Send(PacketReader reader);
        void SendWithReply(PacketReader reader, DeletionSet deletions);
    }
}
namespace Caldevan.Data.SqlClient
{
/// <summary>
/// Only the values 0 and 2 are defined.
/// </summary>
public enum PsqlParameterStatus
{
    OK = 0,

    Null = 2
}

}
namespace Caldevan.Data.SqlClient
{
public enum PsqlRowStatus
{
    OK,
    Failed
}
}
namespace Caldevan.Data.SqlClient {
    internal enum PsqlExceptionReason {

        CALDEVAN_ENCRYPTION_ERROR              = 0x00000000,
        CALDEVAN_BAD_ISOLATION_LEVEL           = 0x00000001,
        CALDEVAN_SP_PARAMETER_COUNT_MISMATCH   = 0x00000002,
        CALDEVAN_LITERAL_FOR_INPUT_ONLY        = 0x00000003,
        CALDEVAN_NOT_CONNECTED                 = 0x00000004,
        CALDEVAN_BAD_HOST_PORT                 = 0x00000005,
        CALDEVAN_BAD_DATA_TYPE                 = 0x00000006,
        USER_CANCELED_OPERATION                 = 0x00000007,
        DTC_NOT_SUPPORTED                       = 0x00000008,
        NO_TCP_ADDRESS_FOUND                    = 0x00000009,
        CANNOT_USE_SP_WITH_ARRAY_BIND           = 0x0000000a,
        CANNOT_USE_OUT_PARMS_WITH_ARRAY_BIND    = 0x0000000b,
        OUTPUT_ARRAY_BIND_NOT_OK_WITH_INPUT     = 0x0000000c,
        OUTPUT_ARRAY_BIND_ONLY_FOR_SP           = 0x0000000d,
        BAD_SERVER_TYPE                         = 0x0000000e,

        ERR_LNA_GET_ERRORS                      = 0x0000000f,
        ERR_SQL_UNKNOWN_ERROR                   = 0x00000010,
        ERR_LNA_BAD_RESPONSE                    = 0x00000011,
        ERR_LNA_SESSION_CLOSED                  = 0x00000012,
        ERR_SQL_INVALID_PARAM_NUM               = 0x00000013,
        ERR_LNA_INVALID_DATA_TYPE               = 0x00000014,
        ERR_SQL_INVALID_DATA_TYPE               = 0x00000015,
        ERR_SQL_INCORRECT_CURSOR_TYPE           = 0x00000016,
        ERR_SQL_RESULTSET_NOT_UPDATABLE         = 0x00000017,
        ERR_SQL_INVALID_COL_NUM                 = 0x00000018,
        ERR_SQL_INVALID_BIND_SIZE               = 0x00000019,
        ERR_TXN_NOPARALLEL                      = 0x0000001a,
        CALDEVAN_BAD_PARAMETER_DIRECTION       = 0x0000001b,
        CALDEVAN_COMMAND_TEXT_NOT_SP           = 0x0000001c,
        CALDEVAN_COMMAND_TYPE_NOT_SP           = 0x0000001d,
        CALDEVAN_SP_AMBIGOUS                   = 0x0000001e,
        CALDEVAN_ROW_ERR                       = 0x0000001f,
        ERR_NOT_IMPL                            = 0x00000020

    }
}

namespace Caldevan.Data.SqlClient
{
internal enum PsqlEncryption
{
    Low,
    Medium,
    High
}

}
namespace Caldevan.Data.SqlClient
{
internal enum PsqlTimestampType
{
    DateTime,
    String
}
}
namespace Caldevan.Data.SqlClient
{
internal enum Toggle {
	Yes=1,
	No=0
}
}
namespace Caldevan.Data.SqlClient
{
internal enum IntervalKind {
	TimeSpan=0,
	DateTime=1
}
}
namespace Caldevan.Data.SqlClient
{
internal enum CursorType {
	Forward,
	Static,
	Keyset,
	Dynamic,
	Unspecified
}
}
namespace Caldevan.Data.SqlClient
{
/// <summary>
/// Handler signature for the event that reports rows copied by a bulk copy.
/// </summary>
public delegate void PsqlRowsCopiedEventHandler(
		            object sender, PsqlRowsCopiedEventArgs e);
} 
namespace Caldevan.Data.SqlClient
{
      public enum PsqlStatementCacheBehavior
      {
          Implicit,
          Cache,
          DoNotCache
      }
}
namespace Caldevan.Data.SqlClient
{
      public enum PsqlCloseBehavior
      {
			Default,
			DoNotPool
      }
}
namespace Caldevan.Data.SqlClient
{
/// <summary>
/// Auto and Nothing take the explicit values 0 and 1.
/// </summary>
internal enum PsqlPVTranslate
{
        Auto=0,
	  Nothing=1,
}
} 
namespace Caldevan.Data.SqlClient {
    /// <summary>
    /// Invalid is 0 and BFloat4 is 1, and each later member counts up by one from there, so
    /// inserting a member in the middle shifts the numbers of every member after it.
    /// </summary>
    public enum PsqlDbType
    {
            Invalid = 0,
            BFloat4 = 1,
            BFloat8,
            BigInt,
            Binary,
            Bit,
            Char,
            Currency,
            Date,
            DateTime,
            Decimal,
            Double,
            Float,
            Identity,
            Integer,
            LongVarBinary,
            LongVarChar,
            Money,
            Numeric,
            NumericSA,
            NumericSTS,
            Real,
            SmallIdentity,
            SmallInt,
            Time,
            Timestamp,
            TinyInt,
            UBigInt,
            Guid,
            UInteger,
            USmallInt,
            UTinyInt,
            VarChar,
            NChar,
            NVarChar,
            NLongVarChar,
            BigIdentity,
            Timestamp2,
            AutoTimestamp,
            NumericSTSTrailing
    }
}

namespace Caldevan.Data.SqlClient
{
internal enum PsqlEncrypt
{
    IfNeeded,
    Always,
    Never
}

/// <summary>
/// Handler signatures for the events raised after and before a row is updated.
/// </summary>
public delegate void PsqlRowUpdatedEventHandler(
		            object sender, PsqlRowUpdatedEventArgs e);

public delegate void PsqlRowUpdatingEventHandler(
		            object sender, PsqlRowUpdatingEventArgs e);

internal enum IsolationLevel2 {
	ReadUncommitted,
	ReadCommitted,
	Serializable
}
} 
 

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Flags that can be combined; Default is 0, so it means no option is set.
    /// </summary>
    [Flags] public enum PsqlBulkCopyOptions {
        Default                 = 0x00000000,
        UseInternalTransaction  = 0x00000020,
        Truncate                = 0x00000040,
    }
}


namespace Caldevan.Data.SqlClient {
public delegate void PsqlInfoMessageEventHandler (object sender, PsqlInfoMessageEventArgs e);

/// <summary>
/// Connection settings with explicit numbers from 0 to 4.
/// </summary>
internal enum ConnectionOption

{
    Host = 0,
    Port = 1,
    Database = 2,
    UserName = 3,
    Password = 4,
}
}
