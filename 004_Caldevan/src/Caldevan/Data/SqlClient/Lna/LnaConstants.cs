/*
 * Gathers the fixed numbers and strings an LNA client works with: protocol identity, version and
 * header sizes, character set names, RPC call numbers and LNA return codes. It also carries a
 * broad set of ODBC numbers: return codes, handle and attribute ids, SQL and C type codes,
 * descriptor and diagnostic fields, catalog options, GetInfo ids and the bitmasks that answer
 * them. Most members are compile-time consts. A few are static fields read at run time, and one
 * static method turns a real length into a data-at-execution marker. Besides the ASCII encoder
 * created at type load, nothing here is computed or depends on another member at run time.
 */
using System.Text;

namespace Caldevan.Data.SqlClient.Lna
{
    /// <summary>
    /// Every member is static or const, so nothing needs an instance and all access goes through
    /// the class name. Values are grouped by the ODBC or LNA area they belong to, and each group is
    /// numbered on its own, so equal numbers in different groups carry no relation to each other.
    /// </summary>
    internal class LnaConstants
    {
        #region Ported Constants

        /// <summary>
        /// ASCIIEncoding writes one byte per char, so the encoded byte count always equals the
        /// string length. Chars above U+007F encode to '?', and bytes above 0x7F decode to '?', so
        /// text such as "é" becomes the single byte 0x3F and does not round-trip. The field is
        /// static and not readonly, so an assignment anywhere replaces the encoder for every reader
        /// in the process.
        /// </summary>
        public static System.Text.Encoding LNA_STR_ENCODING = new System.Text.ASCIIEncoding();

        //
        // Various modes and options
        //
        public const int LNA_PROTO_ID = 666000666;
        public const short LNA_PROTO_VER = 0;
        public const short LNA_PROTO_SUBSYS = 0;
        public const short LNA_CLIENT_VER = 0;
        /// <summary>
        /// Two client version values exist, 0 and 1, while the server version is 1. The server
        /// value matches LNA_CLIENT_VER_RHUFF, not LNA_CLIENT_VER.
        /// </summary>
        public const short LNA_CLIENT_VER_RHUFF = 1;
        public const short LNA_SERVER_VER = 1;

        /// <summary>
        /// 255 is the largest count an unsigned byte can hold, so any length bounded by this
        /// constant fits in a single byte.
        /// </summary>
        public const int LNA_PROTO_STR_SIZE = 255;
        /// <summary>
        /// The protocol header is 16 bytes, two more than the request and response headers. The
        /// request and response headers share the size 14.
        /// </summary>
        public const int LNA_PROTO_HDR_SIZE = 16;
        public const int LNA_REQ_HDR_SIZE = 14;
        public const int LNA_RES_HDR_SIZE = 14;

        /// <summary>
        /// These are plain strings compared as text, so "1252" and "CP1252" are distinct values;
        /// anything matching a name has to accept both forms. Every numbered code page from 437 to
        /// 932 appears twice, as bare digits and with a CP prefix, while ASCII, ISO8859_1 and EUCJP
        /// each appear once.
        /// </summary>
        public const string LNA_ASCII = "ASCII";
        public const string LNA_ISO8859_1 = "ISO8859_1";
        public const string LNA_437 = "437";
        public const string LNA_CP437 = "CP437";
        public const string LNA_1252 = "1252";
        public const string LNA_CP1252 = "CP1252";
        public const string LNA_1251 = "1251";
        public const string LNA_CP1251 = "CP1251";
        public const string LNA_1253 = "1253";
        public const string LNA_CP1253 = "CP1253";
        public const string LNA_1254 = "1254";
        public const string LNA_CP1254 = "CP1254";
        public const string LNA_1255 = "1255";
        public const string LNA_CP1255 = "CP1255";
        public const string LNA_1256 = "1256";
        public const string LNA_CP1256 = "CP1256";
        public const string LNA_1257 = "1257";
        public const string LNA_CP1257 = "CP1257";
        public const string LNA_1258 = "1258";
        public const string LNA_CP1258 = "CP1258";
        public const string LNA_737 = "737";
        public const string LNA_CP737 = "CP737";
        public const string LNA_775 = "775";
        public const string LNA_CP775 = "CP775";
        public const string LNA_850 = "850";
        public const string LNA_CP850 = "CP850";
        public const string LNA_852 = "852";
        public const string LNA_CP852 = "CP852";
        public const string LNA_855 = "855";
        public const string LNA_CP855 = "CP855";
        public const string LNA_857 = "857";
        public const string LNA_CP857 = "CP857";
        public const string LNA_858 = "858";
        public const string LNA_CP858 = "CP858";
        public const string LNA_862 = "862";
        public const string LNA_CP862 = "CP862";
        public const string LNA_932 = "932";
        public const string LNA_CP932 = "CP932";
        public const string LNA_EUCJP = "EUCJP";

        public const string LNA_CODEPAGE = "CODEPAGE";

        /// <summary>
        /// 31744 is 31 × 1024, which is below the 32767 ceiling of a signed 16-bit value. Split
        /// into pieces no larger than this, 100000 bytes take four pieces: three full ones of
        /// 31744, which total 95232, and a last one of 4768.
        /// </summary>
        public const int LONGDATA_MAX_CHUNK = 31744;

        //
        // RPC calls
        //
        public const int RPC_AllocStmtSP = 1;
        public const int RPC_ArrayFetchMP = 2;
        public const int RPC_CancelAsyncMP = 3;
        public const int RPC_CancelSP = 4;
        public const int RPC_ColumnPrivilegesJP = 5;
        public const int RPC_ColumnPrivilegesSP = 6;
        public const int RPC_ColumnsJP = 7;
        public const int RPC_ColumnsSP = 8;
        public const int RPC_ConnectMP = 9;
        public const int RPC_DisconnectSP = 10;
        public const int RPC_EnumUsersXP = 11;
        public const int RPC_ErrorMP = 12;
        public const int RPC_ExecDirectMP = 13;
        public const int RPC_ExecuteMP = 14;
        public const int RPC_FetchMP = 15;
        public const int RPC_ForeignKeysJP = 16;
        public const int RPC_ForeignKeysSP = 17;
        public const int RPC_FreeStmtSP = 18;
        public const int RPC_GetConnectOptionSP = 19;
        public const int RPC_GetInfoSP = 20;
        public const int RPC_GetLongDataSP = 21;
        public const int RPC_GetStmtOptionSP = 22;
        public const int RPC_MoreResultsSP = 23;
        public const int RPC_ParamDataSP = 24;
        public const int RPC_PrepareMP = 25;
        public const int RPC_PrimaryKeysJP = 26;
        public const int RPC_PrimaryKeysSP = 27;
        public const int RPC_ProcedureColumnsJP = 28;
        public const int RPC_ProcedureColumnsSP = 29;
        public const int RPC_ProceduresJP = 30;
        public const int RPC_ProceduresSP = 31;
        public const int RPC_PutLongDataSP = 32;
        public const int RPC_SetConnectOptionMP = 33;
        public const int RPC_SetCursorNameSP = 34;
        public const int RPC_SetStmtOptionSP = 35;
        public const int RPC_ShutdownXP = 36;
        public const int RPC_SpecialColumnsJP = 37;
        public const int RPC_SpecialColumnsSP = 38;
        public const int RPC_SpecialSP = 39;
        public const int RPC_StatisticsJP = 40;
        public const int RPC_StatisticsSP = 41;
        public const int RPC_TablePrivilegesJP = 42;
        public const int RPC_TablePrivilegesSP = 43;
        public const int RPC_TablesJP = 44;
        public const int RPC_TablesSP = 45;
        public const int RPC_TransactSP = 46;
        public const int RPC_ServGetServerList = 47;
        public const int RPC_ServGetDataSources = 48;
        /// <summary>
        /// The combined execute-and-fetch calls have numbers of their own, 49 and 50, apart from
        /// the plain execute calls 13 and 14 and the fetch call 15.
        /// </summary>
        public const int RPC_ExecDirFetchMP = 49;
        public const int RPC_ExecuteFetchMP = 50;
        public const int RPC_KillConnectionsXP = 51;
        public const int RPC_SimpleConnect = 52;
        public const int RPC_EnumUsersPersistent = 53;
        public const int RPC_ShutdownPersistent = 54;
        public const int RPC_ColumnPrivilegesSP1 = 55;
        public const int RPC_ColumnsSP1 = 56;
        public const int RPC_ForeignKeysSP1 = 57;
        public const int RPC_PrimaryKeysSP1 = 58;
        public const int RPC_ProcedureColumnsSP1 = 59;
        public const int RPC_ProceduresSP1 = 60;
        public const int RPC_SpecialColumnsSP1 = 61;
        public const int RPC_StatisticsSP1 = 62;
        public const int RPC_TablePrivilegesSP1 = 63;
        public const int RPC_TablesSP1 = 64;
        public const int RPC_ConnectMP1 = 65;
        public const int RPC_ExtendedFetchMP = 66;
        public const int RPC_SetPosSP = 67;
        public const int RPC_CommCtrl = 68;
        public const int RPC_GetClientId = 69;
        public const int RPC_DrsSetData = 70;
        public const int RPC_DrsGetData = 71;
        public const int RPC_DrsInitUpdate = 72;
        public const int RPC_DrsUpdate = 73;
        public const int RPC_DrsDelete = 74;
        public const int RPC_DrsGetBookmark = 75;
        public const int RPC_LnaMoreResultsMP = 76;
        public const int RPC_PrepareJP = 77;
        public const int RPC_SetTransact = 78;
        public const int RPC_SetClientId = 79;

