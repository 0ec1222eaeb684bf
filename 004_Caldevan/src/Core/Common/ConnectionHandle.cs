namespace Core.Common
{
	/// <summary>
	/// Handle of a pooled connection: the key under which a sorted container files an idle
	/// connection, so a request that passes the same handle gets that connection back first.
	/// </summary>
	/// <internalonly/>
	internal sealed class ConnectionHandle
	{
	}
}
