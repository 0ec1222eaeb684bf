namespace Core.Common
{
	/// <summary>
	/// Handle of a pooled connection: the key under which a sorted container files an idle
	/// connection, so a request that passes the same handle gets that connection back first.
	/// Two handles are equal when they wrap equal keys.
	/// </summary>
	/// <internalonly/>
	internal sealed class ah
	{
		private readonly object _key;

		internal ah(object key) {
			_key = key;
		}

		internal object Key
		{
			get { return _key; }
		}

		public override bool Equals(object obj) {
			ah other = obj as ah;
			return (other != null) && object.Equals(_key, other._key);
		}

		public override int GetHashCode() {
			return (_key == null) ? 0 : _key.GetHashCode();
		}
	}
}