        //
        // Return codes
        //
        public const short LNA_Success = 0;
        public const short LNA_Warning = 1;
        public const short LNA_OverLong = 2;
        /// <summary>
        /// Unlike the three codes above, these are static fields rather than consts, so their
        /// values are read at run time. They cannot appear as case labels: a switch on a return
        /// code must compare against them with if/else, or the case fails to compile with "a
        /// constant value is expected".
        /// </summary>
        public static short LNA_NetworkError = -20;
        public static short LNA_ServerError = -19;
        public static short LNA_ClientError = -18;
        public static short LNA_InvalidHandle = -17;
        public static short LNA_NoDataFound = -16;
        public static short LNA_NeedData = -15;
        public static short LNA_StillExecuting = -14;
        public static short LNA_OutOfMemory = -13;

        //
        // ODBC constants
        //
        public const short SQL_SUCCESS = 0;
        public const short SQL_SUCCESS_WITH_INFO = 1;
        public const short SQL_STILL_EXECUTING = 2;
        public const short SQL_NEED_DATA = 99;
        public const short SQL_NO_DATA = 100;
        /// <summary>
        /// These length and indicator markers are ints, all negative, so none can be confused with
        /// a real length of zero or more. SQL_NULL_DATA shares the number -1 with SQL_ERROR, but
        /// the two differ in type, int against short, and in meaning.
        /// </summary>
        public static int SQL_DEFAULT_PARAM = -5;
        public static int SQL_IGNORE = -6;
        public static int SQL_NULL_DATA = -1;
        public static int SQL_DATA_AT_EXEC = -2;
        /// <summary>
        /// 512 is the ODBC limit on a diagnostic message length, a fixed size for message buffers.
        /// </summary>
        public const short SQL_MAX_MESSAGE_LENGTH = 512;
        public static short SQL_ERROR = -1;
        public static short SQL_INVALID_HANDLE = -2;
        /// <summary>
        /// SQL_NTS and SQL_NTSL carry the same value, -3, so code that compares a length against
        /// either one gets the same result.
        /// </summary>
        public static short SQL_NTS = -3;
        public static short SQL_NTSL = -3;
        /// <summary>
        /// These are the character widths of the ODBC literal forms. yyyy-mm-dd is 4+1+2+1+2 = 10,
        /// hh:mm:ss is 2+1+2+1+2 = 8, and the timestamp joins them with one space, 10+1+8 = 19,
        /// before any fractional seconds.
        /// </summary>
        public const short SQL_DATE_LEN = 10;
        public const short SQL_TIME_LEN = 8;
        public const short SQL_TIMESTAMP_LEN = 19;

        /// <summary>
        /// The handle kinds are numbered 1 to 4 in the order environment, connection, statement,
        /// descriptor, and no kind has the value 0.
        /// </summary>
        public const short SQL_HANDLE_ENV = 1;
        public const short SQL_HANDLE_DBC = 2;
        public const short SQL_HANDLE_STMT = 3;
        public const short SQL_HANDLE_DESC = 4;

        public const short SQL_ATTR_OUTPUT_NTS = 10001;
        public const short SQL_ATTR_AUTO_IPD = 10001;
        public const short SQL_ATTR_METADATA_ID = 10014;

        /// <summary>
        /// These negative attribute and type ids are static fields, so, like the LNA failure codes,
        /// they cannot serve as case labels. SQL_ARD_TYPE, at -99, lies well outside every SQL type
        /// code listed below.
        /// </summary>
        public static short SQL_ATTR_CURSOR_SCROLLABLE = -1;
        public static short SQL_ATTR_CURSOR_SENSITIVITY = -2;
        public static short SQL_ARD_TYPE = -99;
        /// <summary>
        /// Statement option ids run from 0 to 14 without a gap. The on/off, cursor, concurrency and
        /// similar groups that follow hold the values these options take.
        /// </summary>
        public const short SQL_QUERY_TIMEOUT = 0;
        public const short SQL_MAX_ROWS = 1;
        public const short SQL_NOSCAN = 2;
        public const short SQL_MAX_LENGTH = 3;
        public const short SQL_ASYNC_ENABLE = 4;
        public const short SQL_BIND_TYPE = 5;
        public const short SQL_CURSOR_TYPE = 6;
        public const short SQL_CONCURRENCY = 7;
        public const short SQL_KEYSET_SIZE = 8;
        public const short SQL_ROWSET_SIZE = 9;
        public const short SQL_SIMULATE_CURSOR = 10;
        public const short SQL_RETRIEVE_DATA = 11;
        public const short SQL_USE_BOOKMARKS = 12;
        public const short SQL_GET_BOOKMARK = 13;
        public const short SQL_ROW_NUMBER = 14;

        /// <summary>
        /// Each on/off pair below uses 0 for off and 1 for on. The only exception is concurrency,
        /// whose values start at 1.
        /// </summary>
        public const short SQL_NOSCAN_OFF = 0;
        public const short SQL_NOSCAN_ON = 1;

        public const short SQL_ASYNC_ENABLE_OFF = 0;
        public const short SQL_ASYNC_ENABLE_ON = 1;

        public const short SQL_BIND_BY_COLUMN = 0;

        public const short SQL_CURSOR_FORWARD_ONLY = 0;
        public const short SQL_CURSOR_KEYSET_DRIVEN = 1;
        public const short SQL_CURSOR_DYNAMIC = 2;
        public const short SQL_CURSOR_STATIC = 3;

        public const short SQL_CONCUR_READ_ONLY = 1;
        public const short SQL_CONCUR_LOCK = 2;
        public const short SQL_CONCUR_ROWVER = 3;
        public const short SQL_CONCUR_VALUES = 4;

        public const short SQL_SC_NON_UNIQUE = 0;
        public const short SQL_SC_TRY_UNIQUE = 1;
        public const short SQL_SC_UNIQUE = 2;

        public const short SQL_RD_OFF = 0;
        public const short SQL_RD_ON = 1;

        /// <summary>
        /// SQL_UB_ON and SQL_UB_FIXED are both 1, so a stored value of 1 reads as either and the
        /// two cannot be told apart.
        /// </summary>
        public const short SQL_UB_OFF = 0;
        public const short SQL_UB_ON = 1;
        public const short SQL_UB_FIXED = 1;
        public const short SQL_UB_VARIABLE = 2;

        /// <summary>
        /// The four descriptor-handle attributes run from 10010 to 10013, with SQL_ATTR_METADATA_ID
        /// next at 10014. All of them fit in a short, whose maximum is 32767.
        /// </summary>
        public const short SQL_ATTR_APP_ROW_DESC = 10010;
        public const short SQL_ATTR_APP_PARAM_DESC = 10011;
        public const short SQL_ATTR_IMP_ROW_DESC = 10012;
        public const short SQL_ATTR_IMP_PARAM_DESC = 10013;

