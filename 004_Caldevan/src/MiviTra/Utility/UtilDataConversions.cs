/*
 * Turns bytes into text: one byte or the first len bytes of an array as uppercase hexadecimal, or
 * the first len bytes decoded as ASCII.
 */
using System;

namespace MiviTra.Utility
{
    internal class UtilDataConversions
    {
        internal const string footprint = "$Revision:   1.8  $";

        private static readonly char[] Digits = {
                                                  '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'
                                              };

        /// <summary>
        /// The high four bits pick the first digit and the low four the second, so 0x3C gives "3C".
        /// </summary>
        internal static String byteToHex(byte b)
        {
            char[] array =
                {
                    Digits[(b >> 4) & 0xF], Digits[b & 0xF]
                };
            return new String(array);
        }

        /// <summary>
        /// Decodes only the first len bytes; ASCIIEncoding turns each byte above 0x7F into '?'.
        /// </summary>
        internal static String ASCIIBytesToString(byte[] bytes, int len)
        {
            System.Text.ASCIIEncoding iso = new System.Text.ASCIIEncoding();
            return iso.GetString(bytes, 0, len );
        }

        /// <summary>
        /// Two characters per byte with no separators, so {0x0A, 0xFF} with len 2 gives "0AFF"; len
        /// must not exceed bytes.Length.
        /// </summary>
        internal static String bytesToString(byte[] bytes, int len)
        {
            System.Text.StringBuilder buf = new System.Text.StringBuilder(len * 2);

            for (int i = 0; i < len; ++i)
            {
                buf.Append(Digits[(bytes[i] >> 4) & 0xF]);
                buf.Append(Digits[bytes[i] & 0xF]);
            }

            return buf.ToString();
        }
    }
}
