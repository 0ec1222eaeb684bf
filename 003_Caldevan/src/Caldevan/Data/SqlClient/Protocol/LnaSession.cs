/*
 * Opens the client side of a wire session and builds cursor requests over it. LnaSession holds a
 * TCP client and its streams. Describe sends a fixed 255-byte greeting and reads a 255-byte reply;
 * when the reply advertises wire encryption, it runs a key exchange and keeps a Blowfish cipher
 * built from the resulting key. Stop and the finalizer close the streams, guarded by IsOpen under
 * a lock. CursorRequest carries a server cursor id, writes it into outgoing headers and sends
 * stream parameters in fixed-size chunks.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;
using System.IO;
using System.Text;
using System.Net.Sockets; 


namespace Caldevan.Data.SqlClient.Protocol {
    #region Connection

    internal partial class LnaSession : ILnaStatement {
	
			/// <summary>
			/// Null until Describe completes a successful key exchange; it then holds the exchange
			/// output that BlowfishCipher was built from.
			/// </summary>
			public byte[] SessionKey;

			internal const int MaxMessageSize = 60000;
			internal TcpClient Client;
			internal ConnectionInfo Connection;
			internal Stream InputStream, OutputStream;
			internal short ProtocolVersion;
			internal bool IsOpen;
			internal Caldevan.Data.SqlClient.PsqlRetryMode Level;
			internal Caldevan.Data.SqlClient.PsqlLogLevel CipherSetting;
			internal Caldevan.Data.SqlClient.DateFormatKind ClientSettings;
			internal Caldevan.Data.SqlClient.TimeKind ServerSettings;
			internal bool UseEncryption;
			internal int Timeout;
			internal int ReadTimeout;
			internal MessageReader Reader;
			internal MessageWriter Writer;
			/// <summary>
			/// Greeting sent by Describe; the constructor caches its ASCII bytes in strClientLen.
			/// </summary>
			private const string strClient = "Client string for PARC version 1 Wire Encryption version 1";
			/// <summary>
			/// Marker that IsEncryptionReady looks for in the server's reply before any key
			/// exchange is attempted.
			/// </summary>
			private const string version1 = " Wire Encryption version 1";
			internal bool IsEncrypted = false;
			internal Blowfish BlowfishCipher = null;

        /// <summary>
        /// Only stores the settings and caches the greeting bytes; no connection is opened here.
        /// Arguments map by position, so mUID becomes Timeout and mGID becomes ReadTimeout.
        /// </summary>
        internal LnaSession(ConnectionInfo conndesc,
			Caldevan.Data.SqlClient.PsqlRetryMode eM,
			Caldevan.Data.SqlClient.PsqlLogLevel eL,
			Caldevan.Data.SqlClient.DateFormatKind mEL,
			Caldevan.Data.SqlClient.TimeKind mLM,
			bool mC,
			int mUID,
			int mGID)
		{
			Connection = conndesc;
			Level = eM;
			CipherSetting = eL;
			ClientSettings = mEL;
			ServerSettings = mLM;
			UseEncryption = mC;
			Timeout  = mUID;
			ReadTimeout = mGID;
			// strClientLen is static, so every construction rewrites the shared array with the
			// same bytes.
			strClientLen = Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding.GetBytes(strClient);
		}
		~LnaSession()
		{
			Stop();
		}

		/// <summary>
		/// IsOpen is cleared before the streams are closed, so a second call, including the one
		/// from the finalizer, does nothing. The lock keeps two callers from closing the same
		/// objects at once.
		/// </summary>
		public virtual void Stop()
		{
			lock (this)
			{
				if (IsOpen)
				{
					IsOpen=false;
				
					InputStream.Close();
					OutputStream.Close();
					Client.Close();
				}
			}
		}
		
		public virtual bool HasRows()
		{
			lock (this)
			{
				// True whenever the session is not open.
				return !IsOpen;
			}
		}

		public virtual string Describe(String username)
		{
			
			// Requires an open session; InputStream and OutputStream must already be set, for
			// example by OpenStreams.
			if (!IsOpen)
				throw PsqlException.Create(Caldevan.Data.SqlClient.PsqlFieldType.Bit18); 
			// One 255-byte buffer carries the outgoing greeting and then receives the reply; a
			// username longer than 255 ASCII bytes makes Array.Copy throw.
			int bLen = 255;
			byte[] buf = new byte[bLen];
			
			if (username != null)
			{
				byte[] uname = Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding.GetBytes(username);
				int msgLen   = uname.Length;
				Array.Copy(uname,0,buf,0, msgLen);
			}
			Array.Copy(strClientLen,0,buf,0,strClientLen.Length);
			// All 255 bytes are sent, however much of the buffer the greeting fills.
			OutputStream.Write(buf, 0, buf.Length);
			
			// Read welcome message
			try
			{
				BinaryReader read = new BinaryReader(InputStream);
				int numBytesRead = 0;
				int numBytesRead2 = 0;
				// Stream.Read may return fewer bytes than asked, so this loops until exactly 255
				// have arrived; a read of 0 means the peer closed early and throws.
				while (numBytesRead2 < buf.Length) 
				{
					numBytesRead = InputStream.Read(buf, numBytesRead2, buf.Length-numBytesRead2);
					if (numBytesRead == 0) 
					{
						throw ErrorFactory.CreateExceptionFor((Exception)null);
					}
					numBytesRead2 += numBytesRead; 
				}
				// At this point buf holds only the server's reply, and that reply decides whether
				// encryption is negotiated.
				if(IsEncryptionReady(buf))
				{ 
					PacketChannel bfEnc = new PacketChannel(InputStream, OutputStream);
					// Deferred maps to RoleRead, Manual to UnknownRole and every other Level to
					// RoleWrite.
					if(Level == Caldevan.Data.SqlClient.PsqlRetryMode.Deferred) bfEnc.ClientKey = PacketChannel.RoleRead; 
					else if(Level == Caldevan.Data.SqlClient.PsqlRetryMode.Manual) bfEnc.ClientKey = PacketChannel.UnknownRole;
					else bfEnc.ClientKey = PacketChannel.RoleWrite;

					// Verbose, Errors and Off select shared, remote and local scope; any other
					// CipherSetting leaves ClientMode as PacketChannel initialised it.
					if(CipherSetting == Caldevan.Data.SqlClient.PsqlLogLevel.Verbose) bfEnc.ClientMode = PacketChannel.ScopeShared; 
					else if(CipherSetting == Caldevan.Data.SqlClient.PsqlLogLevel.Errors ) bfEnc.ClientMode = PacketChannel.ScopeRemote;
					else if(CipherSetting == Caldevan.Data.SqlClient.PsqlLogLevel.Off )  bfEnc.ClientMode = PacketChannel.ScopeLocal;

					// Only a successful exchange switches the session to encrypted; on failure
					// IsEncrypted stays false and no cipher is created. The array sized from
					// PaddingLength is replaced at once by Output.
					if(bfEnc.Exchange(null, null))
					{
						IsEncrypted = true;
						SessionKey = new byte[bfEnc.PaddingLength];
						SessionKey = bfEnc.Output;
						BlowfishCipher = new Blowfish(SessionKey);
					}
				}    
			}
			
			catch(Exception e)
			{
				throw;
			}
			// Returns the server's reply rather than the greeting, decoded as ASCII and trimmed of
			// whitespace.
			return Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding.GetString(buf).Trim();
		}

		/// <summary>
		/// Both fields come from the same TcpClient, so reads and writes share its network stream;
		/// Client must be set first.
		/// </summary>
		internal virtual void OpenStreams()
		{
			InputStream  = Client.GetStream();
			OutputStream = Client.GetStream();
		}
		/// <summary>
		/// Decodes the whole buffer and searches it for the marker; any decoding error counts as no
		/// encryption.
		/// </summary>
		private bool IsEncryptionReady(byte[] buf)
		{
			try
			{
				string message = Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding.GetString(buf,0,buf.Length);
				return (message.IndexOf(version1) != -1);
			}

			catch
			{
				return false;
			}
			
		}
		private static byte[] strClientLen = null;
		private static readonly byte[] sm_validUBStreamprefix = {(byte) 'C',(byte) 'E', (byte)'S',(byte) 'P'};
   }
    #endregion

    internal partial class CursorRequest : ChainedHandler {
	
			/// <summary>
			/// Server cursor id set by ReadHeader; zero means no cursor, which IsComplete reports
			/// as complete.
			/// </summary>
			private int mCursorID;
			private string mCursorName;
			private CursorStatistics mDataDescriptor;
			PacketWriter mStatementID;
			PacketWriter mMetaStatementID;
			PacketReader mReader;
			bool mHandleCreated;

			internal virtual ServerSession Session {

				get {
					return (ServerSession)(object)Parent;
				}
			}

			internal virtual CursorStatistics DataDescriptor {

				get {
					return mDataDescriptor;
				}
			}

			internal virtual string CursorName {

				get {
					return mCursorName;
				}
			}

			/// <summary>
			/// Writes mCursorID big-endian into bytes 30 to 33, so data needs at least 34 bytes; id
			/// 0x01020304 gives 01 02 03 04. It then wraps data and i in a new PacketWriter, kept
			/// as mMetaStatementID.
			/// </summary>
			internal void WriteCursorHeader( byte[] data, int i )
			{
				int id = mCursorID;
				data[30] = (byte)((int)((uint)id >> 24));
				data[31] =   (byte)((int)((uint)id >> 16) & 0xff);
				data[32] =   (byte)((int)((uint)id >> 8) & 0xff);
				data[33] =   (byte)((int)id & 0xff);

				mMetaStatementID = new PacketWriter( this, data, i );
			}

			internal PacketWriter GetOutput()
			{
				return (mStatementID);
			}

			internal bool IsFinished2()
			{
				return mHandleCreated;
			}

			internal virtual bool HasNoMoreRows()
			{
				ServerSession stmt = (ServerSession)(object)Parent;
				return stmt.NeedsLogin();
			}

			/// <summary>
			/// Does nothing once the cursor id is zero; otherwise it flushes the base handler and
			/// then adds the short value 1.
			/// </summary>
			internal override void Flush()
			{
				if (!IsComplete())
				{
					base.Flush();
					add((short)1);
				}
			}

			internal override bool IsComplete()
			{
				return mCursorID==0;
			}

			public virtual void ReadHeader(PacketReader reply)
			{
				mCursorID = reply.ReadInt32();
			}

			internal virtual void AssignCursorName()
			{
				// The id is written in lowercase hex, so id 255 gives "JDBC_CURff".
				string name ="JDBC_CUR"+Convert.ToString(mCursorID,16);
				mCursorName = name;
			}
			
			/// <summary>
			/// Sends a StreamReader or Stream as a series of add calls of at most ChunkSize units
			/// each; any other object goes through a single add. An IOException is rethrown as a
			/// PsqlException carrying its text.
			/// </summary>
			private void addStream(short type, Object obj)
			{
				try
				{
					if (obj is StreamReader)
					{
						StreamReader strReader = (StreamReader)obj;
						char[] cBuffer = new char[ChunkSize];
						int index=0;
						int COLSET_MAXSIZE_HALFSIZE = ChunkSize/2;
						char[] charData = new Char[COLSET_MAXSIZE_HALFSIZE];

						byte[] data = new byte[Encoding.GetMaxByteCount(ChunkSize)];
						int dataOffSet=0;
						int numRead=0;
						int numReuced = 0;
						// Ends after the first chunk shorter than ChunkSize; input that is an
						// exact multiple of ChunkSize ends with an extra add of length zero.
						do
						{
							numReuced = 0;
							int read;
							// Fills the chunk completely unless the reader runs out, since one
							// Read may return fewer characters.
							while (numReuced < ChunkSize && (read = strReader.Read(cBuffer,index + numReuced,ChunkSize - numReuced)) > 0)
								numReuced += read;
							// Each text chunk is encoded before sending, so its byte count can
							// differ from its character count.
							dataOffSet = Encoding.GetBytes(cBuffer,0,numReuced,data,0);

							add(type, data, dataOffSet);
							numRead++;
						} while (ChunkSize == numReuced);
					}
					else if (obj is Stream)
					{
						Stream binReader = (Stream)obj;
				
						byte[] data = new Byte[ChunkSize];
						int tempRemain;
						int numRead=0;
						do
						{
							tempRemain = 0;
							int read;
							// Same fill-and-repeat rule for bytes: 2.5 MiB goes out as 1 MiB, 1
							// MiB and 0.5 MiB.
							while (tempRemain < ChunkSize && (read = binReader.Read(data,tempRemain,ChunkSize - tempRemain)) > 0)
								tempRemain += read;
							add(type, data, tempRemain);
							numRead++;
						} while (ChunkSize == tempRemain);
					}
					else
					{
						add(type, obj);
					}

				}
				catch (IOException ex)
				{
					throw PsqlException.Create(ex.ToString());
				}
			}

			internal override ProtocolException GetNextError()
			{
				return fetchNext(0,mCursorID);
			}

			/// <summary>
			/// 1048576 units, which is 1 MiB for byte streams; the field is a non-readonly static,
			/// so it is shared by every CursorRequest and can change at run time.
			/// </summary>
			protected internal static int ChunkSize = 1048576;
			   }

    #region Connection Info
    /// <summary>
    /// Holds the server name, port and encoding; their setters are private, so the values can only
    /// be set from inside the class.
    /// </summary>
    internal class ConnectionInfo {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string serverName;

        internal string ServerName {

            get {
                return serverName;
                }

            private set {
                serverName = value;
                }
            }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int port;

        internal int Port {

            get {
                return port;
                }

            private set {
                port = value;
                }
            }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int options;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Encoding encoding;

        internal Encoding Encoding {

            get {
                return encoding;
                }

            private set {
                encoding = value;
                }
            }
		}
    #endregion
}
