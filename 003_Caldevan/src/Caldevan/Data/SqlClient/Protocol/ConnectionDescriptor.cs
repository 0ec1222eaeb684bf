/*
 * Pairs a server address with connect data and formats both, followed by a client identity, inside
 * one "(DESCRIPTION=...)" string built from each part's ToString.
 */
namespace Caldevan.Data.SqlClient.Protocol
{
    internal class ConnectionDescriptor
    {
        internal const string RevisionTag = "$Revision$";
        private ServerAddress address;
        private ConnectData data;

        internal ConnectionDescriptor()
        {
            // Null arguments make both parts use their defaults: host "localhost", port 1583, DSN
            // "DEMODATA" and no server mode.
            address = new ServerAddress(null, null);
            data = new ConnectData(null, null);
        }

        internal ConnectionDescriptor(string host, string port, string dsn, string serverType)
        {
            address = new ServerAddress(host, port);
            data = new ConnectData(dsn, serverType);
        }

        internal ConnectionDescriptor(ServerAddress xa, ConnectData xb)
        {
            address = xa;
            data = xb;
        }

        internal ServerAddress Address { get { return address; } }

        /// <summary>
        /// Data can be replaced after construction; Address cannot.
        /// </summary>
        internal ConnectData Data { get { return data; } set { data = value; } }

        internal string Format(ClientIdentity daInfo)
        {
            return string.Format("(DESCRIPTION={0}{1}{2})", address, data, daInfo);
        }
    }
}