        public const short SQL_NONSCROLLABLE = 0;
        public const short SQL_SCROLLABLE = 1;

        /// <summary>
        /// Descriptor field ids run from 1001 to 1013 without a gap. SQL_DESC_ALLOC_TYPE stands
        /// apart at 1099.
        /// </summary>
        public const short SQL_DESC_COUNT = 1001;
        public const short SQL_DESC_TYPE = 1002;
        public const short SQL_DESC_LENGTH = 1003;
        public const short SQL_DESC_OCTET_LENGTH_PTR = 1004;
        public const short SQL_DESC_PRECISION = 1005;
        public const short SQL_DESC_SCALE = 1006;
        public const short SQL_DESC_DATETIME_INTERVAL_CODE = 1007;
        public const short SQL_DESC_NULLABLE = 1008;
        public const short SQL_DESC_INDICATOR_PTR = 1009;
        public const short SQL_DESC_DATA_PTR = 1010;
        public const short SQL_DESC_NAME = 1011;
        public const short SQL_DESC_UNNAMED = 1012;
        public const short SQL_DESC_OCTET_LENGTH = 1013;
        public const short SQL_DESC_ALLOC_TYPE = 1099;

        /// <summary>
        /// Diagnostic field ids run from 1 to 12. The group below reuses the same SQL_DIAG_ prefix
        /// for values of the DYNAMIC_FUNCTION_CODE field, so the numbers overlap; for example, 7 is
        /// both SQL_DIAG_DYNAMIC_FUNCTION here and SQL_DIAG_CALL below.
        /// </summary>
        public const short SQL_DIAG_RETURNCODE = 1;
        public const short SQL_DIAG_NUMBER = 2;
        public const short SQL_DIAG_ROW_COUNT = 3;
        public const short SQL_DIAG_SQLSTATE = 4;
        public const short SQL_DIAG_NATIVE = 5;
        public const short SQL_DIAG_MESSAGE_TEXT = 6;
        public const short SQL_DIAG_DYNAMIC_FUNCTION = 7;
        public const short SQL_DIAG_CLASS_ORIGIN = 8;
        public const short SQL_DIAG_SUBCLASS_ORIGIN = 9;
        public const short SQL_DIAG_CONNECTION_NAME = 10;
        public const short SQL_DIAG_SERVER_NAME = 11;
        public const short SQL_DIAG_DYNAMIC_FUNCTION_CODE = 12;

        /// <summary>
        /// Statement kind codes are not in numeric order and have gaps. 0 means unknown, and index
        /// creation and dropping use the negatives -1 and -2, so a lookup by number needs a
        /// dictionary rather than an array.
        /// </summary>
        public const short SQL_DIAG_ALTER_DOMAIN = 3;
        public const short SQL_DIAG_ALTER_TABLE = 4;
        public const short SQL_DIAG_CALL = 7;
        public const short SQL_DIAG_CREATE_ASSERTION = 6;
        public const short SQL_DIAG_CREATE_CHARACTER_SET = 8;
        public const short SQL_DIAG_CREATE_COLLATION = 10;
        public const short SQL_DIAG_CREATE_DOMAIN = 23;
        public const short SQL_DIAG_CREATE_INDEX = -1;
        public const short SQL_DIAG_CREATE_SCHEMA = 64;
        public const short SQL_DIAG_CREATE_TABLE = 77;
        public const short SQL_DIAG_CREATE_TRANSLATION = 79;
        public const short SQL_DIAG_CREATE_VIEW = 84;
        public const short SQL_DIAG_DELETE_WHERE = 19;
        public const short SQL_DIAG_DROP_ASSERTION = 24;
        public const short SQL_DIAG_DROP_CHARACTER_SET = 25;
        public const short SQL_DIAG_DROP_COLLATION = 26;
        public const short SQL_DIAG_DROP_DOMAIN = 27;
        public const short SQL_DIAG_DROP_INDEX = -2;
        public const short SQL_DIAG_DROP_SCHEMA = 31;
        public const short SQL_DIAG_DROP_TABLE = 32;
        public const short SQL_DIAG_DROP_TRANSLATION = 33;
        public const short SQL_DIAG_DROP_VIEW = 36;
        public const short SQL_DIAG_DYNAMIC_DELETE_CURSOR = 38;
        public const short SQL_DIAG_DYNAMIC_UPDATE_CURSOR = 81;
        public const short SQL_DIAG_GRANT = 48;
        public const short SQL_DIAG_INSERT = 50;
        public const short SQL_DIAG_REVOKE = 59;
        public const short SQL_DIAG_SELECT_CURSOR = 85;
        public const short SQL_DIAG_UNKNOWN_STATEMENT = 0;
        public const short SQL_DIAG_UPDATE_WHERE = 82;

        /// <summary>
        /// Standard SQL types are positive, from 1 to 12. Extended types are negative, from -1 down
        /// to -11, so the sign tells the two families apart. Values 13 and 14 extend the positive
        /// range beyond the standard set.
        /// </summary>
        public const short SQL_UNKNOWN_TYPE = 0;
        public const short SQL_CHAR = 1;
        public const short SQL_NUMERIC = 2;
        public const short SQL_DECIMAL = 3;
        public const short SQL_INTEGER = 4;
        public const short SQL_SMALLINT = 5;
        public const short SQL_FLOAT = 6;
        public const short SQL_REAL = 7;
        public const short SQL_DOUBLE = 8;
        public const short SQL_DATE = 9;
        public const short SQL_TIME = 10;
        public const short SQL_TIMESTAMP = 11;
        public const short SQL_VARCHAR = 12;
        public const short SQL_TIMESTAMP_STRING = 13;
        public const short SQL_TIME_DATETIME = 14;
        public const short SQL_LONGVARCHAR = -1;
        public const short SQL_BINARY = -2;
        public const short SQL_VARBINARY = -3;
        public const short SQL_LONGVARBINARY = -4;
        public const short SQL_BIGINT = -5;
        public const short SQL_TINYINT = -6;
        public const short SQL_BIT = -7;
        public const short SQL_GUID = -11;
        /// <summary>
        /// The C type codes below come from adding these offsets to a base type. SQL_C_LONG 4 +
        /// SQL_SIGNED_OFFSET -20 gives -16 for SQL_C_SLONG, and 4 + SQL_UNSIGNED_OFFSET -22 gives
        /// -18 for SQL_C_ULONG. Short (5) and tinyint (-6) work the same way and give -15 and -17,
        /// and -26 and -28.
        /// </summary>
        public const short SQL_SIGNED_OFFSET = -20;
        public const short SQL_UNSIGNED_OFFSET = -22;

        /// <summary>
        /// Each plain C type shares its number with the matching SQL type; SQL_C_CHAR and SQL_CHAR
        /// are both 1, for example. The signed and unsigned variants come from the offsets above.
        /// </summary>
        public const short SQL_C_CHAR = 1;
        public const short SQL_C_LONG = 4;
        public const short SQL_C_SHORT = 5;
        public const short SQL_C_FLOAT = 7;
        public const short SQL_C_DOUBLE = 8;
        public const short SQL_C_DATE = 9;
        public const short SQL_C_TIME = 10;
        public const short SQL_C_TIMESTAMP = 11;
        public const short SQL_C_BINARY = -2;
        public const short SQL_C_BIT = -7;
        public const short SQL_C_TINYINT = -6;
        public const short SQL_C_SLONG = -16;
        public const short SQL_C_SSHORT = -15;
        public const short SQL_C_STINYINT = -26;
        public const short SQL_C_ULONG = -18;
        public const short SQL_C_USHORT = -17;
        public const short SQL_C_UTINYINT = -28;
        /// <summary>
        /// These are the byte sizes of the ODBC date, time and timestamp structs. Date is three
        /// 2-byte fields, 6 bytes; time is also three 2-byte fields, 6 bytes; timestamp has six
        /// 2-byte fields plus a 4-byte fraction, 12 + 4 = 16 bytes.
        /// </summary>
        public const short SQL_C_DATE_SIZE = 6;
        public const short SQL_C_TIME_SIZE = 6;
        public const short SQL_C_TIMESTAMP_SIZE = 16;
        /// <summary>
        /// SQL_C_BOOKMARK equals SQL_C_ULONG, -18, so a bookmark is carried as an unsigned 32-bit
        /// value and shares its type code.
        /// </summary>
        public const short SQL_C_BOOKMARK = -18;

