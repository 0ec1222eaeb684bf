/*
 * Converts between bytes and lowercase hex text and back, two characters per byte. Decoding
 * accepts either letter case.
 */
namespace MiviTra.Common
{
    /// <summary>
    /// Bytes to hex text and back, two hex digits per byte (the hex form of the provider's
    /// PrimitiveParser.BytesToHex/ParseHexBytes; a leading "0x" is skipped when decoding).
    /// </summary>
    internal static class TextCodec
    {
        internal static string EncodeBytes(byte[] value, int index, int count)
        {
            // Two hex characters per byte, so the builder is sized once. For example, 3 bytes give
            // 6 characters.
            var builder = new System.Text.StringBuilder(count * 2);
            for (int i = 0; i < count; i++)
            {
                // "x2" pads to two lowercase digits, so 10 becomes "0a" rather than "a".
                builder.Append(value[index + i].ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
            }
            return builder.ToString();
        }

        internal static byte[] DecodeChars(char[] value, int index, int count)
        {
            // The prefix is skipped only when at least two characters are present, so "0x" alone
            // decodes to an empty array.
            if (count >= 2 && value[index] == '0' && (value[index + 1] == 'x' || value[index + 1] == 'X'))
            {
                index += 2;
                count -= 2;
            }
            // Integer division drops a trailing odd character. For example, "abc" yields one byte
            // and 'c' is never read.
            byte[] result = new byte[count / 2];
            for (int i = 0; i < result.Length; i++)
            {
                // The first character gives the high four bits. For example, "1f" gives (1 << 4) |
                // 15 = 31.
                result[i] = (byte)((HexValue(value[index + 2 * i]) << 4) | HexValue(value[index + 2 * i + 1]));
            }
            return result;
        }

        private static int HexValue(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            // Any character outside 0-9, a-f and A-F stops the decode with FormatException.
            throw new System.FormatException();
        }
    }
}
