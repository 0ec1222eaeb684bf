/*
 * Internal enums for bulk-copy column mapping (ordinal or name on each side), the kind of a parsed
 * argument, the .NET type used for time values, and the transaction state.
 */
namespace Caldevan.Data.SqlClient
{
    internal enum BulkCopyColumnMappingType
    {
        Undefined = 0,
        OrdinalOrdinal = 1,
        NameOrdinal = 2,
        OrdinalName = 3,
        NameName = 4,
    }

    internal enum PsqlArgumentType
    {
        EXPRESSION = 0,
        USER_PARAMETER = 1,
        CURSOR_PARAMETER = 2,
    }

    internal enum PsqlTimeType
    {
        TimeSpan = 0,
        DateTime = 1,
    }

    internal enum PsqlTransactionState
    {
        AutoCommit = 0,
        ManualCommit = 1,
        LocalStarted = 2,
    }
}
