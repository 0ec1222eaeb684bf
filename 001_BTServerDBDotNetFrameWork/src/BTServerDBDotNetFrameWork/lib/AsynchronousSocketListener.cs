/*
 * Accepts TCP connections and serves them one at a time. Each request's UTF-8 text is read until
 * the terminator arrives or the client closes its side, then passed to OnReceive on the owner
 * control's thread. The string the handler returns is written back, and the connection is closed.
 * StartListening starts the accept loop, and StopListening ends it by stopping the listener. State
 * changes are reported through OnStateChanged, also on the owner's thread.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BTServerDB.lib
{
    /// <summary>
    /// TCP listener: each connection sends one request (ended by a blank-line terminator or by closing
    /// its side); the text goes to OnReceive on the owner's UI thread and its answer is written back.
    /// </summary>
    public class AsynchronousSocketListener
    {
        public enum ConnectionState { Listen, Accepted, Busy, Stop }

        public delegate string Receive(string content);
        public delegate void StateChanged(ConnectionState state);

        public event Receive OnReceive;
        public event StateChanged OnStateChanged;

        /// <summary>
        /// Three line feeds end a request: for "abc" followed by three line feeds the handler gets
        /// "abc", and anything after the terminator is dropped.
        /// </summary>
        private const string Terminator = "\n\n\n";

        private readonly Control _owner;
        private TcpListener _listener;

        public AsynchronousSocketListener(Control owner)
        {
            _owner = owner;
        }

        public Task StartListening(int port)
        {
            _listener = new TcpListener(IPAddress.Any, port);
            _listener.Start();
            RaiseStateChanged(ConnectionState.Listen);
            // The loop runs on the thread pool, so the returned task is already complete and does
            // not follow the loop.
            Task.Run(() => AcceptLoop(_listener));
            return Task.CompletedTask;
        }

        public void StopListening()
        {
            if (_listener == null)
                return;

            _listener.Stop();
            _listener = null;
            RaiseStateChanged(ConnectionState.Stop);
        }

        /// <summary>
        /// Each client is awaited before the next accept, so connections are handled strictly in
        /// turn. After StopListening the pending accept throws and the loop returns.
        /// </summary>
        private async Task AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }

                try
                {
                    await Task.Run(() => Serve(client));
                }
                catch (IOException)
                {
                    // the client went away; serve the next one
                }
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                RaiseStateChanged(ConnectionState.Accepted);

                NetworkStream stream = client.GetStream();
                StringBuilder request = new StringBuilder();
                byte[] buffer = new byte[8192];
                Decoder decoder = Encoding.UTF8.GetDecoder();
                // The decoder keeps a partial multi-byte sequence between reads, so a character
                // split across two reads is still decoded whole.
                char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
                int read;

                // The terminator is checked before each read, so nothing more is read once it has
                // arrived. A read of zero means the client closed its side and also ends the loop.
                while (request.ToString().IndexOf(Terminator, StringComparison.Ordinal) < 0
                    && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    request.Append(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0));
                }

                string content = request.ToString();
                int end = content.IndexOf(Terminator, StringComparison.Ordinal);
                if (end >= 0)
                    content = content.Substring(0, end);

                RaiseStateChanged(ConnectionState.Busy);

                Receive handler = OnReceive;
                // Invoke blocks this worker until the handler returns on the owner's thread. With
                // no subscriber an empty answer is written.
                string answer = handler == null ? "" : (string)_owner.Invoke(handler, content);

                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                stream.Write(bytes, 0, bytes.Length);

                // Skipped after StopListening, so Stop stays the last reported state.
                if (_listener != null)
                    RaiseStateChanged(ConnectionState.Listen);
            }
        }

        private void RaiseStateChanged(ConnectionState state)
        {
            StateChanged handler = OnStateChanged;
            if (handler == null)
                return;

            if (_owner.InvokeRequired)
                _owner.Invoke(handler, state);
            else
                handler(state);
        }
    }
}
