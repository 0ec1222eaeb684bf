/*
 * Single-byte Encoding driven by a 256-entry table in which each byte decodes to one UTF-16 char,
 * so every byte count equals the char count. ReadTable fills the byte-to-char table and the
 * substitution byte from m_tableStream. BuildReverseMap then derives the encode side from them, so
 * it must run after ReadTable. Chars 0–255 encode through a direct array, and higher chars through
 * a sorted array searched by binary search, with unmatched chars written as the substitution byte.
 */
namespace MiviTra.Utility {
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;

    internal partial class TableEncoding : Encoding {

        internal const string RevisionTag = "$Revision:   1.6.6.0  $";

        protected EncoderFallback FallbackEncoder;
        protected EncoderFallbackBuffer FallbackEncoderBuffer;
        protected DecoderFallback FallbackDecoder;
        protected DecoderFallbackBuffer FallbackDecoderBuffer;

        private string m_strTableName;      /* table name, used for exceptions */
        private int m_lCodePage;            /* code page of the table */
        private Stream m_tableStream;       /* stream holding the table */
        /// <summary>
        /// Last byte of the table; written for any char that no byte decodes to.
        /// </summary>
        private byte m_bSubChar;            /* substitution byte */
        private char[] m_aToUnicode;        /* byte to Unicode lookup table */
        /// <summary>
        /// Indexed directly by chars 0–255.
        /// </summary>
        private byte[] m_aFromUnicode;      /* Unicode 0-255 to byte lookup table */
        /// <summary>
        /// Parallel to m_aHighChars: m_aHighBytes[i] is the byte that decodes to m_aHighChars[i].
        /// </summary>
        private byte[] m_aHighBytes;        /* bytes of the characters above 255 */
        private char[] m_aHighChars;        /* sorted characters above 255 */
        private int m_nHighCount;           /* number of characters above 255 */

        internal static Encoding CreateEncoding(int lCodePage) {
            return CreateEncoding(lCodePage, null, null);
        }

        internal static Encoding CreateEncoding(int lCodePage, EncoderFallback ef, DecoderFallback df) {
            // Code page to table name through CodePageMap; an unknown code page throws with the
            // number as the detail.
            string sTable = CodePageMap.GetTableName(lCodePage);
            if (sTable == null)
                throw new UtilException(UtilExceptionReason.TRANSLITERATION_TABLE_NOT_FOUND, lCodePage.ToString());

            // For example table "CP-1" gives type "MiviTra.Utility.UtilTransliterationTable_CP_1".
            string sTypeName = ResourceTypeName(sTable);
            return new TableEncoding(sTypeName, sTable, lCodePage, ef, df);
        }

        internal static Encoding CreateEncoding(string sTable) {
            return CreateEncoding(sTable, null, null);
        }

        internal static Encoding CreateEncoding(string sTable, EncoderFallback ef, DecoderFallback df) {
            // The upper-cased name is both the resource key and EncodingName.
            sTable = sTable.ToUpper();
            string sTypeName = ResourceTypeName(sTable);
            int lCodePage = CodePageMap.GetTableCodePage(sTable);
            return new TableEncoding(sTypeName, sTable, lCodePage, ef, df);
        }

        internal static bool TableExists(string sTable) {
            string sTypeName = ResourceTypeName(sTable.ToUpper());
            // The type lookup ignores case. The file check uses the name as given, with ".t"
            // added, relative to the working directory.
            Type tableType = Assembly.GetExecutingAssembly().GetType(sTypeName, false, true);
            return tableType != null || File.Exists(TableFileName(sTable));
        }

        internal static bool IsCodePageSupported(int lCodePage) {
            return CodePageMap.GetTableName(lCodePage) != null;
        }

        internal byte SubstitutionByte {
            get { return m_bSubChar; }
        }

        public override int CodePage {
            get { return m_lCodePage; }
        }

        public override string EncodingName {
            get { return m_strTableName; }
        }

        public override int GetByteCount(char[] chars, int index, int count) {
            return count;
        }

        /// <summary>
        /// The absolute array index is passed on as the fallback position; the return value is
        /// always charCount.
        /// </summary>
        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex) {
            int nCount = charCount;
            while (charCount > 0) {
                bytes[byteIndex++] = ToByte(chars[charIndex], charIndex);
                charIndex++;
                charCount--;
            }
            return nCount;
        }

