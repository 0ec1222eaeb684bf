/*
 * Declares internal enumerations for provider settings (bulk-load protocol, pool behavior and size
 * cap, CSV column types, schema options, statement caching, sort direction, transaction scope,
 * value kinds) and a struct that overlays a long and a double.
 */
namespace MiviTra.Common {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Auto is 0, so it is the value of an unset field.
    /// </summary>
    internal enum CommonBulkLoadProtocol {
        Auto = 0,
        Bulk = 1,
        Standard = 2,
    }

    /// <summary>
    /// Default is 6, not 0, so an unset field holds Fifo rather than Default.
    /// </summary>
    internal enum CommonConnectionPoolBehavior {
        Fifo = 0,
        LeastRecentlyUsed = 1,
        Lifo = 2,
        MostRecentlyUsed = 3,
        MostFrequentlyUsed = 4,
        LeastFrequentlyUsed = 5,
        Default = 6,
    }

    internal enum CommonCsvDbType {
        Char = 0,
        VarChar = 1,
        LongVarChar = 2,
        UnicodeChar = 3,
        UnicodeVarChar = 4,
        UnicodeLongVarChar = 5,
        Decimal = 6,
        Bit = 7,
        TinyInt = 8,
        SmallInt = 9,
        Integer = 10,
        BigInt = 11,
        UnsignedTinyInt = 12,
        UnsignedSmallInt = 13,
        UnsignedInteger = 14,
        UnsignedBigInt = 15,
        DecFloat16 = 16,
        DecFloat34 = 17,
        SinglePrecision = 18,
        DoublePrecision = 19,
        Binary = 20,
        VarBinary = 21,
        LongVarBinary = 22,
        Date = 23,
        Time = 24,
        DateTime = 25,
        DateTimeWithTz = 26,
        IntervalMonth = 27,
        IntervalYear = 28,
        IntervalYearToMonth = 29,
        IntervalDay = 30,
        IntervalHour = 31,
        IntervalMinute = 32,
        IntervalSecond = 33,
        IntervalDayToHour = 34,
        IntervalDayToMinute = 35,
        IntervalDayToSecond = 36,
        IntervalHourToMinute = 37,
        IntervalHourToSecond = 38,
        IntervalMinuteToSecond = 39,
        Guid = 40,
        XmlText = 41,
        XmlBinary = 42,
    }

    /// <summary>
    /// HardCap is 0 and therefore the value of an unset field.
    /// </summary>
    internal enum CommonMaxPoolSizeBehavior {
        HardCap = 0,
        SoftCap = 1,
    }

    /// <summary>
    /// A flags type whose members combine with bitwise OR. ShowObjectsIgnoringPermissions and
    /// IgnoreUserPermissions share 128 and are the same value, and ShowAll at -1 sets every bit, so
    /// it includes every flag.
    /// </summary>
    [Flags]
    internal enum CommonSchemaOptions {
        ShowDescriptions = 1,
        IncludeSynonyms = 2,
        ShowColumnDefaults = 4,
        ShowParameterDefaults = 8,
        FixParameterDirections = 16,
        ShowProcedureDefinitions = 32,
        ShowViewDefinitions = 64,
        ShowObjectsIgnoringPermissions = 128,
        IgnoreUserPermissions = 128,
        ShowAll = -1,
    }

    internal enum CommonStatementCacheMode {
        ExplicitOnly = 0,
        Auto = 1,
    }

    internal enum CommonSortDirection {
        Ascending = 0,
        Descending = 1,
        Unsorted = 2,
    }

    /// <summary>
    /// Shares the bits of a 64-bit integer and a double.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct NumericUnion {
        /// <summary>
        /// Both fields start at offset 0, so writing AsDouble and reading AsLong gives the IEEE 754
        /// bit pattern; for example 1.0 reads as 0x3FF0000000000000.
        /// </summary>
        [FieldOffset(0)]
        internal long AsLong;
        [FieldOffset(0)]
        internal double AsDouble;
    }

    /// <summary>
    /// Local is 0 and therefore the value of an unset field.
    /// </summary>
    internal enum CommonTransactionScope {
        Local = 0,
        Global = 1,
        Distributed = 2,
    }

    internal enum CommonValueType {
        Byte = 0,
        SByte = 1,
        Int16 = 2,
        UInt16 = 3,
        Int32 = 4,
        UInt32 = 5,
        Int64 = 6,
        UInt64 = 7,
        Single = 8,
        Double = 9,
        Decimal = 10,
        Boolean = 11,
        Char = 12,
        String = 13,
        DateTime = 14,
        TimeSpan = 15,
        Object = 16,
        Binary = 17,
    }
}
