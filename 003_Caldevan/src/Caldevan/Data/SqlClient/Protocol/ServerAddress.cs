/*
 * Resolves the host and port part of a connection string, substituting "localhost" and port 1583
 * when either is missing or blank, and starts every address at CacheLevel.Level0.
 */
namespace Caldevan.Data.SqlClient.Protocol
{
    using System.Diagnostics;
    using DataAccess.Common;

    /// <summary>
    ///  Host portion of ConnectionString
    /// </summary>
    internal class ServerAddress
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string hostName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int port;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CacheLevel level;

        internal string HostName { get => hostName; set => hostName = value; }
        internal int Port { get => port; set => port = value; }
        internal CacheLevel Level { get => level; private set => level = value; }

        internal ServerAddress(string host, string portText)
        {
            HostName = (string.IsNullOrEmpty(host) || CommonUtilities.IsBlank(host)) ? "localhost" : host;
            // int.Parse throws for text that is not a whole number or does not fit in an int, for
            // example "15x3".
            Port = (string.IsNullOrEmpty(portText) || CommonUtilities.IsBlank(portText)) ? 1583 : int.Parse(portText);
            Level = CacheLevel.Level0;
        }
    }
}
