/*
 * Holds a server's host name and UDP port, normalising both inputs. A null, empty or whitespace
 * host becomes localhost, and a missing or unparsable port becomes 1583.
 */
using System;

using Core.Common;


namespace Caldevan.Data.SqlClient {
    class ServerEndpoint { // Known Caldevan server
        System.String host; // host 
        System.Int32 port; // UDP port number 

        internal ServerEndpoint(System.String host, // Network host-name of the Caldevan server 
            System.String udpPort) // UDP port for broadcasts 
        {

            if ((System.String.IsNullOrEmpty(host))
                 || (CommonHelpers.IsNullOrWhitespace(host))) {
                this.host = "localhost";
            }
            else {
                this.host = host;
            }
            if ((System.String.IsNullOrEmpty(udpPort))
                 || (CommonHelpers.IsNullOrWhitespace(udpPort))) {
                this.port = 1583;
            }
            else {
                // Parsing uses the current culture. Any parse failure, including overflow, falls
                // back to 1583, but a parsed value such as -5 or 70000 is kept as given.
                try {
                    this.port = System.Int32.Parse(udpPort);
                }
                catch {
                    this.port = 1583;
                }
            }
        }

        internal System.String Host {
            get {
                return this.host;
            }

            private set {
                this.host = value;
            }
        }

        internal System.Int32 Port {
            get {
                return this.port;
            }

            private set {
                this.port = value;
            }
        }
    }
}
