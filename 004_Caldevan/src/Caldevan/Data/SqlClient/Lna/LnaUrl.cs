/*
 * Holds the host, port and string encoding used to reach a server, all fixed at construction. The
 * timeout is set only by its initializer, so it is always 15000.
 */
using System.Data.Common;
using System.Text;

namespace Caldevan.Data.SqlClient.Lna
{
    internal class LnaUrl {
            private string m_host;
            private int m_port;
            private int m_timeout = 15000;
            private Encoding m_enc;
            internal string Host { get {return m_host;} }
            internal int Port { get {return m_port;} }
            internal int Timeout { get {return m_timeout;} }
            internal Encoding Encoding { get {return m_enc;} }
            internal LnaUrl (
                string host,
                int port,
                Encoding enc) {
                    m_host = host;
                    m_port = port;

                    // Callers may pass null to get LnaConstants.LNA_STR_ENCODING instead of
                    // choosing an encoding.
                    if (enc == null) {
                        m_enc = LnaConstants.LNA_STR_ENCODING;
                    } else {
                        m_enc = enc;
                    }
            }
    }
}
