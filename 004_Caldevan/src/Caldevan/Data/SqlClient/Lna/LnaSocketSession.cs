/*
 * Runs one TCP connection for the Lna protocol: it opens the socket, exchanges a fixed 255-byte
 * handshake block, optionally negotiates Blowfish wire encryption, and then sends numbered
 * requests and reads each response in turn. Callers must call Open, then Handshake, then Request.
 * The open flag, the two streams, the request counter and the encryption state are shared by all
 * of these. Once Handshake sets usingEncryption, every later request is written and read through
 * the same Blowfish instance.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;
using Blowfish_NET;

namespace Caldevan.Data.SqlClient.Lna
{
    internal class LnaSocketSession : LnaSession
    {
        public enum BlowfishStreamMode
        {
            Read, Write
        }

        private const int SOCKET_TIMEOUT = 60000;

        /// <summary>
        /// The client string sent at the start of every handshake block.
        /// </summary>
        static string INITIAL_ENCRYPTION_STR = "Client string for PARC version 1 Wire Encryption version 1";
        /// <summary>
        /// Handshake replies containing this substring are taken to mean the server supports wire
        /// encryption.
        /// </summary>
        static string ENCRYPTION_STR = " Wire Encryption version 1";
        static byte[] INITIAL_ENCRYPTION_BYTES = null;

        static readonly byte[] signature = { 0x43, 0x45, 0x53, 0x50 };

        /// <summary>
        /// Session key from the encryption negotiation; it is used to build mBlowfish.
        /// </summary>
        public byte[] skey;
        internal TcpClient m_socket;
        private LnaUrl  m_url;
        private Stream  m_in;
        private Stream  m_out;
        /// <summary>
        /// Sequence number for the next request; it is reset to 0 on each Open.
        /// </summary>
        private short   m_curReqNum;
        private bool    m_open;
        private bool    m_log;
        /// <summary>
        /// Set only by a successful negotiation in Handshake; it switches DoRequest to the
        /// encrypted write and read paths.
        /// </summary>
        public bool     usingEncryption;
        public Blowfish mBlowfish;
        private PsqlEncrypt m_encrypt;
        private PsqlEncryption m_encryption;
        private PsqlTimestampType m_tsastring;
        private PsqlTimeType m_timetype;
        private bool m_tcpnodelay;
        internal int m_SocketReceiveBufferSize;
        internal int m_SocketSendBufferSize;
        internal PsqlStatistics Statistics;

        internal LnaSocketSession(LnaUrl url, PsqlEncrypt encrypt, PsqlEncryption encryption, 
                                    PsqlTimestampType tsastring, PsqlTimeType timetype, bool TCPNoDelay, bool log,
                                    int SocketReceiveBufferSize, int SocketSendBufferSize)
        {
            m_url = url;
            m_log = log;
            m_encrypt = encrypt;
            m_encryption = encryption;
            m_tsastring = tsastring;
            m_timetype = timetype;
            m_tcpnodelay = TCPNoDelay;
            m_SocketReceiveBufferSize = SocketReceiveBufferSize;
            m_SocketSendBufferSize = SocketSendBufferSize;
            // The static byte form of the initial string is rebuilt from the same constant each
            // time a session is constructed.
            INITIAL_ENCRYPTION_BYTES = LnaConstants.LNA_STR_ENCODING.GetBytes(INITIAL_ENCRYPTION_STR);
        }

        /// <summary>
        /// The finalizer releases the socket through Close, which does nothing if the session is
        /// already closed.
        /// </summary>
        ~LnaSocketSession()
        {
            Close();
        }

        /// <summary>
        /// Connects only while closed, so repeated calls on an open session change nothing. A
        /// buffer size of 0 or less leaves the TcpClient default in place.
        /// </summary>
        public virtual void Open()
        {
            lock (this)
            {
                if (!m_open)
                {
                    // This TcpClient constructor connects straight away and throws if the host
                    // cannot be reached, in which case m_open stays false.
                    m_socket = new TcpClient(m_url.Host, m_url.Port);
                    m_socket.NoDelay = m_tcpnodelay;
                    if (m_SocketReceiveBufferSize > 0)
                        m_socket.ReceiveBufferSize = m_SocketReceiveBufferSize;
                    if (m_SocketSendBufferSize > 0)
                        m_socket.SendBufferSize = m_SocketSendBufferSize;

                    // Only the send timeout comes from the URL; no receive timeout is set here.
                    m_socket.SendTimeout = m_url.Timeout;

                    // The streams are assigned whether or not logging is on.
                    {
                        m_in = m_socket.GetStream();
                        m_out = m_socket.GetStream();
                    }
                    m_curReqNum = 0;
                    m_open = true;
                }
            }
        }

        /// <summary>
        /// Clears m_open before closing the streams, so IsClosed and Request see the session as
        /// closed at once.
        /// </summary>
        public virtual void Close()
        {
            lock (this)
            {
                if (m_open == true)
                {
                    m_open = false;
                    m_in.Close();
                    m_out.Close();
                    m_socket.Close();
                }
            }
        }

        public virtual bool IsClosed()
        {
            bool retval;
            lock (this)
            {
                retval = (!m_open);
            }
            return retval;
        }
        
        /// <summary>
        /// Sends 255 bytes and reads exactly 255 bytes back, then decides on encryption from the
        /// reply. Requires an open session.
        /// </summary>
        public virtual string Handshake(string protocol)
        {
            if (m_open == false)
            {
                throw PsqlException.create(PsqlExceptionReason.ERR_LNA_SESSION_CLOSED);
            }
            int handshake_size = 255;
            // A protocol whose encoded form is longer than 255 bytes makes Array.Copy throw.
            byte[] buf = new byte[handshake_size];
            if (protocol != null)
            {
                byte[] protobytes = LnaConstants.LNA_STR_ENCODING.GetBytes(protocol);
                int len = protobytes.Length;
                Array.Copy(protobytes, 0, buf, 0, len);
            }
            // The initial encryption string is copied over the start of the buffer after any
            // protocol bytes. The block sent therefore begins with that string, and only protocol
            // bytes past its length remain.
            Array.Copy(INITIAL_ENCRYPTION_BYTES, 0, buf, 0, INITIAL_ENCRYPTION_BYTES.Length);
            m_out.Write(buf, 0, buf.Length);
            try
            {
                BinaryReader @in = new BinaryReader(this.m_in);
                int read = 0;
                // Read may return fewer bytes than asked for, so it loops until all 255 have
                // arrived. A return of 0 or less means the stream ended and is reported as a link
                // failure.
                while (read < buf.Length)
                {
                    int n = this.m_in.Read(buf, read, buf.Length - read);
                    if (n <= 0)
                        throw PEM.CommunicationLinkFailure(new EndOfStreamException());
                    read += n;
                }

                bool serverHasEncryption = this.serverHasWireEncryption(buf);
                if (serverHasEncryption)
                {
                    // Start the encryption protocol
                    Context cont = new Context(m_in, m_out);
                    // Maps the connection setting to the negotiation mode; any value other than
                    // Always or Never means encrypt if needed.
                    if (m_encrypt == PsqlEncrypt.Always)
                        cont.client_whenEncrypt = Context.ENCRYPTION_ALWAYS;
                    else if (m_encrypt == PsqlEncrypt.Never)
                        cont.client_whenEncrypt = Context.ENCRYPTION_NO;
                    else
                        cont.client_whenEncrypt = Context.ENCRYPTION_IF_NEEDED;

                    // A level other than High, Medium or Weak leaves client_encryptLevel at the
                    // Context default.
                    if (m_encryption == PsqlEncryption.High)
                        cont.client_encryptLevel = Context.HIGH_ENCRYPTION;
                    else if (m_encryption == PsqlEncryption.Medium)
                        cont.client_encryptLevel = Context.MEDIUM_ENCRYPTION;
                    else if (m_encryption == PsqlEncryption.Weak)
                        cont.client_encryptLevel = Context.WEAK_ENCRYPTION;

                    // Negotiates over the same streams. Only a true result turns on encryption and
                    // creates the cipher from the negotiated key.
                    bool done_encrypt = cont.initiate(null, null);
                    if (done_encrypt == true)
                    {
                        usingEncryption = true;
                        skey = new byte[cont.keysize];
                        skey = cont.skeySpec;
                        this.mBlowfish = new Blowfish(skey);
                    }
                }

                // With Always, a session that ends up unencrypted is closed here, whether the
                // server lacked encryption or the negotiation failed.
                if (m_encrypt == PsqlEncrypt.Always && !usingEncryption)
                {
                    Close();
                    throw PEM.CommunicationLinkFailure(new IOException("Wire encryption is required but was not established with the server."));
                }
            }
            catch
            {
                throw;
            }
            // The reply buffer itself is decoded and trimmed as the server's handshake string.
            return LnaConstants.LNA_STR_ENCODING.GetString(buf).Trim();
        }

        /// <summary>
        /// For functions 10 and 18, a closed session returns null. For every other function, a
        /// closed session throws.
        /// </summary>
        public virtual LnaResponse Request(LnaRequest req)
        {
            if (req.Function == 10 ||
                        req.Function == 18)
            {
                if (m_open == false)
                {
                    return null;
                }
            }
            if (m_open == false)
            {
                throw PsqlException.create(PsqlExceptionReason.ERR_LNA_SESSION_CLOSED);
            }
            LnaResponse res = new LnaResponse();
            DoRequest(req, res);
            return res;
        }

        /// <summary>
        /// Same checks as the other overload, but it reuses the caller's response object after
        /// ReInit.
        /// </summary>
        public virtual LnaResponse Request(LnaRequest req, LnaResponse res)
        {
            if (req.Function == 10 ||
                        req.Function == 18)
            {
                if (m_open == false)
                {
                    return null;
                }
            }
            if (m_open == false)
            {
                throw PsqlException.create(PsqlExceptionReason.ERR_LNA_SESSION_CLOSED);
            }
            res.ReInit();
            DoRequest(req, res);
            return res;
        }

        private void DoRequest(LnaRequest req, LnaResponse res)
        {
            Stream instream = null;
            int reqNum;
            // Post-increment: with m_curReqNum at 0, this request is numbered 0 and NextRequest is
            // sent as 1.
            reqNum = m_curReqNum++;
            res.AssociateWithRequest(req);
            res.SetCurrentThread();

            try
            {
                // Locking on the socket keeps each write and its matching read together, so
                // replies cannot be swapped between threads.
                lock (m_socket)
                {
                    if (Statistics != null)
                        Statistics.ServerRoundTrips++;

                    req.RequestNumber = (short)reqNum;
                    req.NextRequest = m_curReqNum;

                    if (usingEncryption == true)
                        req.EncryptedWriteTo(m_out, mBlowfish);
                    else
                        req.WriteTo(m_out);

                    if (Statistics != null)
                        Statistics.PacketsSent++;

                    try
                    {
                        LnaPacket packet = new LnaPacket();
                        if (usingEncryption == true)
                        {
                            // In encrypted mode, the packet header and the response data are both
                            // read from the stream returned here, not from m_in.
                            instream = packet.EncryptedReadFrom(m_in, mBlowfish);
                            packet.ReadFrom(instream);
                        }
                        else
                            packet.ReadFrom(m_in);

                        res.Packet = packet;
                        if (usingEncryption == true)
                        {
                            res.ReadPacketData(instream);
                            instream.Flush();
                        }
                        else
                            res.ReadPacketData(m_in);

                        if (Statistics != null)
                            Statistics.PacketsReceived++;
                    }
                    catch (IOException ioe)
                    {
                        // A read failure closes the session before reporting, so later calls see
                        // it as closed. The same link-failure error is raised even if Close itself
                        // throws.
                        try
                        {
                            Close();
                            throw PEM.CommunicationLinkFailure(ioe);
                        }
                        catch
                        {
                            throw PEM.CommunicationLinkFailure(ioe);
                        }
                    }
                }
            }
            catch (IOException ioe)
            {
                if (req.Function == 10)
                    throw new LnaException(3113);
                else
                    throw PEM.CommunicationLinkFailure(ioe);
            }
        }

        /// <summary>
        /// Decodes the whole 255-byte reply and looks for ENCRYPTION_STR anywhere in it. Any
        /// decoding error counts as no encryption.
        /// </summary>
        private bool serverHasWireEncryption(byte[] protoBuf)
        {
            try
            {
                string protoStr = LnaConstants.LNA_STR_ENCODING.GetString(protoBuf, 0, protoBuf.Length);
                int index = protoStr.IndexOf(ENCRYPTION_STR);
                if (index == -1)
                    return false;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