        /// <summary>
        /// Each of these codes is ten times SQL_DATE's 9 plus the matching SQL_CODE_ subcode below:
        /// 9×10+1 = 91 for date, 92 for time and 93 for timestamp. They are distinct from the older
        /// codes 9, 10 and 11 above.
        /// </summary>
        public const short SQL_TYPE_DATE = 91;
        public const short SQL_TYPE_TIME = 92;
        public const short SQL_TYPE_TIMESTAMP = 93;

        public const short SQL_UNSPECIFIED = 0;
        public const short SQL_INSENSITIVE = 1;
        public const short SQL_SENSITIVE = 2;

        /// <summary>
        /// SQL_DEFAULT is 99, the same number as SQL_NEED_DATA. The two belong to different groups,
        /// so only the context of a value tells them apart.
        /// </summary>
        public const short SQL_ALL_TYPES = 0;
        public const short SQL_DEFAULT = 99;
        public const short SQL_CODE_DATE = 1;
        public const short SQL_CODE_TIME = 2;
        public const short SQL_CODE_TIMESTAMP = 3;

        public const short SQL_FALSE = 0;
        public const short SQL_TRUE = 1;

        /// <summary>
        /// Nullability uses 0 for no nulls and 1 for nullable. The value 2 marks that the answer is
        /// not known, so it is not a boolean.
        /// </summary>
        public const short SQL_NO_NULLS = 0;
        public const short SQL_NULLABLE = 1;
        public const short SQL_NULLABLE_UNKNOWN = 2;

        public const short SQL_PRED_NONE = 0;
        public const short SQL_PRED_CHAR = 1;
        public const short SQL_PRED_BASIC = 2;

        public const short SQL_NAMED = 0;
        public const short SQL_UNNAMED = 1;

        public const short SQL_DESC_ALLOC_AUTO = 1;
        public const short SQL_DESC_ALLOC_USER = 2;

        /// <summary>
        /// Free-statement options 0 to 3 select close, drop, unbind or reset parameters, one action
        /// per value. They are ordinals, not bits, so they cannot be combined.
        /// </summary>
        public const short SQL_CLOSE = 0;
        public const short SQL_DROP = 1;
        public const short SQL_UNBIND = 2;
        public const short SQL_RESET_PARAMS = 3;

        /// <summary>
        /// Fetch orientations run from 1 to 6 and then jump to 8 for bookmark; no orientation has
        /// the value 7.
        /// </summary>
        public const short SQL_FETCH_NEXT = 1;
        public const short SQL_FETCH_FIRST = 2;
        public const short SQL_FETCH_LAST = 3;
        public const short SQL_FETCH_PRIOR = 4;
        public const short SQL_FETCH_ABSOLUTE = 5;
        public const short SQL_FETCH_RELATIVE = 6;
        public const short SQL_FETCH_BOOKMARK = 8;

        public const short SQL_COMMIT = 0;
        public const short SQL_ROLLBACK = 1;

        /// <summary>
        /// Every null handle constant is 0, so a handle of 0 reads as null whatever its kind.
        /// </summary>
        public const int SQL_NULL_HENV = 0;
        public const int SQL_NULL_HDBC = 0;
        public const int SQL_NULL_HSTMT = 0;
        public const int SQL_NULL_HDESC = 0;
        public const short SQL_NULL_HANDLE = 0;

        /// <summary>
        /// The groups from here through the index options are the argument and result codes of the
        /// catalog calls for special columns and statistics. Each group starts numbering again from
        /// 0 or 1.
        /// </summary>
        public const short SQL_SCOPE_CURROW = 0;
        public const short SQL_SCOPE_TRANSACTION = 1;
        public const short SQL_SCOPE_SESSION = 2;

        public const short SQL_PC_UNKNOWN = 0;
        public const short SQL_PC_NON_PSEUDO = 1;
        public const short SQL_PC_PSEUDO = 2;

        public const short SQL_ROW_IDENTIFIER = 1;

        public const short SQL_INDEX_UNIQUE = 0;
        public const short SQL_INDEX_ALL = 1;

        public const short SQL_TABLE_STAT = 0;
        public const short SQL_INDEX_CLUSTERED = 1;
        public const short SQL_INDEX_HASHED = 2;
        public const short SQL_INDEX_OTHER = 3;

        /// <summary>
        /// Function ids come in two ranges. The core and level 1/2 calls use small numbers up to
        /// 57, and the later handle, descriptor and attribute calls use 1001 to 1021. As a result,
        /// a bitmap of supported functions indexed by id would need space past 1021.
        /// </summary>
        public const short SQL_API_SQLALLOCCONNECT = 1;
        public const short SQL_API_SQLALLOCENV = 2;
        public const short SQL_API_SQLALLOCHANDLE = 1001;
        public const short SQL_API_SQLALLOCSTMT = 3;
        public const short SQL_API_SQLBINDCOL = 4;
        public const short SQL_API_SQLBINDPARAM = 1002;
        public const short SQL_API_SQLCANCEL = 5;
        public const short SQL_API_SQLCLOSECURSOR = 1003;
        public const short SQL_API_SQLCOLATTRIBUTE = 6;
        public const short SQL_API_SQLCOLUMNS = 40;
        public const short SQL_API_SQLCONNECT = 7;
        public const short SQL_API_SQLCOPYDESC = 1004;
        public const short SQL_API_SQLDATASOURCES = 57;
        public const short SQL_API_SQLDESCRIBECOL = 8;
        public const short SQL_API_SQLDISCONNECT = 9;
        public const short SQL_API_SQLENDTRAN = 1005;
        public const short SQL_API_SQLERROR = 10;
        public const short SQL_API_SQLEXECDIRECT = 11;
        public const short SQL_API_SQLEXECUTE = 12;
        public const short SQL_API_SQLFETCH = 13;
        public const short SQL_API_SQLFETCHSCROLL = 1021;
        public const short SQL_API_SQLFREECONNECT = 14;
        public const short SQL_API_SQLFREEENV = 15;
        public const short SQL_API_SQLFREEHANDLE = 1006;
        public const short SQL_API_SQLFREESTMT = 16;
        public const short SQL_API_SQLGETCONNECTATTR = 1007;
        public const short SQL_API_SQLGETCONNECTOPTION = 42;
        public const short SQL_API_SQLGETCURSORNAME = 17;
        public const short SQL_API_SQLGETDATA = 43;
        public const short SQL_API_SQLGETDESCFIELD = 1008;
        public const short SQL_API_SQLGETDESCREC = 1009;
        public const short SQL_API_SQLGETDIAGFIELD = 1010;
        public const short SQL_API_SQLGETDIAGREC = 1011;
        public const short SQL_API_SQLGETENVATTR = 1012;
        public const short SQL_API_SQLGETFUNCTIONS = 44;
        public const short SQL_API_SQLGETINFO = 45;
        public const short SQL_API_SQLGETSTMTATTR = 1014;
        public const short SQL_API_SQLGETSTMTOPTION = 46;
        public const short SQL_API_SQLGETTYPEINFO = 47;
        public const short SQL_API_SQLNUMRESULTCOLS = 18;
        public const short SQL_API_SQLPARAMDATA = 48;
        public const short SQL_API_SQLPREPARE = 19;
        public const short SQL_API_SQLPUTDATA = 49;
        public const short SQL_API_SQLROWCOUNT = 20;
        public const short SQL_API_SQLSETCONNECTATTR = 1016;
        public const short SQL_API_SQLSETCONNECTOPTION = 50;
        public const short SQL_API_SQLSETCURSORNAME = 21;
        public const short SQL_API_SQLSETDESCFIELD = 1017;
        public const short SQL_API_SQLSETDESCREC = 1018;
        public const short SQL_API_SQLSETENVATTR = 1019;
        public const short SQL_API_SQLSETPARAM = 22;
        public const short SQL_API_SQLSETSTMTATTR = 1020;
        public const short SQL_API_SQLSETSTMTOPTION = 51;
        public const short SQL_API_SQLSPECIALCOLUMNS = 52;
        public const short SQL_API_SQLSTATISTICS = 53;
        public const short SQL_API_SQLTABLES = 54;
        public const short SQL_API_SQLTRANSACT = 23;

