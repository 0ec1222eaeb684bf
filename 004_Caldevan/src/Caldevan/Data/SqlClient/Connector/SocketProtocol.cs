namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Transport of a server address (003 keeps it as CacheLevel, whose Level0 ServerAddress
	/// sets); ServerAddress always uses TCPIP.
	/// </summary>
	internal enum SocketProtocol
	{
		TCPIP = 0
	}
}
