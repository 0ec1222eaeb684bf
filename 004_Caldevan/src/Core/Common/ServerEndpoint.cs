namespace Core.Common
{
	using System;

	/// <summary>
	/// Identity a connection pool is kept for. Containers of a pool match only connections asked
	/// for under an equal identity; callers without an identity of their own share None.
	/// </summary>
	/// <internalonly/>
	internal sealed class ServerEndpoint
	{
		internal static readonly ServerEndpoint None = new ServerEndpoint(string.Empty);

		private readonly string _name;

		private ServerEndpoint(string name) {
			_name = name;
		}

		public override bool Equals(object obj) {
			ServerEndpoint other = obj as ServerEndpoint;
			return (other != null) && (string.CompareOrdinal(_name, other._name) == 0);
		}

		public override int GetHashCode() {
			return _name.GetHashCode();
		}
	}
}