        public override int GetCharCount(byte[] bytes, int index, int count) {
            return count;
        }

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex) {
            int nCount = byteCount;
            while (byteCount > 0) {
                chars[charIndex++] = ToChar(bytes[byteIndex++]);
                byteCount--;
            }
            return nCount;
        }

        public override int GetMaxByteCount(int charCount) {
            return charCount;
        }

        public override int GetMaxCharCount(int byteCount) {
            return byteCount;
        }

        private static string ResourceTypeName(string sTable) {
            return "MiviTra.Utility.UtilTransliterationTable_" + sTable.Replace('-', '_');
        }

        private static string TableFileName(string sTable) {
            return sTable + ".t";
        }

        private byte ToByte(char ch, int index) {
            // characters above 255 are looked up in the sorted table
            if ((ch & 0xFF00) != 0)
                return HighCharToByte(ch, index);
            return m_aFromUnicode[ch];
        }

        private char ToChar(byte code) {
            return m_aToUnicode[code & 0xFF];
        }

        private byte HighCharToByte(char ch, int index) {
            // BinarySearch depends on the order that BuildReverseMap gives m_aHighChars.
            int pos = Array.BinarySearch<char>(m_aHighChars, ch);
            if (pos >= 0)
                return m_aHighBytes[pos];

            // The fallback buffer is notified and then reset, but the substitution byte is written
            // whatever it does.
            if (FallbackEncoderBuffer != null) {
                FallbackEncoderBuffer.Fallback(ch, index);
                FallbackEncoderBuffer.Reset();
            }
            return m_bSubChar;
        }

        /*
         * The table holds 256 big-endian Unicode values, one for each byte,
         * followed by the substitution byte and nothing else.
         */
        private void ReadTable() {
            // The table is exactly 513 bytes: 256 big-endian pairs (0x20 0xAC gives U+20AC) and
            // one substitution byte.
            m_aToUnicode = new char[256];
            try {
                int highByte, lowByte;
                for (int code = 0; code < 256; code++) {
                    highByte = m_tableStream.ReadByte();
                    if (highByte == -1)
                        throw new EndOfStreamException();
                    lowByte = m_tableStream.ReadByte();
                    if (lowByte == -1)
                        throw new EndOfStreamException();
                    m_aToUnicode[code] = (char)(highByte * 256 + lowByte);
                }

                int subChar = m_tableStream.ReadByte();
                if (subChar == -1)
                    throw new EndOfStreamException();
                m_bSubChar = (byte)subChar;

                // Any byte after the substitution byte marks the table as corrupt.
                if (m_tableStream.ReadByte() != -1)
                    throw new InvalidDataException();
            }
            catch {
                // Every failure, stream errors included, is replaced by a general Exception naming
                // the table, and the original is not kept.
                throw new Exception("TRANSLITERATION_TABLE_CORRUPT " + EncodingName);
            }
        }

        /// <summary>
        /// Two passes: the first counts the chars above 255 to size the arrays, and the second
        /// fills them.
        /// </summary>
        private void BuildReverseMap() {
            m_nHighCount = 0;
            m_aFromUnicode = new byte[256];
            for (int code = 0; code < 256; code++) {
                // Chars below 256 that no byte decodes to encode as the substitution byte.
                m_aFromUnicode[code] = m_bSubChar;
                if ((m_aToUnicode[code] & 0xFF00) != 0)
                    m_nHighCount++;
            }

            m_aHighBytes = new byte[m_nHighCount];
            m_aHighChars = new char[m_nHighCount];
            m_nHighCount = 0;
            for (int code = 0; code < 256; code++) {
                char ch = m_aToUnicode[code];
                if ((ch & 0xFF00) == 0) {
                    // If two bytes decode to the same char below 256, the higher byte value wins
                    // because its assignment comes later.
                    m_aFromUnicode[ch] = (byte)code;
                } else {
                    m_aHighChars[m_nHighCount] = ch;
                    m_aHighBytes[m_nHighCount] = (byte)code;
                    m_nHighCount++;
                }
            }

            // sort the characters and move their bytes along with them
            char[] aUnsortedChars = (char[])m_aHighChars.Clone();
            byte[] aUnsortedBytes = (byte[])m_aHighBytes.Clone();
            // After sorting, each original pair's byte moves to its char's new position; if two
            // bytes decode to the same high char, both may land in one slot, leaving only one
            // byte.
            Array.Sort<char>(m_aHighChars);
            for (int pos = 0; pos < m_nHighCount; pos++) {
                int sortedPos = Array.BinarySearch<char>(m_aHighChars, aUnsortedChars[pos]);
                m_aHighBytes[sortedPos] = aUnsortedBytes[pos];
            }
        }
    }
}
