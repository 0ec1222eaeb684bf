/*
 * Holds an open flag and a list of items whose setters are private, so other code can read them
 * but only this class can replace them.
 */
namespace Caldevan.Data.SqlClient.Protocol
{
    using System.Collections.Generic;
    using System.Diagnostics;

    internal class ConnectionCache
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isOpen;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isPending;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<object> items;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isDirty;

        internal bool IsOpen { get => isOpen; private set => isOpen = value; }
        internal List<object> Items { get => items; private set => items = value; }
    }
}