        /// <summary>
        /// GetInfo ids run from 0 to 115 without a gap, and then from 10000 to 10005. The value
        /// groups after this list give the answers some of these ids return.
        /// </summary>
        public const short SQL_MAX_DRIVER_CONNECTIONS = 0;
        public const short SQL_MAX_CONCURRENT_ACTIVITIES = 1;
        public const short SQL_DATA_SOURCE_NAME = 2;
        public const short SQL_DRIVER_HDBC = 3;
        public const short SQL_DRIVER_HENV = 4;
        public const short SQL_DRIVER_HSTMT = 5;
        public const short SQL_DRIVER_NAME = 6;
        public const short SQL_DRIVER_VER = 7;
        public const short SQL_FETCH_DIRECTION = 8;
        public const short SQL_ODBC_API_CONFORMANCE = 9;
        public const short SQL_ODBC_VER = 10;
        public const short SQL_ROW_UPDATES = 11;
        public const short SQL_ODBC_SAG_CLI_CONFORMANCE = 12;
        public const short SQL_SERVER_NAME = 13;
        public const short SQL_SEARCH_PATTERN_ESCAPE = 14;
        public const short SQL_ODBC_SQL_CONFORMANCE = 15;
        public const short SQL_DATABASE_NAME = 16;
        public const short SQL_DBMS_NAME = 17;
        public const short SQL_DBMS_VER = 18;
        public const short SQL_ACCESSIBLE_TABLES = 19;
        public const short SQL_ACCESSIBLE_PROCEDURES = 20;
        public const short SQL_PROCEDURES = 21;
        public const short SQL_CONCAT_NULL_BEHAVIOR = 22;
        public const short SQL_CURSOR_COMMIT_BEHAVIOR = 23;
        public const short SQL_CURSOR_ROLLBACK_BEHAVIOR = 24;
        public const short SQL_DATA_SOURCE_READ_ONLY = 25;
        public const short SQL_DEFAULT_TXN_ISOLATION = 26;
        public const short SQL_EXPRESSIONS_IN_ORDERBY = 27;
        public const short SQL_IDENTIFIER_CASE = 28;
        public const short SQL_IDENTIFIER_QUOTE_CHAR = 29;
        public const short SQL_MAX_COLUMN_NAME_LEN = 30;
        public const short SQL_MAX_CURSOR_NAME_LEN = 31;
        public const short SQL_MAX_SCHEMA_NAME_LEN = 32;
        public const short SQL_MAX_PROCEDURE_NAME_LEN = 33;
        public const short SQL_MAX_CATALOG_NAME_LEN = 34;
        public const short SQL_MAX_TABLE_NAME_LEN = 35;
        public const short SQL_MULT_RESULT_SETS = 36;
        public const short SQL_MULTIPLE_ACTIVE_TXN = 37;
        public const short SQL_OUTER_JOINS = 38;
        public const short SQL_OWNER_TERM = 39;
        public const short SQL_PROCEDURE_TERM = 40;
        public const short SQL_QUALIFIER_NAME_SEPARATOR = 41;
        public const short SQL_QUALIFIER_TERM = 42;
        public const short SQL_SCROLL_CONCURRENCY = 43;
        public const short SQL_SCROLL_OPTIONS = 44;
        public const short SQL_TABLE_TERM = 45;
        public const short SQL_TXN_CAPABLE = 46;
        public const short SQL_USER_NAME = 47;
        public const short SQL_CONVERT_FUNCTIONS = 48;
        public const short SQL_NUMERIC_FUNCTIONS = 49;
        public const short SQL_STRING_FUNCTIONS = 50;
        public const short SQL_SYSTEM_FUNCTIONS = 51;
        public const short SQL_TIMEDATE_FUNCTIONS = 52;
        public const short SQL_CONVERT_BIGINT = 53;
        public const short SQL_CONVERT_BINARY = 54;
        public const short SQL_CONVERT_BIT = 55;
        public const short SQL_CONVERT_CHAR = 56;
        public const short SQL_CONVERT_DATE = 57;
        public const short SQL_CONVERT_DECIMAL = 58;
        public const short SQL_CONVERT_DOUBLE = 59;
        public const short SQL_CONVERT_FLOAT = 60;
        public const short SQL_CONVERT_INTEGER = 61;
        public const short SQL_CONVERT_LONGVARCHAR = 62;
        public const short SQL_CONVERT_NUMERIC = 63;
        public const short SQL_CONVERT_REAL = 64;
        public const short SQL_CONVERT_SMALLINT = 65;
        public const short SQL_CONVERT_TIME = 66;
        public const short SQL_CONVERT_TIMESTAMP = 67;
        public const short SQL_CONVERT_TINYINT = 68;
        public const short SQL_CONVERT_VARBINARY = 69;
        public const short SQL_CONVERT_VARCHAR = 70;
        public const short SQL_CONVERT_LONGVARBINARY = 71;
        public const short SQL_TXN_ISOLATION_OPTION = 72;
        public const short SQL_INTEGRITY = 73;
        /// <summary>
        /// SQL_ODBC_SQL_OPT_IEF and SQL_INTEGRITY both resolve to 73, so the two names ask for the
        /// same info id.
        /// </summary>
        public const short SQL_ODBC_SQL_OPT_IEF = 73;
        public const short SQL_CORRELATION_NAME = 74;
        public const short SQL_NON_NULLABLE_COLUMNS = 75;
        public const short SQL_DRIVER_HLIB = 76;
        public const short SQL_DRIVER_ODBC_VER = 77;
        public const short SQL_LOCK_TYPES = 78;
        public const short SQL_POS_OPERATIONS = 79;
        public const short SQL_POSITIONED_STATEMENTS = 80;
        public const short SQL_GETDATA_EXTENSIONS = 81;
        public const short SQL_BOOKMARK_PERSISTENCE = 82;
        public const short SQL_STATIC_SENSITIVITY = 83;
        public const short SQL_FILE_USAGE = 84;
        public const short SQL_NULL_COLLATION = 85;
        public const short SQL_ALTER_TABLE = 86;
        public const short SQL_COLUMN_ALIAS = 87;
        public const short SQL_GROUP_BY = 88;
        public const short SQL_KEYWORDS = 89;
        public const short SQL_ORDER_BY_COLUMNS_IN_SELECT = 90;
        public const short SQL_OWNER_USAGE = 91;
        public const short SQL_QUALIFIER_USAGE = 92;
        public const short SQL_QUOTED_IDENTIFIER_CASE = 93;
        public const short SQL_SPECIAL_CHARACTERS = 94;
        public const short SQL_SUBQUERIES = 95;
        public const short SQL_UNION = 96;
        public const short SQL_MAX_COLUMNS_IN_GROUP_BY = 97;
        public const short SQL_MAX_COLUMNS_IN_INDEX = 98;
        public const short SQL_MAX_COLUMNS_IN_ORDER_BY = 99;
        public const short SQL_MAX_COLUMNS_IN_SELECT = 100;
        public const short SQL_MAX_COLUMNS_IN_TABLE = 101;
        public const short SQL_MAX_INDEX_SIZE = 102;
        public const short SQL_MAX_ROW_SIZE_INCLUDES_LONG = 103;
        public const short SQL_MAX_ROW_SIZE = 104;
        public const short SQL_MAX_STATEMENT_LEN = 105;
        public const short SQL_MAX_TABLES_IN_SELECT = 106;
        public const short SQL_MAX_USER_NAME_LEN = 107;
        public const short SQL_MAX_CHAR_LITERAL_LEN = 108;
        public const short SQL_TIMEDATE_ADD_INTERVALS = 109;
        public const short SQL_TIMEDATE_DIFF_INTERVALS = 110;
        public const short SQL_NEED_LONG_DATA_LEN = 111;
        public const short SQL_MAX_BINARY_LITERAL_LEN = 112;
        public const short SQL_LIKE_ESCAPE_CLAUSE = 113;
        public const short SQL_QUALIFIER_LOCATION = 114;
        public const short SQL_OJ_CAPABILITIES = 115;
        public const short SQL_XOPEN_CLI_YEAR = 10000;
        public const short SQL_CURSOR_SENSITIVITY = 10001;
        public const short SQL_DESCRIBE_PARAMETER = 10002;
        public const short SQL_CATALOG_NAME = 10003;
        public const short SQL_COLLATION_SEQ = 10004;
        public const short SQL_MAX_IDENTIFIER_LEN = 10005;

