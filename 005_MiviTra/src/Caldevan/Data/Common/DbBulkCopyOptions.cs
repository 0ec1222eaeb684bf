using System;
using System.Security;
using System.Data.Common;

namespace Caldevan.Data.Common 
{
    /// <summary>
    /// Specifies options for bulk copy operations.
    /// </summary>
    [Flags()]
    public enum DbBulkCopyOptions
    {
        /// <summary>
        /// Default options for bulk copy processing
        /// </summary>
        Default = 0,
        /// <summary>
        /// Defines that the insert should keep identity values from the source.
        /// </summary>
        KeepIdentity = 1,
        /// <summary>
        /// Defines that constraints should be checked before attempting the insert.
        /// </summary>
        CheckConstraints = 2,
        /// <summary>
        /// Defines that the destination table should be locked during the copy.
        /// </summary>
        TableLock = 4,
        /// <summary>
        /// Defines that nulls in the data source should be kept as nulls.
        /// </summary>
        KeepNulls = 8,
        /// <summary>
        /// Defines that insert triggers should be fired.
        /// </summary>
        FireTriggers = 16,
        /// <summary>
        /// Defines that each batch runs in its own internal transaction.
        /// </summary>
        UseInternalTransaction = 32,
        /// <summary>
        /// Specifies that existing rows in the destination table should be truncated (deleted)
        /// before the incoming data is written.
        /// </summary>
        Truncate = 64,
    }        
}
