using System;

namespace Core.Common {
/// <summary>
/// Turns the bytes of a stored option text into printable text and back
/// (CommonHelpers.EncryptText / DecryptText).
/// </summary>
internal static class CommonEncoding {
    internal static string ToBase64 (byte[] value, int index, int count) {
        return Convert.ToBase64String (value, index, count);
    }

    internal static byte[] FromBase64 (char[] value, int index, int count) {
        return Convert.FromBase64CharArray (value, index, count);
    }
}
}