        /// <summary>
        /// Async mode is an ordinal from 0 to 2, while the fetch direction answer that follows is a
        /// bitmask.
        /// </summary>
        public const short SQL_AM_NONE = 0;
        public const short SQL_AM_CONNECTION = 1;
        public const short SQL_AM_STATEMENT = 2;
        /// <summary>
        /// Each flag is 1 shifted by the fetch orientation minus one: SQL_FETCH_LAST 3 gives
        /// 1&lt;&lt;2 = 4, and SQL_FETCH_BOOKMARK 8 gives 1&lt;&lt;7 = 128. 64 is resume, which has
        /// no orientation. Flags combine with |; NEXT|FIRST|LAST is 7, and (mask &amp;
        /// SQL_FD_FETCH_PRIOR) != 0 tests for one flag.
        /// </summary>
        public const int SQL_FD_FETCH_NEXT = 1;
        public const int SQL_FD_FETCH_FIRST = 2;
        public const int SQL_FD_FETCH_LAST = 4;
        public const int SQL_FD_FETCH_PRIOR = 8;
        public const int SQL_FD_FETCH_ABSOLUTE = 16;
        public const int SQL_FD_FETCH_RELATIVE = 32;
        public const int SQL_FD_FETCH_RESUME = 64;
        public const int SQL_FD_FETCH_BOOKMARK = 128;

        public const short SQL_OAC_NONE = 0;
        public const short SQL_OAC_LEVEL1 = 1;
        public const short SQL_OAC_LEVEL2 = 2;

        public const short SQL_OSCC_NOT_COMPLIANT = 0;
        public const short SQL_OSCC_COMPLIANT = 1;

        public const short SQL_OSC_MINIMUM = 0;
        public const short SQL_OSC_CORE = 1;
        public const short SQL_OSC_EXTENDED = 2;

        public const short SQL_CB_NULL = 0;
        public const short SQL_CB_NON_NULL = 1;

        public const short SQL_CB_DELETE = 0;
        public const short SQL_CB_CLOSE = 1;
        public const short SQL_CB_PRESERVE = 2;

        /// <summary>
        /// The isolation levels are single bits, so a mask of supported levels is their OR.
        /// READ_COMMITTED|SERIALIZABLE is 2|8 = 10, and the default-level answer is one of these
        /// bits, not a mask.
        /// </summary>
        public const int SQL_TXN_READ_UNCOMMITTED = 1;
        public const int SQL_TXN_READ_COMMITTED = 2;
        public const int SQL_TXN_REPEATABLE_READ = 4;
        public const int SQL_TXN_SERIALIZABLE = 8;
        public const int SQL_TXN_VERSIONING = 16;

        /// <summary>
        /// Identifier case is an ordinal from 1 to 4, with no 0 value and no bit meaning.
        /// </summary>
        public const short SQL_IC_UPPER = 1;
        public const short SQL_IC_LOWER = 2;
        public const short SQL_IC_SENSITIVE = 3;
        public const short SQL_IC_MIXED = 4;

        /// <summary>
        /// Each flag is 1 shifted by the SQL_CONCUR_ value minus one: SQL_CONCUR_VALUES 4 gives
        /// 1&lt;&lt;3 = 8, and SQL_CONCUR_READ_ONLY 1 gives 1.
        /// </summary>
        public const int SQL_SCCO_READ_ONLY = 1;
        public const int SQL_SCCO_LOCK = 2;
        public const int SQL_SCCO_OPT_ROWVER = 4;
        public const int SQL_SCCO_OPT_VALUES = 8;

        /// <summary>
        /// Scroll options are bits, but they do not follow the cursor type ordinals: SQL_SO_MIXED
        /// takes 8, so SQL_SO_STATIC is 16 even though SQL_CURSOR_STATIC is 3.
        /// </summary>
        public const int SQL_SO_FORWARD_ONLY = 1;
        public const int SQL_SO_KEYSET_DRIVEN = 2;
        public const int SQL_SO_DYNAMIC = 4;
        public const int SQL_SO_MIXED = 8;
        public const int SQL_SO_STATIC = 16;

        /// <summary>
        /// Transaction capability is an ordinal from 0 to 4, not a set of bits.
        /// </summary>
        public const short SQL_TC_NONE = 0;
        public const short SQL_TC_DML = 1;
        public const short SQL_TC_ALL = 2;
        public const short SQL_TC_DDL_COMMIT = 3;
        public const short SQL_TC_DDL_IGNORE = 4;

        public const int SQL_FN_CVT_CONVERT = 1;

        /// <summary>
        /// Conversion targets are 19 bits, from 1 through 262144 (1&lt;&lt;18), one for each SQL
        /// type. A mask allowing CHAR and INTEGER is 1|8 = 9.
        /// </summary>
        public const int SQL_CVT_CHAR = 1;
        public const int SQL_CVT_NUMERIC = 2;
        public const int SQL_CVT_DECIMAL = 4;
        public const int SQL_CVT_INTEGER = 8;
        public const int SQL_CVT_SMALLINT = 16;
        public const int SQL_CVT_FLOAT = 32;
        public const int SQL_CVT_REAL = 64;
        public const int SQL_CVT_DOUBLE = 128;
        public const int SQL_CVT_VARCHAR = 256;
        public const int SQL_CVT_LONGVARCHAR = 512;
        public const int SQL_CVT_BINARY = 1024;
        public const int SQL_CVT_VARBINARY = 2048;
        public const int SQL_CVT_BIT = 4096;
        public const int SQL_CVT_TINYINT = 8192;
        public const int SQL_CVT_BIGINT = 16384;
        public const int SQL_CVT_DATE = 32768;
        public const int SQL_CVT_TIME = 65536;
        public const int SQL_CVT_TIMESTAMP = 131072;
        public const int SQL_CVT_LONGVARBINARY = 262144;

        /// <summary>
        /// Numeric function support is 24 bits, from 1 through 8388608 (1&lt;&lt;23), one for each
        /// scalar function. For example, (mask &amp; SQL_FN_NUM_ROUND) != 0 tests for ROUND.
        /// </summary>
        public const int SQL_FN_NUM_ABS = 1;
        public const int SQL_FN_NUM_ACOS = 2;
        public const int SQL_FN_NUM_ASIN = 4;
        public const int SQL_FN_NUM_ATAN = 8;
        public const int SQL_FN_NUM_ATAN2 = 16;
        public const int SQL_FN_NUM_CEILING = 32;
        public const int SQL_FN_NUM_COS = 64;
        public const int SQL_FN_NUM_COT = 128;
        public const int SQL_FN_NUM_DEGREES = 256;
        public const int SQL_FN_NUM_EXP = 512;
        public const int SQL_FN_NUM_FLOOR = 1024;
        public const int SQL_FN_NUM_LOG = 2048;
        public const int SQL_FN_NUM_LOG10 = 4096;
        public const int SQL_FN_NUM_MOD = 8192;
        public const int SQL_FN_NUM_PI = 16384;
        public const int SQL_FN_NUM_POWER = 32768;
        public const int SQL_FN_NUM_RADIANS = 65536;
        public const int SQL_FN_NUM_RAND = 131072;
        public const int SQL_FN_NUM_ROUND = 262144;
        public const int SQL_FN_NUM_SIGN = 524288;
        public const int SQL_FN_NUM_SIN = 1048576;
        public const int SQL_FN_NUM_SQRT = 2097152;
        public const int SQL_FN_NUM_TAN = 4194304;
        public const int SQL_FN_NUM_TRUNCATE = 8388608;

