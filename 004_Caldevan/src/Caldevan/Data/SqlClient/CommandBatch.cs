/*
 * Holds what a command batch works on: the ServerConnection and CommandState given to the
 * constructor, plus a StringCollection and an ArrayList. The constructor creates both collections
 * empty, and no other member here reads or changes them.
 */
using System;
using System.Collections;
namespace Caldevan.Data.SqlClient
{
    /// <exclude />

    class CommandBatch
    {
        internal const String SourceRevision = "$Revision$";

        private System.Collections.Specialized.StringCollection statements;

        private ArrayList items;

        private ServerConnection connection;

        private CommandState command;

        public CommandBatch(ServerConnection pvi_ServerConnection, CommandState pvi_PsqlCommand)
        {
            connection = pvi_ServerConnection;
            command = pvi_PsqlCommand;
            statements = new System.Collections.Specialized.StringCollection();
            items = new ArrayList();
        }
    }
}
