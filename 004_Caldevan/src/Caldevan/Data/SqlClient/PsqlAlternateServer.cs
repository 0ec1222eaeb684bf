using System;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Holds one alternate server address. Host and port are fixed at construction and exposed
    /// read-only.
    /// </summary>
    internal class PsqlAlternateServer
    {
        private string m_host;
        private int    m_port;

        /// <summary>
        /// Construct a PsqlAlternateServer.
        /// </summary>
        /// <param name="host">host name or IP address of the server.  Defaults to local host.</param>
        /// <param name="portStr">port number of server.  Defaults to 1583.</param>
        internal PsqlAlternateServer(String host, String portStr)
        {
            // Set host name.
            //
            if (host == null)
            {
                m_host = "localhost";
            }
            else
            {
                m_host = host;
            }

            // Set port number.
            //
            if (portStr == null)
            {
                m_port = 1583;
            }
            else
            {
                // int.Parse throws on non-numeric or out-of-range text, so a bad port string fails
                // construction instead of falling back to the default port.
                m_port = int.Parse(portStr);
            }
        }

        /// <summary>
        /// Get the host name or IP address of the alternate server.
        /// </summary>
        internal String Host
        {
            get
            {
                return m_host;
            }
        }

        /// <summary>
        /// Get the port number of the alternate server.
        /// </summary>
        internal Int32 Port
        {
            get
            {
                return m_port;
            }
        }
    }
}