        /// <summary>
        /// String function support is 19 bits, from 1 through 262144. LOCATE and LOCATE_2 are
        /// separate bits, 32 and 65536, so each must be tested on its own.
        /// </summary>
        public const int SQL_FN_STR_CONCAT = 1;
        public const int SQL_FN_STR_INSERT = 2;
        public const int SQL_FN_STR_LEFT = 4;
        public const int SQL_FN_STR_LTRIM = 8;
        public const int SQL_FN_STR_LENGTH = 16;
        public const int SQL_FN_STR_LOCATE = 32;
        public const int SQL_FN_STR_LCASE = 64;
        public const int SQL_FN_STR_REPEAT = 128;
        public const int SQL_FN_STR_REPLACE = 256;
        public const int SQL_FN_STR_RIGHT = 512;
        public const int SQL_FN_STR_RTRIM = 1024;
        public const int SQL_FN_STR_SUBSTRING = 2048;
        public const int SQL_FN_STR_UCASE = 4096;
        public const int SQL_FN_STR_ASCII = 8192;
        public const int SQL_FN_STR_CHAR = 16384;
        public const int SQL_FN_STR_DIFFERENCE = 32768;
        public const int SQL_FN_STR_LOCATE_2 = 65536;
        public const int SQL_FN_STR_SOUNDEX = 131072;
        public const int SQL_FN_STR_SPACE = 262144;

        public const int SQL_FN_SYS_USERNAME = 1;
        public const int SQL_FN_SYS_DBNAME = 2;
        public const int SQL_FN_SYS_IFNULL = 4;

        /// <summary>
        /// Time and date function support is 17 bits, from 1 through 65536 (1&lt;&lt;16).
        /// </summary>
        public const int SQL_FN_TD_NOW = 1;
        public const int SQL_FN_TD_CURDATE = 2;
        public const int SQL_FN_TD_DAYOFMONTH = 4;
        public const int SQL_FN_TD_DAYOFWEEK = 8;
        public const int SQL_FN_TD_DAYOFYEAR = 16;
        public const int SQL_FN_TD_MONTH = 32;
        public const int SQL_FN_TD_QUARTER = 64;
        public const int SQL_FN_TD_WEEK = 128;
        public const int SQL_FN_TD_YEAR = 256;
        public const int SQL_FN_TD_CURTIME = 512;
        public const int SQL_FN_TD_HOUR = 1024;
        public const int SQL_FN_TD_MINUTE = 2048;
        public const int SQL_FN_TD_SECOND = 4096;
        public const int SQL_FN_TD_TIMESTAMPADD = 8192;
        public const int SQL_FN_TD_TIMESTAMPDIFF = 16384;
        public const int SQL_FN_TD_DAYNAME = 32768;
        public const int SQL_FN_TD_MONTHNAME = 65536;

        /// <summary>
        /// The groups from here to the alter-table bits mix ordinals and bitmasks. Values of 1, 2,
        /// 4 and up are flags that can be ORed, while runs of 0, 1, 2 are single choices.
        /// </summary>
        public const short SQL_CN_NONE = 0;
        public const short SQL_CN_DIFFERENT = 1;
        public const short SQL_CN_ANY = 2;

        public const short SQL_NNC_NULL = 0;
        public const short SQL_NNC_NON_NULL = 1;

        /// <summary>
        /// Each lock flag is 1 shifted by the matching SQL_LOCK_ ordinal further down:
        /// SQL_LOCK_UNLOCK 2 gives 1&lt;&lt;2 = 4.
        /// </summary>
        public const int SQL_LCK_NO_CHANGE = 1;
        public const int SQL_LCK_EXCLUSIVE = 2;
        public const int SQL_LCK_UNLOCK = 4;

        /// <summary>
        /// Each operation flag is 1 shifted by the matching ordinal further down: SQL_POSITION 0
        /// gives 1, and SQL_ADD 4 gives 1&lt;&lt;4 = 16.
        /// </summary>
        public const int SQL_POS_POSITION = 1;
        public const int SQL_POS_REFRESH = 2;
        public const int SQL_POS_UPDATE = 4;
        public const int SQL_POS_DELETE = 8;
        public const int SQL_POS_ADD = 16;

        public const int SQL_PS_POSITIONED_DELETE = 1;
        public const int SQL_PS_POSITIONED_UPDATE = 2;
        public const int SQL_PS_SELECT_FOR_UPDATE = 4;

        public const int SQL_GD_ANY_COLUMN = 1;
        public const int SQL_GD_ANY_ORDER = 2;
        public const int SQL_GD_BLOCK = 4;
        public const int SQL_GD_BOUND = 8;

        public const int SQL_BP_CLOSE = 1;
        public const int SQL_BP_DELETE = 2;
        public const int SQL_BP_DROP = 4;
        public const int SQL_BP_TRANSACTION = 8;
        public const int SQL_BP_UPDATE = 16;
        public const int SQL_BP_OTHER_HSTMT = 32;
        public const int SQL_BP_SCROLL = 64;

        public const int SQL_SS_ADDITIONS = 1;
        public const int SQL_SS_DELETIONS = 2;
        public const int SQL_SS_UPDATES = 4;

        public const short SQL_FILE_NOT_SUPPORTED = 0;
        public const short SQL_FILE_TABLE = 1;
        public const short SQL_FILE_QUALIFIER = 2;
        /// <summary>
        /// Null collation mixes ordinals with a gap: HIGH 0, LOW 1, START 2 and END 4. No value is
        /// 3, and these are not meant to be combined.
        /// </summary>
        public const short SQL_NC_HIGH = 0;
        public const short SQL_NC_LOW = 1;
        public const short SQL_NC_START = 2;
        public const short SQL_NC_END = 4;

        /// <summary>
        /// Alter-table support is a bitmask with no bits at 4 or 16. Bits run from 1 to 524288
        /// (1&lt;&lt;19), and a mask allowing ADD_COLUMN and DROP_COLUMN is 3.
        /// </summary>
        public const int SQL_AT_ADD_COLUMN = 1;
        public const int SQL_AT_DROP_COLUMN = 2;
        public const int SQL_AT_ADD_CONSTRAINT = 8;
        public const int SQL_AT_COLUMN_SINGLE = 32;
        public const int SQL_AT_ADD_COLUMN_DEFAULT = 64;
        public const int SQL_AT_ADD_COLUMN_COLLATION = 128;
        public const int SQL_AT_SET_COLUMN_DEFAULT = 256;
        public const int SQL_AT_DROP_COLUMN_DEFAULT = 512;
        public const int SQL_AT_DROP_COLUMN_CASCADE = 1024;
        public const int SQL_AT_DROP_COLUMN_RESTRICT = 2048;
        public const int SQL_AT_ADD_TABLE_CONSTRAINT = 4096;
        public const int SQL_AT_DROP_TABLE_CONSTRAINT_CASCADE = 8192;
        public const int SQL_AT_DROP_TABLE_CONSTRAINT_RESTRICT = 16384;
        public const int SQL_AT_CONSTRAINT_NAME_DEFINITION = 32768;
        public const int SQL_AT_CONSTRAINT_INITIALLY_DEFERRED = 65536;
        public const int SQL_AT_CONSTRAINT_INITIALLY_IMMEDIATE = 131072;
        public const int SQL_AT_CONSTRAINT_DEFERRABLE = 262144;
        public const int SQL_AT_CONSTRAINT_NON_DEFERRABLE = 524288;

        public const short SQL_GB_NOT_SUPPORTED = 0;
        public const short SQL_GB_GROUP_BY_EQUALS_SELECT = 1;
        public const short SQL_GB_CONTAINS_SELECT = 2;
        public const short SQL_GB_NO_RELATION = 3;

        public const int SQL_OU_DML_STATEMENTS = 1;
        public const int SQL_OU_PROCEDURE_INVOCATION = 2;
        public const int SQL_OU_TABLE_DEFINITION = 4;
        public const int SQL_OU_INDEX_DEFINITION = 8;
        public const int SQL_OU_PRIVILEGE_DEFINITION = 16;

