/*
 * Wraps a SecureString with an encoding, which is UTF-8 when none is given or null is passed.
 * ToByteArray stores and returns the array from CommonUtilities.SecureStringToBytes, and Dispose
 * or the finalizer zeroes that same array, so a caller still holding it sees zeros afterwards.
 */
namespace DataAccess.Common
{
    using System;
    using System.Text;
    using System.Security;

    public sealed class CommonSecureStringWrapper : IDisposable
    {
        private readonly System.Text.Encoding encoding;
        private readonly SecureString secureString;

        public CommonSecureStringWrapper(SecureString secureString) : this(secureString, Encoding.UTF8)
        {
        }

        byte[] bytes = null;
        bool disposed = false;

        public CommonSecureStringWrapper(SecureString secureString, Encoding encoding)
        {
            if (null == secureString)
            {
                throw new ArgumentNullException("SecureString");
            }

            this.encoding = encoding ?? Encoding.UTF8;
            this.secureString = secureString;
        }

        /// <summary>
        /// Each call converts again and keeps a reference only to the newest array, which is the
        /// one Dispose zeroes.
        /// </summary>
        public byte[] ToByteArray()
        {
            bytes = CommonUtilities.SecureStringToBytes(secureString, encoding);
            return bytes;
        }

        public void Dispose()
        {
            if (!disposed)
            {
                ClearBuffer();
                disposed = true;
            } // else: already disposed, no-op.

            // The disposed flag makes a second Dispose a no-op, and suppressing finalization stops
            // the finalizer from running it again.
            GC.SuppressFinalize(this);
        }

        private void ClearBuffer()
        {
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = 0;
                }
                bytes = null;
            } // else: no bytes allocated, no action.
        }

        ~CommonSecureStringWrapper()
        {
            Dispose();
        }
    }
}
