/*
 * Turns optional host and port strings into a host name and port number, falling back to localhost
 * and 1583.
 */
using System.Diagnostics;
using Caldevan.Data.Common;
using DataAccess.Common;

namespace Caldevan.Data.SqlClient
{
    internal class ServerAddress
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string host;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int port;

        internal string Host
        {
            get
            {
                return host;
            }

            private set
            {
                host = value;
            }
        }

        internal int Port
        {
            get
            {
                return port;
            }

            private set
            {
                port = value;
            }
        }

        internal ServerAddress(string hostName, string portNumber)
        {
            // The || short-circuits, so IsBlank is only called on a non-empty string.
            if (string.IsNullOrEmpty(hostName) || CommonUtilities.IsBlank(hostName))
            {
                Host = "localhost";
            }
            else
            {
                Host = hostName;
            }

            // Missing or blank port text gives 1583 without any parsing.
            if (string.IsNullOrEmpty(portNumber) || CommonUtilities.IsBlank(portNumber))
                Port = 1583;
            else
            {
                // Any exception from int.Parse, as for "abc" or for "99999999999", which overflows
                // int, gives 1583 instead of an error.
                try
                {
                    Port = int.Parse(portNumber);
                }
                catch
                {
                    Port = 1583;
                }
            }
        }
    }
}