        public const int SQL_QU_DML_STATEMENTS = 1;
        public const int SQL_QU_PROCEDURE_INVOCATION = 2;
        public const int SQL_QU_TABLE_DEFINITION = 4;
        public const int SQL_QU_INDEX_DEFINITION = 8;
        public const int SQL_QU_PRIVILEGE_DEFINITION = 16;

        /// <summary>
        /// The subquery flags are declared out of numeric order, with IN at 4 before EXISTS at 2;
        /// all five are still distinct powers of two from 1 to 16.
        /// </summary>
        public const int SQL_SQ_COMPARISON = 1;
        public const int SQL_SQ_IN = 4;
        public const int SQL_SQ_EXISTS = 2;
        public const int SQL_SQ_QUANTIFIED = 8;
        public const int SQL_SQ_CORRELATED_SUBQUERIES = 16;

        public const int SQL_U_UNION = 1;
        public const int SQL_U_UNION_ALL = 2;

        /// <summary>
        /// Timestamp interval support is nine bits, from FRAC_SECOND 1 to YEAR 256, one for each
        /// interval unit.
        /// </summary>
        public const int SQL_FN_TSI_FRAC_SECOND = 1;
        public const int SQL_FN_TSI_SECOND = 2;
        public const int SQL_FN_TSI_MINUTE = 4;
        public const int SQL_FN_TSI_HOUR = 8;
        public const int SQL_FN_TSI_DAY = 16;
        public const int SQL_FN_TSI_WEEK = 32;
        public const int SQL_FN_TSI_MONTH = 64;
        public const int SQL_FN_TSI_QUARTER = 128;
        public const int SQL_FN_TSI_YEAR = 256;

        public const short SQL_QL_START = 1;
        public const short SQL_QL_END = 2;

        /// <summary>
        /// Outer join capabilities are seven bits, from 1 to 64. A mask with LEFT, RIGHT and FULL
        /// is 1|2|4 = 7.
        /// </summary>
        public const int SQL_OJ_LEFT = 1;
        public const int SQL_OJ_RIGHT = 2;
        public const int SQL_OJ_FULL = 4;
        public const int SQL_OJ_NESTED = 8;
        public const int SQL_OJ_NOT_ORDERED = 16;
        public const int SQL_OJ_INNER = 32;
        public const int SQL_OJ_ALL_COMPARISON_OPS = 64;

        /// <summary>
        /// Connection option ids run from 101 to 112 without a gap. The value pairs below give the
        /// settings for access mode, autocommit and cursor library use.
        /// </summary>
        public const short SQL_ACCESS_MODE = 101;
        public const short SQL_AUTOCOMMIT = 102;
        public const short SQL_LOGIN_TIMEOUT = 103;
        public const short SQL_OPT_TRACE = 104;
        public const short SQL_OPT_TRACEFILE = 105;
        public const short SQL_TRANSLATE_DLL = 106;
        public const short SQL_TRANSLATE_OPTION = 107;
        public const short SQL_TXN_ISOLATION = 108;
        public const short SQL_CURRENT_QUALIFIER = 109;
        public const short SQL_ODBC_CURSORS = 110;
        public const short SQL_QUIET_MODE = 111;
        public const short SQL_PACKET_SIZE = 112;

        public const short SQL_MODE_READ_WRITE = 0;
        public const short SQL_MODE_READ_ONLY = 1;

        /// <summary>
        /// Autocommit on is 1 and off is 0. The on value is declared first, unlike the order of the
        /// other pairs here.
        /// </summary>
        public const short SQL_AUTOCOMMIT_ON = 1;
        public const short SQL_AUTOCOMMIT_OFF = 0;

        public const short SQL_CUR_USE_IF_NEEDED = 0;
        public const short SQL_CUR_USE_ODBC = 1;
        public const short SQL_CUR_USE_DRIVER = 2;

        /// <summary>
        /// Parameter kinds are ordinals from 0 to 5, and SQL_RESULT_COL, at 3, sits between
        /// input-output and output.
        /// </summary>
        public const short SQL_PARAM_TYPE_UNKNOWN = 0;
        public const short SQL_PARAM_INPUT = 1;
        public const short SQL_PARAM_INPUT_OUTPUT = 2;
        public const short SQL_RESULT_COL = 3;
        public const short SQL_PARAM_OUTPUT = 4;
        public const short SQL_RETURN_VALUE = 5;

        /// <summary>
        /// Referential actions run from cascade 0 to set-default 4, as used in the update and
        /// delete rules of foreign key results.
        /// </summary>
        public const short SQL_CASCADE = 0;
        public const short SQL_RESTRICT = 1;
        public const short SQL_SET_NULL = 2;
        public const short SQL_NO_ACTION = 3;
        public const short SQL_SET_DEFAULT = 4;

        public const short SQL_PT_UNKNOWN = 0;
        public const short SQL_PT_PROCEDURE = 1;
        public const short SQL_PT_FUNCTION = 2;

        public const short SQL_BEST_ROWID = 1;
        public const short SQL_ROWVER = 2;

        public const short SQL_UNSEARCHABLE = 0;
        public const short SQL_LIKE_ONLY = 1;
        public const short SQL_ALL_EXCEPT_LIKE = 2;
        public const short SQL_SEARCHABLE = 3;

        public const short SQL_QUICK = 0;
        public const short SQL_ENSURE = 1;

        /// <summary>
        /// Positioned operations are ordinals from 0 to 4, and each maps to the SQL_POS_ bit
        /// 1&lt;&lt;n above.
        /// </summary>
        public const short SQL_POSITION = 0;
        public const short SQL_REFRESH = 1;
        public const short SQL_UPDATE = 2;
        public const short SQL_DELETE = 3;
        public const short SQL_ADD = 4;

        public const short SQL_LOCK_NO_CHANGE = 0;
        public const short SQL_LOCK_EXCLUSIVE = 1;
        public const short SQL_LOCK_UNLOCK = 2;

        /// <summary>
        /// Row status values run from 0 to 6. Success is 0, and success-with-info is 6, so a check
        /// for success alone misses 6.
        /// </summary>
        public const short SQL_ROW_SUCCESS = 0;
        public const short SQL_ROW_DELETED = 1;
        public const short SQL_ROW_UPDATED = 2;
        public const short SQL_ROW_NOROW = 3;
        public const short SQL_ROW_ADDED = 4;
        public const short SQL_ROW_ERROR = 5;
        public const short SQL_ROW_SUCCESS_WITH_INFO = 6;

        /// <summary>
        /// These are hex bit flags; bits 0x01, 0x02, 0x10, 0x20 and 0x800 are not defined. Flags
        /// combine with |: SIGNED|AUTOINC is 0x40|0x100 = 0x140, and (flags &amp; DBMSTYPE_MONEY)
        /// != 0 tests a single flag.
        /// </summary>
        public const int DBMSTYPE_CASESENS = 0x04;
        public const int DBMSTYPE_SEARCHABLE = 0x08;
        public const int DBMSTYPE_SIGNED = 0x40;
        public const int DBMSTYPE_MONEY = 0x80;
        public const int DBMSTYPE_AUTOINC = 0x100;
        public const int DBMSTYPE_NOTAUTOINC = 0x200;
        public const int DBMSTYPE_UPDATEABLE = 0x400;
        public const int DBMSTYPE_UPDATEABLEKNOWN = 0x1000;

        /// <summary>
        /// A negative static int, -95, outside the indicator markers -1 to -6 above and above every
        /// value SQL_LEN_DATA_AT_EXEC returns for a non-negative length.
        /// </summary>
        public static int LNA_NO_BIND = -95;

        /// <summary>
        /// Returns -100 - realLen, so a length of 0 gives -100 and 500 gives -600. Every
        /// non-negative length maps to -100 or lower, which keeps it apart from the small markers
        /// such as -1, -2 and -3. The original length comes back as -100 - result, for example -100
        /// - (-600) = 500. Above 2147483548 the subtraction passes int.MinValue and, in the default
        /// unchecked context, wraps to a large positive number.
        /// </summary>
        public static int SQL_LEN_DATA_AT_EXEC(int realLen)
        {
            return (-100 - realLen);
        }

        #endregion
    }
}
