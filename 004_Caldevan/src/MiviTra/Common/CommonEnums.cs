/*
 * Internal enums shared by the common data layer: what happens when a statement is activated or
 * deactivated with respect to a statement cache, the kind of data reader in use, cache priorities,
 * and a three-valued flag.
 */
namespace MiviTra.Common
{
    internal enum CommonActivateStatementAction
    {
        CacheHit = 0,
        CacheReplace = 1,
        Spare = 2,
        Create = 3,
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
        DataRows = 17,
    }

    internal enum CommonDeactivateStatementAction
    {
        GoingInToCache = 0,
        BecomingTheSpare = 1,
        ReleaseOfDedicatedPrepare = 2,
        Closing = 3,
    }

    internal enum CommonStatementCachePriority
    {
        /// <summary>
        /// Values run from 0 to 5 in the declared order, ending with DoNotCache.
        /// </summary>
        ExplicitWithParams = 0,
        ExplicitNoParams = 1,
        ImplicitWithParams = 2,
        ImplicitNoParams = 3,
        Internal = 4,
        DoNotCache = 5,
    }

    /// <summary>
    /// NULL is 0, so an unset field or default(CommonTertiary) reads as NULL rather than FALSE.
    /// </summary>
    internal enum CommonTertiary
    {
        NULL = 0,
        FALSE = 1,
        TRUE = 2,
    }
}
