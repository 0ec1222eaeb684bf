/*
 * Implements a single-byte .NET Encoding from a 256-entry table that maps each byte to a Unicode
 * char. The table comes from a class in this assembly named from the IANA name, or, when no such
 * class exists, from a binary ".t" file. buildConversionTables then derives the reverse direction.
 * Chars below 0x100 go into a direct 256-entry array, and higher chars go into a sorted array that
 * mapUnicodeChar binary-searches. Every encode or decode step is one byte for one char, so the
 * counts equal the input lengths.
 */
namespace MiviTra.Utility
{
    using System;
    using System.Reflection;
    using System.IO;
    using System.Text;


    internal class UtilTransliteratorUsingTable : Encoding
    {
        #region Constructors and destructors
        /// <summary>
        /// A table class takes precedence, and the file is read only when GetType finds no class.
        /// Either path fills toClientArray_ and encodedUndefinedCharacter_, which
        /// buildConversionTables needs before it can run.
        /// </summary>
        internal UtilTransliteratorUsingTable(string className, string encodingName, int codePage,
            EncoderFallback encoderFallback, DecoderFallback decoderFallback)
        {
            this.encodingName_ = encodingName;
            this.codePage_ = codePage;

            // The lookup ignores case and returns null instead of throwing when the class is
            // missing.
            Type type = Assembly.GetExecutingAssembly().GetType(className, false, true);

            m_encoderFallback = encoderFallback;
            if (m_encoderFallback != null)
                m_encoderFallbackBuffer = m_encoderFallback.CreateFallbackBuffer();

            m_decoderFallback = decoderFallback;
            if (m_decoderFallback != null)
                m_decoderFallbackBuffer = m_decoderFallback.CreateFallbackBuffer();

            if (type == null)
            {
                string fileName = getFileName(encodingName);

                try
                {
                    this.istream_ = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch   // NOTE DevPartner: EH01  any file/not-found exception from FileStream constructor.
                {
                }

                if (this.istream_ == null)
                {
                    throw new UtilException(UtilExceptionReason.TRANSLITERATION_TABLE_NOT_FOUND, encodingName);
                }

                try
                {
                    this.loadTable();
                }
                finally
                {
                    // The stream is closed even when loadTable throws on a corrupt file.
                    this.istream_.Close();
                }
            }
            else
            {
                // Passing true allows a non-public constructor, and the cast requires the type to
                // derive from UtilTransliterationTable.
                UtilTransliterationTable utt = (UtilTransliterationTable)Activator.CreateInstance(type, true);
                this.toClientArray_ = utt.ToUnicodeTable;
                this.encodedUndefinedCharacter_ = utt.UndefinedCharByte;
            }

            this.buildConversionTables();
        }
        #endregion

        #region Getters and setters
        internal byte UndefinedCharacter
        {
            get { return this.encodedUndefinedCharacter_; }
        }

        public override int CodePage
        {
            get { return this.codePage_; }
        }


        public override string EncodingName
        {
            get { return this.encodingName_; }
        }


        public override string WebName
        {
            get { return this.encodingName_; }
        }
        #endregion

        # region Public methods
        /// <summary>
        /// The count is exact for any input, since every char becomes exactly one byte, even when
        /// the char is unmapped.
        /// </summary>
        public override int GetByteCount(char[] chars, int index, int count)
        {
            return count;
        }


        /// <summary>
        /// charIndex is absolute within chars, so the position passed on to the fallback buffer is
        /// the char's index in the caller's array.
        /// </summary>
        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            int totalCount = charCount;

            for (; charCount > 0; charCount--)
            {
                bytes[byteIndex] = this.encode(chars[charIndex], charIndex);
                byteIndex++;
                charIndex++;
            }

            return totalCount;
        }


        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            return count;
        }


        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            int totalCount = byteCount;

            for (; byteCount > 0; byteCount--)
            {
                chars[charIndex] = this.decode(bytes[byteIndex]);
                byteIndex++;
                charIndex++;
            }

