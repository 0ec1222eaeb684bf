/*
 * Encodes each char as a tag byte followed by its value. Tag 1 is followed by the low byte when
 * the high byte is zero; tag 2 is followed by two bytes in the byte order chosen at construction.
 * GetByteCount and GetCharCount walk the same layout that GetBytes and GetChars write.
 */
using System.Text;

namespace Caldevan.Data.SqlClient
{
    class PsqlIntArrayEncoding : Encoding
    {
        bool m_bigEndian;

        /// <summary>
        /// The parameterless constructor uses big-endian order for two-byte values.
        /// </summary>
        internal PsqlIntArrayEncoding()
        {
            m_bigEndian = true;
        }

        internal PsqlIntArrayEncoding(bool bigEndian)
        {
            m_bigEndian = bigEndian;
        }

		public override int GetByteCount(char[] chars, int index, int count)
		{
            int bytes = 0;
			int end = index + count;
			while (index < end)
			{
				int value = chars[index++];
				byte hiByte = (byte)(value >> 8);
				if (hiByte != 0)
                    bytes += 3;
				else
                    bytes += 2;
			}
            return bytes;
		}

		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
		{
			int start = byteIndex;
			int end = charIndex + charCount;
			while (charIndex < end)
			{
				int value = chars[charIndex++];
				byte loByte = (byte)(value & 0xff);
				byte hiByte = (byte)(value >> 8);
				if (hiByte != 0)
				{
					// In big-endian order, U+0142 is written as 2, 0x01, 0x42.
					bytes[byteIndex++] = 2;
                    if (m_bigEndian)
                    {
                        bytes[byteIndex++] = hiByte;
                        bytes[byteIndex++] = loByte;
                    }
                    else
                    {
                        bytes[byteIndex++] = loByte;
                        bytes[byteIndex++] = hiByte;
                    }
				}
				else
				{
					bytes[byteIndex++] = 1;
					bytes[byteIndex++] = loByte;
				}
			}
			return byteIndex - start;
		}

		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
		{
			int start = charIndex;
			int end = byteIndex + byteCount;
			while (byteIndex < end)
			{
                // Each tag is read first and then its one or two value bytes are consumed; a tag
                // other than 1 or 2 consumes only itself and yields no char.
                switch (bytes[byteIndex++])
                {
                    case 1:
				        chars[charIndex++] = (char)bytes[byteIndex++];
				        break;
			        case 2:
                        int value;
                        if (m_bigEndian)
                            value = (bytes[byteIndex] << 8) + bytes[byteIndex+1];
                        else
                            value = (bytes[byteIndex+1] << 8) + bytes[byteIndex];
                        chars[charIndex++] = (char)value;
                        byteIndex += 2;
                        break;
                }
            }
			return charIndex - start;
		}

        public override int GetMaxCharCount(int byteCount)
		{
            // For example, a byteCount of 3 gives 1 + 1 = 2.
            return (byteCount / 2) + (byteCount % 2);
		}

        public override int GetMaxByteCount(int charCount)
		{
			// Three bytes is the largest form a single char can take: a tag plus two value bytes.
			return charCount * 3;
		}

        public override int GetCharCount(byte[] bytes, int index, int count)
		{
            int chars = 0;
            int end = index + count;
			while (index < end)
			{
				switch (bytes[index++])
				{
					case 1:
                        index += 1;
                        chars += 1;
						break;
					case 2:
						index += 2;
                        chars += 1;
						break;
				}
			}
            return chars;
		}
    }
}
