/*
 * Declares the public and internal enums and the four event delegate types of the SqlClient
 * namespace, with no executable code. The public enums cover provider data types, bulk-copy
 * options, close, parameter, row and statement-cache behaviours, and the delegates share the usual
 * (sender, args) event signature. The internal enums name connection phases, transaction modes,
 * cache levels, retry, logging, date, time and special-value handling, and field kinds. Most
 * members carry explicit numbers, so renumbering one changes any value stored or compared as an
 * integer.
 */
using DataAccess.Common;
using System;
using System.Data.Common;
using System.Security;

namespace Caldevan.Data.SqlClient
{
    public enum PsqlDbType
    {
        /// <summary>
        /// Numbering starts at 1, so default(PsqlDbType), which is 0, is not a named type.
        /// </summary>
        BFloat4 = 1,
        BFloat8 = 2,
        BigInt = 3,
        Binary = 4,
        Bit = 5,
        Char = 6,
        Currency = 7,
        Date = 8,
        DateTime = 9,
        Decimal = 10,
        Double = 11,
        Float = 12,
        Identity = 13,
        Integer = 14,
        LongVarBinary = 15,
        LongVarChar = 16,
        Money = 17,
        Numeric = 18,
        NumericSA = 19,
        NumericSTS = 20,
        Real = 21,
        SmallIdentity = 22,
        SmallInt = 23,
        Time = 24,
        Timestamp = 25,
        TinyInt = 26,
        UBigInt = 27,
        Guid = 28,
        UInteger = 29,
        USmallInt = 30,
        UTinyInt = 31,
        VarChar = 32,
        NChar = 33,
        NVarChar = 34,
        NLongVarChar = 35,
        BigIdentity = 36,
        Timestamp2 = 37,
        AutoTimestamp = 38
    }

    [Flags]
    public enum PsqlBulkCopyOptions
    {
        Default = 0x00,
        /// <summary>
        /// The two options are single bits, 0x20 and 0x40, so they combine with |; Default sets no
        /// bit.
        /// </summary>
        UseInternalTransaction = (1 << 5),
        Truncate = (1 << 6)
    }

    public enum PsqlCloseBehavior
    {
        Default = 0,
        /// <summary>
        /// DoNotPool takes the implicit value 1.
        /// </summary>
        DoNotPool
    }

    public enum PsqlParameterStatus
    {
        OK = 0,
        /// <summary>
        /// Value 1 is left unnamed, so only 0 and 2 are named statuses.
        /// </summary>
        Null = 2
    }

    public enum PsqlRowStatus
    {
        OK   = 0,
        Failed,
    }

    public enum PsqlStatementCacheBehavior
    {
        /// <summary>
        /// Allow the statement cache to control where the command will be executed with the peristence of the command
        /// </summary>
        Implicit,

        /// <summary>
        /// Always enable the statement cache for command
        /// </summary>
        Cache,

        /// <summary>
        /// Never enable the statement cache for command
        /// </summary>
        DoNotCache,
    }

    /// <summary>
    /// The four handlers follow the standard event pattern of a sender plus an event-args object.
    /// </summary>
    public delegate void PsqlInfoMessageEventHandler(object sender, PsqlInfoMessageEventArgs e);
    public delegate void PsqlRowsCopiedEventHandler(object sender, PsqlRowsCopiedEventArgs e);
    public delegate void PsqlRowUpdatedEventHandler(object sender, PsqlRowUpdatedEventArgs e);
    public delegate void PsqlRowUpdatingEventHandler(object sender, PsqlRowUpdatingEventArgs e);

    internal enum ConnectionPhase
    {
        None = 0,
        Pending = 1,
        Active = 2,
        Closed = 3,
        Faulted = 4
    }

    internal enum TransactionMode
    {
        Local = 0,
        Distributed = 1,
        Nested = 2
    }

    internal enum CacheLevel
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4
    }

    internal enum PsqlFlag
    {
        /// <summary>
        /// Disabled is 0 although listed second, so a default PsqlFlag is Disabled.
        /// </summary>
        Enabled = 1,
        Disabled = 0
    }

    internal enum PsqlRetryMode
    {
        Immediate = 0,
        Deferred = 1,
        Manual = 2
    }

    internal enum PsqlLogLevel
    {
        Off = 0,
        Errors = 1,
        Verbose = 2
    }

    internal enum DateFormatKind
    {
        DateTime = 0,
        String = 1
    }

    internal enum TimeKind
    {
        TimeSpan = 0,
        DateTime = 1
    }

    internal enum SpecialValueMode
    {
        Auto = 0,
        Nothing = 1
    }

    internal enum PsqlFieldType
    {
        /// <summary>
        /// Each BitN member has the value N, from 0 to 32.
        /// </summary>
        Bit0 = 0,
        Bit1 = 1,
        Bit2 = 2,
        Bit3 = 3,
        Bit4 = 4,
        Bit5 = 5,
        Bit6 = 6,
        Bit7 = 7,
        Bit8 = 8,
        Bit9 = 9,
        Bit10 = 10,
        Bit11 = 11,
        Bit12 = 12,
        Bit13 = 13,
        Bit14 = 14,
        Bit15 = 15,
        Bit16 = 16,
        Bit17 = 17,
        Bit18 = 18,
        Bit19 = 19,
        Bit20 = 20,
        Bit21 = 21,
        Bit22 = 22,
        Bit23 = 23,
        Bit24 = 24,
        Bit25 = 25,
        Bit26 = 26,
        Bit27 = 27,
        Bit28 = 28,
        Bit29 = 29,
        Bit30 = 30,
        Bit31 = 31,
        Bit32 = 32
    }
}