            return totalCount;
        }


        public override int GetMaxByteCount(int charCount)
        {
            return charCount;
        }


        public override int GetMaxCharCount(int byteCount)
        {
            return byteCount;
        }
        #endregion


        #region Private methods and  constants
        private static string getClassName(string ianaName)
        {
            return "MiviTra.Utility.UtilTransliterationTable_" + ianaName.Replace('-', '_');
        }


        private static string getFileName(string ianaName)
        {
            return ianaName + ".t";
        }


        /// <summary>
        /// Chars below 0x100 are looked up directly in the array, so 0xE9 reads
        /// toServerArray_[0xE9]. Higher chars such as U+20AC go through the sorted search.
        /// </summary>
        private byte encode(char src, int charIndex)
        {
            if ((src & 0xff00) != 0)
            {
                return this.mapUnicodeChar(src, charIndex);
            }
            return this.toServerArray_[src];
        }


        private char decode(byte src)
        {
            return this.toClientArray_[src & 0xff];
        }


        /// <summary>
        /// The binary search with a null comparer uses the default char ordering, which matches the
        /// Array.Sort done in buildConversionTables. A char that is not found notifies and resets
        /// the fallback buffer, and encodes to the undefined byte.
        /// </summary>
        private byte mapUnicodeChar(char unicode, int charIndex)
        {
            int index = Array.BinarySearch<char>(this.unicodeChars_, unicode, null);

            if (index >= 0)
            {
                return this.unicodeBytes_[index];
            }

            if (m_encoderFallbackBuffer != null)
            {
                m_encoderFallbackBuffer.Fallback(unicode, charIndex);
                m_encoderFallbackBuffer.Reset();
            }

            return this.encodedUndefinedCharacter_;
        }


        /// <summary>
        /// The file must be exactly 513 bytes: 256 two-byte values high byte first, so 0x20 0xAC
        /// gives U+20AC, followed by one undefined-character byte. A short file, a trailing extra
        /// byte or any other failure is rethrown as a plain Exception whose message names the
        /// encoding.
        /// </summary>
        private void loadTable()
        {
            this.toClientArray_ = new char[256];

            try
            {
                for (int index = 0; index < 256; index++)
                {
                    int high = this.istream_.ReadByte();
                    if (high == -1)
                    {
                        throw new Exception();
                    }

                    int low = this.istream_.ReadByte();
                    if (low == -1)
                    {
                        throw new Exception();
                    }

                    this.toClientArray_[index] = (char)(high * 256 + low);
                }

                int data = this.istream_.ReadByte();
                if (data == -1)
                {
                    throw new Exception();
                }
                this.encodedUndefinedCharacter_ = (byte)data;

                if (this.istream_.ReadByte() != -1)
                {
                    throw new Exception();
                }
            }

            catch
            {
                throw new Exception("TRANSLITERATION_TABLE_CORRUPT " + this.EncodingName);
            }
        }


        /// <summary>
        /// The first pass presets every direct entry to the undefined byte and counts the table
        /// chars that are 0x100 or higher. The second pass fills the direct array; when two bytes
        /// decode to the same low char, the higher byte wins. It also collects high chars with
        /// their bytes in byte order. The chars are then sorted and each byte is moved to its
        /// char's new slot. For example, 0x80→U+20AC and 0x85→U+2026 start as [20AC, 2026] with
        /// [80, 85] and end as [2026, 20AC] with [85, 80].
        /// </summary>
        private void buildConversionTables()
        {
            this.unicodeCount_ = 0;
            this.toServerArray_ = new byte[256];

            // Counts how many 2-byte matches there are... 
            int i;
            for (i = 0; i < 256; i++)
            {
                this.toServerArray_[i] = this.encodedUndefinedCharacter_;
                if ((this.toClientArray_[i] & 0xff00) != 0)
                {
                    this.unicodeCount_++;
                }
            }

            this.unicodeBytes_ = new byte[unicodeCount_];
            this.unicodeChars_ = new char[unicodeCount_];
            this.unicodeCount_ = 0;

            char val;
            for (int index = 0; index < 256; index++)
            {
                val = this.toClientArray_[index];
                if ((val & 0xff00) == 0)
                {
                    this.toServerArray_[val] = (byte)index;
                }
                else
                {
                    this.unicodeChars_[this.unicodeCount_] = val;
                    this.unicodeBytes_[this.unicodeCount_] = (byte)index;
                    this.unicodeCount_++;
                }
            }

            // Making copies of the arrays that preserve the proper association of the
            // unicode chac and the corresponding byte values:
            char[] unicodeCharsOriginalAssociation = new char[this.unicodeCount_];

            for (i = 0; i < this.unicodeCount_; i++)
            {
                unicodeCharsOriginalAssociation[i] = this.unicodeChars_[i];
            }

            byte[] unicodeBytesOriginalAssociation = new byte[this.unicodeCount_];
            for (i = 0; i < this.unicodeCount_; i++)
            {
                unicodeBytesOriginalAssociation[i] = this.unicodeBytes_[i];
            }

            // Only the chars are sorted; the loop below restores each byte to its char's new
            // position.
            Array.Sort<char>(this.unicodeChars_);

            for (i = 0; i < this.unicodeCount_; i++)
            {
                int index = Array.BinarySearch<char>(this.unicodeChars_,
                    unicodeCharsOriginalAssociation[i], null);
                this.unicodeBytes_[index] = unicodeBytesOriginalAssociation[i];
            }
        }
        #endregion

        #region Internal explorations added to .NET Encoding
        internal static Encoding GetEncoding(int codePage)
        {
            return GetEncoding(codePage, null, null);
        }


        /// <summary>
        /// The IANA name for the code page names both the table class and the file. A code page
        /// with no IANA name throws TRANSLITERATION_TABLE_NOT_FOUND.
        /// </summary>
        internal static Encoding GetEncoding(int codePage, EncoderFallback encoderFallback, DecoderFallback decoderFallback)
        {
            string ianaName = UtilTransliterator.CodepageToIANAName(codePage);
            if (ianaName == null)
            {
                throw new UtilException(UtilExceptionReason.TRANSLITERATION_TABLE_NOT_FOUND, (codePage.ToString()));
            }

            string className = getClassName(ianaName);

            return new UtilTransliteratorUsingTable(className, ianaName, codePage, encoderFallback, decoderFallback);
        }


        internal static Encoding GetEncoding(string encodingName)
        {
            return GetEncoding(encodingName, null, null);
        }


        internal static Encoding GetEncoding(string encodingName, EncoderFallback encoderFallback, DecoderFallback decoderFallback)
        {
            // The upper-cased name is used for the class name, the code page lookup and the ".t"
            // file name.
            encodingName = encodingName.ToUpper();

            string className = getClassName(encodingName);
            int codePage = UtilTransliterator.IANANameToCodepage(encodingName);

            return new UtilTransliteratorUsingTable(className, encodingName, codePage, encoderFallback, decoderFallback);
        }


        /// <summary>
        /// The class lookup uses the upper-cased name, but the file check uses the name exactly as
        /// passed.
        /// </summary>
        internal static bool HasEncoding(string name)
        {
            string className = getClassName(name.ToUpper());
            Type type = Assembly.GetExecutingAssembly().GetType(className, false, true);

            if ((type != null) || File.Exists(getFileName(name)))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// This only checks that the code page maps to an IANA name, not that a table class or file
        /// exists.
        /// </summary>
        internal static bool HasEncoding(int codepage)
        {
            return UtilTransliterator.CodepageToIANAName(codepage) != null;
        }
        #endregion


        #region Private data --- Private data and constants
        internal const string footprint = "$Revision:   1.6.5.0  $";

        // encoding fallback bookkeeping.
        protected EncoderFallback m_encoderFallback;
        protected EncoderFallbackBuffer m_encoderFallbackBuffer;
        protected DecoderFallback m_decoderFallback;
        protected DecoderFallbackBuffer m_decoderFallbackBuffer;

        private string encodingName_;           // encoding name
        private int codePage_;                  // Windows code page of this encoding

        private Stream istream_;                    // in-memory stream where
        // the table is loaded from

        // Encoding object "real estate":
        private byte encodedUndefinedCharacter_; // value written to output when encoding fails.
        /// <summary>
        /// Indexed by byte value, each entry gives the Unicode char that byte decodes to.
        /// </summary>
        private char[] toClientArray_;          // All Unicode characters used in the mapping
        /// <summary>
        /// Indexed by chars below 0x100, each entry gives the byte to write, or the undefined byte
        /// when no table entry maps to that char.
        /// </summary>
        private byte[] toServerArray_;          // Mappings from Unicode where all values are 1-byte
        private byte[] unicodeBytes_;           // Byte values for mapping from Unicode values
        /// <summary>
        /// Sorted ascending after buildConversionTables, with unicodeBytes_ reordered to stay
        /// aligned index for index.
        /// </summary>
        private char[] unicodeChars_;           // Unicode values that correspond to byte values (1-to-1 mapping to unicodeBytes_)
        private int unicodeCount_;              // How many Unicode characters there are of this encoding
        #endregion
    }
}
