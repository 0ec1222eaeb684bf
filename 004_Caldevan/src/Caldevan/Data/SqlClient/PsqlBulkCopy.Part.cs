using System;
using System.Collections.Generic;

using Core.Common;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Rest of PsqlBulkCopy: the copy shared by the WriteToServer overloads.
    /// </summary>
    public sealed partial class PsqlBulkCopy
    {
        /// <summary>
        /// Reads the destination table's columns from the server, then copies the source's rows
        /// into it with a BulkCopyRunner. A table without columns (or not found) is refused.
        /// </summary>
        private void Write(ValueReader provider)
        {
            if (_destinationTableName == null)
                throw CommonHelper.BulkCopyInvalidDestinationTable(null);

            LoadSchema(null);
            if (Columns.Count == 0)
                throw CommonHelper.BulkCopyInvalidDestinationTable(_destinationTableName);

            BulkCopyRunner runner = new BulkCopyRunner(this, null, Columns);
            runner.Execute(provider);
            runner.Complete();
        }
    }
}
