using System.Collections.Generic;

namespace Caldevan.Data.SqlClient.Protocol
{
    /// <summary>
    /// Holds a list of row records that is exposed only for reading. It is never assigned in the
    /// shown code, so Rows stays null after construction.
    /// </summary>
    internal class ChangeLog
    {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Collections.Generic.List<RowRecord> rows;
        internal System.Collections.Generic.List<RowRecord> Rows { get => rows; private set => rows = value; }
        public ChangeLog()
        {
        }
    }
}
