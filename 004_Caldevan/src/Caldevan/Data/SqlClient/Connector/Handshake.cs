namespace Caldevan.Data.SqlClient.Connector
{
    #region using
    using System;
    using System.IO;
    #endregion

    #region Handshake
    /// <summary>
    /// Performs the key exchange when a session is opened.
    /// </summary>
    internal class Handshake
    {
        #region Variable Initialization
        /// <summary>
        /// Negotiate moves HELLO to GET_KEY to LOGON and stops once stage reaches LOGON.
        /// </summary>
        private const int HELLO = 1;
        private const int GET_KEY = 2;
        private const int LOGON = 3;
        private const int DONE = 4;
        private const int ABORTED = 5;
        private const int BYTE_MASK = 255;
        private const int KEY_BITS = 448;

        /// <summary>
        /// Length of the last decrypted block.
        /// </summary>
        public int DecodedLength;

        /// <summary>
        /// Session key obtained from the server.
        /// </summary>
        public byte[] SessionKey;

        private Stream ins;

        private Stream outs;

        /// <summary>
        /// Sent in the hello packet as the rows-returned value. ServerMode is sent as the result
        /// count.
        /// </summary>
        public int ClientMode = ModeCipher;

        public int ServerMode = ModeFull;

        private int stage = HELLO;

        /// <summary>
        /// Negotiate only decrypts a session key when this is not ModeNone.
        /// </summary>
        public int currentMode = ModeCipher;

        public int expectedMode = ModeFull;

        // Placeholder key material.
        private int[] keyMaterial = new int[56];

        /// <summary>
        /// Sent as the row count of the hello packet.
        /// </summary>
        private static int op_hello = 0;

        /// <summary>
        /// Constant value
        /// </summary>
        private static int OP_STATUS = 5000;

        /// <summary>
        /// Constant value
        /// </summary>
        private static int OP_OPEN = OP_STATUS;

        /// <summary>
        /// Constant value
        /// </summary>
        private static int OP_CLOSE = OP_STATUS + 1;

        /// <summary>
        /// The two groups of mode values share numbers: ModeNone, ModeOff are 0; ModeClear, ModeOn
        /// are 1; ModeCipher, ModeFull are 2. Compare a value only against its own group.
        /// </summary>
        public static int ModeNone = 0;

        public static int ModeClear = 1;

        public static int ModeCipher = 2;

        public static int ModeOff = 0;

        public static int ModeOn = 1;

        public static int ModeFull = 2;

        public static int ModeAlt = 3;

        public static int ModeLast = 4;

        /// <summary>
        /// Constant value
        /// </summary>
        private static int OP_AUTHENTICATE = OP_STATUS + 2;

        /// <summary>
        /// Constant value
        /// </summary>
        private static int OP_PING = OP_STATUS + 3;

        /// <summary>
        /// Constant value
        /// </summary>
        private static int OP_GETMACHINENAME = OP_STATUS + 4;

        /// <summary>
        /// Constant value
        /// </summary>
        private static int OP_RESETPASSWORD = OP_STATUS + 5;

        /// <summary>
        /// Constant value
        /// </summary>
        private static int OP_SCHEMA = OP_STATUS + 6;

        /// <summary>
        /// Constant value
        /// </summary>
        private static int OP_SCHEMAITEM = OP_STATUS + 7;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inStream"></param>
        /// <param name="outStream"></param>
        internal Handshake(Stream inStream, Stream outStream)
        {
            this.ins = inStream;
            this.outs = outStream;
        }
        #endregion
        #region Method member

        /// <summary>
        /// Decrypts the first *input* argument.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public byte[] Decrypt(byte[] input)
        {
            // Any exception inside this block, including a bad length, makes the method return
            // null.
            try
            {
                int l = 16;
                byte[] v46 = new byte[l];
                // The output buffer holds 24 bytes, so only inputs of up to that length can be
                // decrypted here.
                byte[] v25 = new byte[l + 8];

                byte[] v = null;

                // The 16-byte key is keyMaterial[55] down to keyMaterial[40], taken in reverse
                // order and truncated to bytes.
                for (int i = 0; i < l; i++)
                {
                    v46[i] = (byte)keyMaterial[55 - i];
                }

                Blowfish blowfish = new Blowfish(v46);

                blowfish.Decrypt(input, v25, 0, 0, input.Length);

                // The last decrypted byte gives the padding count p. If p is at most 8, length is
                // input length minus p. Otherwise it is input length minus 2p plus 1. Example: a
                // 16-byte input ending in 4 gives 12 bytes.
                int paddingTest = Convert.ToInt32(v25[input.Length - 1]);

                int lnaLNacryption = Convert.ToInt32(input.Length - paddingTest);
                this.DecodedLength = paddingTest <= 8 ? lnaLNacryption : lnaLNacryption - paddingTest + 1;
                v = new byte[this.DecodedLength];


                // Only the leading DecodedLength bytes are copied out, and the padding tail is
                // dropped.
                for (int i = 0; i < this.DecodedLength; i++)
                {
                    v[i] = v25[i];
                }
                return v;
            }
            catch
            {
                
            }
            // Callers must handle null here, because every failure is swallowed above.
            return null;        }
        
        /// <summary>
        /// Sends the hello packet, reads the reply and decrypts the session key.
        /// Returns true when a session key was obtained.
        /// </summary>
        /// 
        /// <param name="outInfo"></param>
        /// <param name="inInfo"></param>
        /// 
        /// <returns></returns>
        public bool Negotiate(byte[] outInfo, byte[] inInfo)
        {
            // The loop runs at most two passes. Once stage is LOGON, a later call returns false
            // without any I/O.
            bool returnResult = false;
            while (stage != LOGON)
            {
                switch (stage)
                {
                    case HELLO:

                        PacketHeader hello = new PacketHeader();
                        hello.SetStatusCode(1);
                        hello.SetRowCount(op_hello);
                        hello.SetBodyLength(28);
                        hello.SetCommandType(1);
                        hello.SetCursorFlags(1, 0);
                        hello.SetRowsReturned(ClientMode);
                        hello.SetResultCount(ServerMode);
                        hello.SetOffset(3);
                        // The stage advances before Send. If Send throws, a later call goes
                        // straight to reading a reply without sending a hello.
                        stage = GET_KEY;
                        Send(new MessageList(hello));
                        break;
                    case GET_KEY:
                        ResponseMessage resp = ReadResponse().GetResponse(0);
                        // Null when the reply's command type was not recognised by ParseResponse.
                        if (resp == null)
                        {
                            throw PsqlException.CreateReasonException(PsqlExceptionReason.CALDEVAN_ENCRYPTION_ERROR);
                        }

                        Message packetHdr = resp.ReadResult(this);

                        // With ModeNone the reply is still read, but no key is set and false is
                        // returned.
                        if (currentMode != ModeNone)
                        {
                            // A failed decryption leaves SessionKey null and raises an error.
                            SessionKey = Decrypt(packetHdr.GetData());
                            if (SessionKey == null)
                            {
                                throw PsqlException.CreateReasonException(PsqlExceptionReason.CALDEVAN_ENCRYPTION_ERROR);
                            }
                            returnResult = true;
                        }

                        stage = LOGON;
                        break;
                }
            }

            return returnResult;
        }

        /// <summary>
        /// Writes every message of the request to the output stream.
        /// </summary>
        /// <param name="request"></param>
        private void Send(MessageList request)
        {
            try
            {
                int count = request.GetCount();
                for (int i = 0; i < count; i++)
                {
                    request.GetItem(i).WriteTo(outs);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads a response from the input stream.
        /// </summary>
        /// 
        /// <returns></returns>
        private MessageList ReadResponse()
        {
            try
            {
                // The reply starts with a 32-bit length, followed by that many bytes.
                NetworkBinaryReader response = new NetworkBinaryReader(ins);

                // Get the full packet.
                int totalBytesRead = 0;

                int NowBytesToRead = response.ReadInt32();
                // A negative length is rejected. A zero length yields an empty packet.
                if (NowBytesToRead < 0)
                {
                    throw PsqlException.CreateReasonException(PsqlExceptionReason.CALDEVAN_ENCRYPTION_ERROR);
                }

                // The buffer grows with the bytes actually received rather than
                // with the announced length.
                byte[] plainknew;
                // The chunk is capped at 8192 bytes, so a large announced length never allocates
                // up front.
                byte[] chunk = new byte[Math.Min(NowBytesToRead, 8192)];
                using (MemoryStream packet = new MemoryStream())
                {
                    while (totalBytesRead < NowBytesToRead)
                    {
                        int bytesRead = response.Read(chunk, 0, Math.Min(chunk.Length, NowBytesToRead - totalBytesRead));
                        // A stream that ends before the announced length raises
                        // EndOfStreamException rather than returning a short packet.
                        if (bytesRead <= 0)
                        {
                            throw new EndOfStreamException();
                        }
                        packet.Write(chunk, 0, bytesRead);
                        totalBytesRead += bytesRead;
                    }
                    plainknew = packet.ToArray();
                }
                // Every reply is parsed as a LOGON reply.
                return new MessageList(ParseResponse(plainknew, LOGON));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xdrs"> The buffer contains the full reply packet.</param>
        /// <param name="command"> determines which command packet is parsed.</param>
        /// <returns></returns>
        private Message ParseResponse(byte[] xdrs, int command)
        {
            byte[] b = xdrs;

            // The command type is read at offset 3. Types 1 and 2 give a PacketHeader, 12 gives a
            // LargeMessage, and anything else gives null.
            if (command == LOGON)
            {
                ExtendedMessage lnaph = new ExtendedMessage(b);
                lnaph.SetOffset(3);
                int x = lnaph.GetCommandType();

                if (x == 1 || x == 2)
                {
                    return new PacketHeader(b);
                }
                if (x == 12)
                {
                    return new LargeMessage(b);
                }
            }
            return null;
        }
        #endregion Method member
    }

    #endregion
}
