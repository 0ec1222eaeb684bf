/*
 * Carries the running count of copied rows to PsqlRowsCopied handlers and lets a handler set
 * Abort, which PsqlBulkCopy.NotifyRowsCopied returns to its caller.
 */
using System;
using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
	/// <exclude/>
    public class PsqlRowsCopiedEventArgs : EventArgs
    {
		private bool abort;
		private long rowsCopied;

		public PsqlRowsCopiedEventArgs(long rowsCopied)
		{
		    this.rowsCopied = rowsCopied;
		}

        public bool Abort
        {
            get { return abort; }
            set { abort = value; }
        }

        public long RowsCopied
        {
            get { return rowsCopied; }
        }
    };
}
