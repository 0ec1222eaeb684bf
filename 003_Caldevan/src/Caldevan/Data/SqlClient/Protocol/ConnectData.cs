/*
 * Turns a data-source name and a server-type word into a "(CONNECT_DATA=...)" clause, writing only
 * the parts that are non-empty. The server mode is parsed once in the constructor and mapped back
 * to its word when formatting.
 */
namespace Caldevan.Data.SqlClient.Protocol
{
    using System.Text;

    internal class ConnectData
    {
        internal const string RevisionTag = "$Revision$";
        private string serverDsn = string.Empty;
        private LnaMode mode = LnaMode.Busy;
        private string globalName = string.Empty;
        private string instanceName = string.Empty;
        private string rdbDatabase = string.Empty;

        internal ConnectData(string dsn, string serverType)
        {
            // Matching ignores case: null or empty gives Busy, "dedicated" gives Connected and
            // "Shared" gives Disconnected; any other text throws before the DSN is stored.
            if (string.IsNullOrEmpty(serverType))
            {
                mode = LnaMode.Busy;
            }
            else if (string.Compare("DEDICATED", serverType, true) == 0)
            {
                mode = LnaMode.Connected;
            }
            else if (string.Compare("SHARED", serverType, true) == 0)
            {
                mode = LnaMode.Disconnected;
            }
            else
            {
                throw PsqlException.a(PsqlFieldType.Bit14);
            }
            // Only null is replaced with the default name; an empty string is kept as given, and
            // ToString then leaves out the ServerDSN part.
            if (dsn == null)
            {
                serverDsn = "DEMODATA";
            }
            else
            {
                serverDsn = dsn;
            }
        }

        /// <summary>
        /// Never null, because the constructor substitutes the default name for a null DSN.
        /// </summary>
        internal string ServerDsn { get { return serverDsn; } }

        internal LnaMode Mode { get { return mode; } }

        internal string GlobalName { get { return globalName; } }

        internal string InstanceName { get { return instanceName; } }

        internal string RdbDatabase { get { return rdbDatabase; } }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("(CONNECT_DATA=");
            if (serverDsn != string.Empty)
            {
                builder.AppendFormat("(ServerDSN={0})", serverDsn);
            }
            if (globalName != string.Empty)
            {
                builder.AppendFormat("(GLOBAL_NAME={0})", globalName);
            }
            if (instanceName != string.Empty)
            {
                builder.AppendFormat("(INSTANCE_NAME={0})", instanceName);
            }
            if (rdbDatabase != string.Empty)
            {
                builder.AppendFormat("(RDB_DATABASE={0})", rdbDatabase);
            }
            // Busy is the no-mode state, so no SERVER part is written for it. Example: dsn null
            // and type "shared" give "(CONNECT_DATA=(ServerDSN=DEMODATA)(SERVER=SHARED))".
            if (mode != LnaMode.Busy)
            {
                builder.AppendFormat("(SERVER={0})", mode == LnaMode.Connected ? "DEDICATED" : "SHARED");
            }
            builder.Append(")");
            return builder.ToString();
        }
    }
}
