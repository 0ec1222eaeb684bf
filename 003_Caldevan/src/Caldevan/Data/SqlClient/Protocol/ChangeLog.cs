using System.Collections.Generic;

namespace Caldevan.Data.SqlClient.Connector
{
    /// <summary>
    /// Holds a list of row records that is exposed only for reading. Rows stays null until Read
    /// fills it.
    /// </summary>
    internal partial class DeletionSet
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Collections.Generic.List<RowRecord> rows;
        internal System.Collections.Generic.List<RowRecord> Rows { get => rows; private set => rows = value; }
        public DeletionSet()
        {
        }
    }
}
