/*
 * Holds a SecureString and an encoding (UTF-8 when none is given) and, on request, turns the
 * string into a byte array through CommonHelpers.SecureStringToBytes. Dispose, or the finalizer,
 * overwrites the last array handed out with zeros and then drops it.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Data.Common;

namespace Core.Common
{
	public sealed class CommonSecureStringWrapper : IDisposable {
		readonly private Encoding _Encoding;
		readonly private SecureString _SecureString;
		private byte[] _Bytes;
		private bool _Released;

		public CommonSecureStringWrapper(SecureString secureString) : this(secureString, Encoding.UTF8) {
		}
		public CommonSecureStringWrapper(SecureString secureString, Encoding encoding) {
			if (null == secureString) {
				throw new ArgumentNullException("SecureString");
			}
			_Encoding = encoding ?? Encoding.UTF8;
			_SecureString = secureString;
		}
		public byte[] ToByteArray() {
			_Bytes = CommonHelpers.SecureStringToBytes(_SecureString, _Encoding);
			return _Bytes;
		}
		public void Dispose() {
			// _Released makes the zeroing run only once, even when Dispose runs again from the
			// finalizer. Each ToByteArray call replaces the kept reference, so only the most
			// recent array is zeroed.
			if (false == _Released) {
				Reset();
                _Released = true;
			}
			GC.SuppressFinalize(this);
		}
        void Reset() {
			if (null == _Bytes) {
				return;
			}

			for (int i = 0; i < _Bytes.Length; ++i) {
				_Bytes[i] = 0;
			}
			_Bytes = null;
		}
		~CommonSecureStringWrapper() {
			Dispose();
		}
	}
}
