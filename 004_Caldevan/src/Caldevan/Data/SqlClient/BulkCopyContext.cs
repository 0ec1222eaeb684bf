/*
 * Bundles the state of one bulk operation. The constructor takes the timeout and connection from
 * an optional command and always creates an empty parameter collection, snapshot list and
 * hashtable cache. Dispose only drops these references.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Core.Common;


namespace Caldevan.Data.SqlClient
{
    sealed partial class BulkCopyContext : IDisposable
    {
        PsqlParameterCollection parameters;
        System.Int32 commandTimeout;
        List<CommandSnapshot> snapshots;
        Hashtable cache;
        System.Int32 count;
        internal System.Boolean isClosed;
        PsqlConnection connection;

		internal PsqlParameterCollection Parameters {
            get { return parameters; }
            private set { parameters = value; }
        }

        internal System.Int32 CommandTimeout {
            get { return commandTimeout; }
            private set { commandTimeout = value; }
        }

        internal List<CommandSnapshot> Snapshots {
            get { return snapshots; }
            private set { snapshots = value; }
        }

        internal Hashtable Cache {
            get { return cache; }
            private set { cache = value; }
        }

        internal PsqlConnection Connection {
            get { return connection; }
            private set { connection = value; }
        }

        /// <summary>
        /// With a null command, commandTimeout stays 0 and connection stays null. The three
        /// collections are still created, so Parameters, Snapshots and Cache return empty objects
        /// rather than null until Dispose.
        /// </summary>
        internal BulkCopyContext(PsqlCommand command)
        {
            this.snapshots = new List<CommandSnapshot>();
            this.parameters = new PsqlParameterCollection();
            this.cache = new System.Collections.Hashtable();
            if(command != null) {
                this.commandTimeout = command.CommandTimeout;
                this.connection = command.Connection;
            }
        }

        /// <summary>
        /// Only clears references: the connection is not closed or disposed here. Afterwards the
        /// collection properties return null, while count and isClosed keep their values.
        /// </summary>
        public void Dispose()
        {
            this.connection = null;
            this.parameters = null;
            this.snapshots = null;
            this.cache = null;
        }
    }
}
