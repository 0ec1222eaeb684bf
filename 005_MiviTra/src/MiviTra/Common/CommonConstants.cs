/*
 * Declares three internal enumerations with explicit integer values: a parameter mode, a kind of
 * data reader or data source, and a three-valued flag whose zero value is NULL rather than FALSE.
 */
namespace MiviTra.Common
{
    internal enum CommonParameterMode
    {
        ANSI = 0,
        NativeByOrdinal = 1,
        NativeByName = 2
    }

    internal enum CommonDataReaderType
    {
        Unknown = 0,
        JalroNiaBulkDataFileReader = 1,
        JalroNiaDB2 = 2,
        JalroNiaOracle = 3,
        JalroNiaSQLServer = 4,
        JalroNiaSybase = 5,
        JalroNiaShadow = 6,
        JalroNiaMilevik = 7,
        MSOracle = 8,
        MSSqlClient = 9,
        MSOleDb = 10,
        MSOdbc = 11,
        CoreLabsOracle = 12,
        OracleODP = 13,
        IBMDB2 = 14,
        SybaseAseClient = 15,
        DataTable = 16,
        DataRows = 17
    }

    internal enum CommonTertiary
    {
        /// <summary>
        /// NULL is zero, so a field or array element of this type that is never assigned reads as
        /// NULL, not FALSE.
        /// </summary>
        NULL = 0,
        FALSE = 1,
        TRUE = 2
    }
}
