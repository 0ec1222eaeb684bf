/*
 * Holds per-command state for prepared statements: a fresh parameter collection, a list of
 * PreparedStatement objects with a Hashtable beside it, and the connection and timeout copied from
 * the command it was made for. Property setters are private, so only the constructor and Dispose
 * change these references. IsBound starts false and is the only field writable from outside.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Caldevan.Data.Common;
using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
    internal sealed class CommandContext : IDisposable
    {
        /// <summary>
        /// The backing fields are hidden from debugger windows, so only the properties show.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PsqlParameterCollection parameters;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int commandTimeout;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private List<PreparedStatement> statements;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Hashtable statementMap;
        private int statementIndex;

        internal bool IsBound;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PsqlConnection connection;

        internal PsqlParameterCollection Parameters
        {
            get
            {
                return parameters;
            }

            private set
            {
                parameters = value;
            }
        }

        internal int CommandTimeout
        {
            get
            {
                return commandTimeout;
            }

            private set
            {
                commandTimeout = value;
            }
        }

        internal List<PreparedStatement> Statements
        {
            get
            {
                return statements;
            }

            private set
            {
                statements = value;
            }
        }

        internal Hashtable StatementMap
        {
            get
            {
                return statementMap;
            }

            private set
            {
                statementMap = value;
            }
        }

        internal PsqlConnection Connection
        {
            get
            {
                return connection;
            }

            private set
            {
                connection = value;
            }
        }

        internal CommandContext(PsqlCommand command)
        {
            IsBound = false;
            Statements = new List<PreparedStatement>();
            Parameters = new PsqlParameterCollection();
            StatementMap = new Hashtable();

            // With a null command, Connection stays null and CommandTimeout stays 0. The timeout
            // is a snapshot, so later changes to the command's CommandTimeout are not seen here.
            if (command != null)
            {
                Connection = command.Connection;
                CommandTimeout = command.CommandTimeout;
            }
        }

        /// <summary>
        /// Dispose only drops references and does not close the connection. After it runs, every
        /// reference property returns null, while CommandTimeout keeps its value. A second call
        /// just assigns null again.
        /// </summary>
        public void Dispose()
        {
            Connection = null;
            Parameters = null;
            Statements = null;
            StatementMap = null;
        }
    }
}
