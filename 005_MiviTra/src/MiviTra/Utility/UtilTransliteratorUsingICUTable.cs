/*
 * Loads a character map in ICU .ucm text form and exposes it as a .NET Encoding. The constructor
 * looks for a .ucm file first and then for an embedded resource, and parses the table once in
 * buildConversionTables. That pass fills a 65536-entry Unicode-to-charset array, a 256-entry array
 * for lead or single bytes, per-lead-byte rows for second bytes, and a hashtable for three- and
 * four-byte codes; readByteSequence turns each "\xHH" run into an integer and tracks the shortest
 * and longest runs. GetBytes and GetChars only read these tables, and GetChars also tracks
 * shift-out/shift-in state for stateful maps. The static GetEncoding overloads resolve a code page
 * or name through UtilTransliterator and build a new instance on every call.
 */
namespace MiviTra.Utility
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.IO;
    using System.Globalization;
    using System.Text;


    internal class UtilTransliteratorUsingICUTable : Encoding
    {
        #region Constructors and destructors
        /// <summary>
        /// Lookup order is a file named by getFileName, then any manifest resource whose
        /// upper-cased name contains the upper-cased map name. When several resources match, the
        /// last one in the list is used, because the loop does not stop at the first match. For a
        /// map name "ibm-37", the file is ".\ibm-37.ucm", and any resource containing "IBM-37"
        /// qualifies.
        /// </summary>
        internal UtilTransliteratorUsingICUTable(string ICUMapName, int codePage,
            EncoderFallback encoderFallback, DecoderFallback decoderFallback)
        {
            // An empty or null name is rejected before any file or resource lookup, so the
            // substring test below never runs with an empty pattern.
            if ((ICUMapName == null) || (ICUMapName.Length == 0))
            {
                throw new UtilException(UtilExceptionReason.TRANSLITERATION_TABLE_NOT_FOUND, "");
            }

            this.encodingName_ = ICUMapName;

            this.codePage_ = codePage;

            // Each fallback buffer is created once and kept for the life of the instance, so every
            // encoding call on this object shares it.
            m_encoderFallback = encoderFallback;
            if (m_encoderFallback != null)
                m_encoderFallbackBuffer = m_encoderFallback.CreateFallbackBuffer();

            m_decoderFallback = decoderFallback;
            if (m_decoderFallback != null)
                m_decoderFallbackBuffer = m_decoderFallback.CreateFallbackBuffer();

            string fileName = getFileName(ICUMapName);
            // Upper-casing here and on each resource name below makes the substring match ignore
            // case.
            string simpleFileName = ICUMapName.ToUpper();

            try
            {
                // Any failure to open the file is swallowed, and istream_ stays null, which sends
                // the lookup on to the embedded resources.
                this.istream_ = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch   // NOTE DevPartner: EH01  any file/not-found exception from FileStream constructor.
            {       // NOTE DevPartner: EH02  catch is just fall-through; just attempt to find by embedded.
            }

            String[] allNames;

            if (this.istream_ == null)
            {
                allNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                if (allNames != null)
                {
                    for (int i = 0; i < allNames.Length; i++)
                    {
                        if (allNames[i].ToUpper().IndexOf(simpleFileName) >= 0)
                        {
                            this.istream_ = Assembly.GetExecutingAssembly().GetManifestResourceStream(allNames[i]);
                        }
                    }
                }
                if (this.istream_ == null)
                {
                    // This is reached only when neither the file nor any resource name matched.
                    throw new UtilException(UtilExceptionReason.TRANSLITERATION_TABLE_NOT_FOUND, this.encodingName_);
                }
            }

            // Closing the reader in the finally block also closes the underlying file or resource
            // stream, so after construction only the parsed tables remain.
            StreamReader sr = new StreamReader(this.istream_);
            try
            {
                this.buildConversionTables(sr);
            }

            finally
            {
                try
                {
                    sr.Close();
                }
                catch   // NOTE DevPartner: EH01  any exception on close.
                {       // NOTE DevPartner: EH02  don't care; cleanup only.
                }
            }
        }
        #endregion


        #region Getters and setters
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


        #region Public methods
        /// <summary>
        /// The upper bound follows the map type: two bytes per char for DBCS, maxBytes_ per char
        /// for MBCS and one for SBCS. For example, a stateful map whose longest code is 2 bytes
        /// gives 10 * (2 + 2) = 40 for 10 chars. maxBytes_ counts every sequence readByteSequence
        /// parsed, including &lt;subchar&gt; lines.
        /// </summary>
        public override int GetMaxByteCount(int charCount)
        {
            switch (this.mapType_)
            {
                case ICUMapType.DBCS:
                    return (charCount * 2);
                case ICUMapType.MBCS:
                    return (charCount * this.maxBytes_);
                case ICUMapType.SBCS:
                    return charCount;

                case ICUMapType.UNKNOWN:
                case ICUMapType.STATEFUL:
                default:
                    // NOTE: we don't know the max bytes.  Since there are shift-in
                    // and shift out characters, need two extra bytes for each char:
                    return charCount * (this.maxBytes_ + 2);
            }
        }


        /// <summary>
        /// For DBCS every char takes two bytes, so integer division gives the count, and 5 bytes
        /// yield 2. The other types assume at most one char per byte.
        /// </summary>
        public override int GetMaxCharCount(int byteCount)
        {
            if (this.mapType_ == ICUMapType.DBCS)
            {
                return (int)(byteCount / 2);
            }
            else
            {
                return byteCount;
            }
        }


        /// <summary>
        /// The result is exact only for DBCS and SBCS, where each char has a fixed width. MBCS,
        /// STATEFUL and UNKNOWN maps throw here, so callers that size buffers through this method
        /// cannot use those types.
        /// </summary>
        public override int GetByteCount(char[] chars, int index, int count)
        {
            switch (this.mapType_)
            {
                case ICUMapType.DBCS:
                    return count * 2;

                case ICUMapType.MBCS:
                    throw new Exception("TO DO");

                case ICUMapType.SBCS:
                    return count;

                case ICUMapType.STATEFUL:
                    throw new Exception("TO DO");

                case ICUMapType.UNKNOWN:
                    throw new Exception("TO DO");

                default:
                    return count;
            }
        }


        /// <summary>
        /// The width of each output code comes from the size of its table value: below 0x100 writes
        /// one byte, up to 0xFFFF writes two bytes high byte first, and larger values write three
        /// or four. In stateful maps, 0x0E is written before the first two-byte code after single
        /// bytes, and 0x0F before the return to single bytes. For example, 'A' mapped to 0xC1
        /// followed by a char mapped to 0x4281 gives C1 0E 42 81 0F. Three- and four-byte codes
        /// never change the shift state.
        /// </summary>
        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            int uchar;
            int nBytes = 0;
            bool shifted = false;

            for (int i = 0; i < charCount; i++)
            {
                uchar = chars[charIndex + i];
                // fallback_ is non-zero for table entries marked |1 or |2 and for chars the table
                // never mapped, which the CHARMAP setup marks 2. The buffer is notified and then
                // reset, and the byte or bytes written still come from unicodeToCharsetMapping_;
                // chars the table never mapped get subChar_.
                if ((this.m_encoderFallbackBuffer != null) && (this.fallback_[uchar] != 0))
                {
                    this.m_encoderFallbackBuffer.Fallback(((char)uchar), i);
                    this.m_encoderFallbackBuffer.Reset();
                }

                // The cast to uint matters for four-byte codes whose first byte is 0x80 or higher,
                // because readByteSequence stores them as negative ints; as uint they fall through
                // to the four-byte branch.
                UInt32 encoded = (uint)unicodeToCharsetMapping_[uchar];
                if (encoded < 0x100)
                {
                    if (shifted && (this.mapType_ == ICUMapType.STATEFUL))
                    {
                        bytes[byteIndex + nBytes++] = 0xf;
                        shifted = false;
                    }
                    bytes[byteIndex + nBytes++] = (byte)encoded;
                }
                else if (encoded <= 0xffff)
                {
                    // A run of two-byte codes is opened by a single 0x0E, and shifted stays true
                    // until a one-byte code or the end of the input closes it with 0x0F.
                    if ((this.mapType_ == ICUMapType.STATEFUL) && (!shifted))
                    {
                        bytes[byteIndex + nBytes++] = 0xe;
                        shifted = true;
                    }
                    bytes[byteIndex + nBytes++] = (byte)(encoded >> 8);
                    bytes[byteIndex + nBytes++] = (byte)encoded;
                }
                else if (encoded <= 0xffffff)
                {
                    bytes[byteIndex + nBytes++] = (byte)(encoded >> 16);
                    bytes[byteIndex + nBytes++] = (byte)((encoded >> 8) & 0xff);
                    bytes[byteIndex + nBytes++] = (byte)(encoded & 0xff);
                }
                else
                {
                    bytes[byteIndex + nBytes++] = (byte)(encoded >> 24);
                    bytes[byteIndex + nBytes++] = (byte)((encoded >> 16) & 0xff);
                    bytes[byteIndex + nBytes++] = (byte)((encoded >> 8) & 0xff);
                    bytes[byteIndex + nBytes++] = (byte)(encoded & 0xff);
                }
            }
            // Output that ends while shifted gets a trailing 0x0F, because GetChars rejects input
            // that ends shifted.
            if (shifted && (this.mapType_ == ICUMapType.STATEFUL))
            {
                bytes[byteIndex + nBytes++] = 0xf;
            }
            return nBytes;
        }


        /// <summary>
        /// The count is found by decoding into a scratch buffer of one char per byte, which is
        /// never too small for any map type.
        /// </summary>
        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            return this.GetChars(bytes, index, count, new char[count], 0);
        }


        /// <summary>
        /// The result is the number of chars written. Stateful input starts unshifted on every
        /// call. There, 0x0E makes following bytes pairs looked up in the second-byte rows, 0x0F
        /// returns to single bytes, and the shift bytes themselves produce no char. So C1 0E 42 81
        /// 0F decodes to 2 chars. Other map types use the value in the lead-byte array to decide
        /// how many bytes to consume. Bytes with no mapping become '?', and any input that ends
        /// inside a sequence throws TRANSLITERATION_DATA_FORMAT_ERROR.
        /// </summary>
        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {

            int j = 0;
            int i = 0;
            int val;
            int val2;

            int val3;
            int fourByteMap;
            object val4;


            bool shifted = false;       // only used for stateful encodings

            if (this.mapType_ == ICUMapType.STATEFUL)
            {
                while (i < byteCount)
                {
                    val = bytes[i + byteIndex];
                    i++;
                    if (shifted == false)
                    {
                        if (val == 0xe)
                        {
                            shifted = true;
                        }
                        else
                        {
                            // Unmapped single bytes already hold '?' from the CHARMAP setup; an
                            // entry of -1 is also turned into '?'.
                            if (this.primaryCharsetToUnicodeMapping_[val] != -1)
                            {
                                chars[charIndex + j] = (char)this.primaryCharsetToUnicodeMapping_[val];
                            }
                            else
                            {
                                chars[charIndex + j] = '?';
                            }
                            j++;
                        }
                    }
                    else
                    {
                        if (val == 0xf)
                        {
                            shifted = false;
                        }
                        else
                        {
                            // In shifted mode every char needs a pair, so a lone trailing byte is
                            // malformed.
                            if (i >= byteCount)
                            {
                                throw new UtilException(UtilExceptionReason.TRANSLITERATION_DATA_FORMAT_ERROR, this.encodingName_);
                            }

                            val2 = bytes[i + byteIndex] & 0xff;
                            i++;
                            // A null row means no two-byte code in the table starts with this
                            // byte.
                            if ((this.secondaryCharsetToUnicodeMapping_[val] != null) &&
                                    (this.secondaryCharsetToUnicodeMapping_[val][val2] != -1))
                            {
                                chars[charIndex + j] = (char)this.secondaryCharsetToUnicodeMapping_[val][val2];
                            }
                            else
                            {
                                chars[charIndex + j] = '?';
                            }
                            j++;
                        }
                    }
                }

                if (shifted)
                {
                    // Input that ends while still shifted, that is without a closing 0x0F, is
                    // rejected; GetBytes always emits the closing byte.
                    throw new UtilException(UtilExceptionReason.TRANSLITERATION_DATA_FORMAT_ERROR, this.encodingName_);
                }
            }
            else
            {
                int max = charIndex + chars.Length;

                while ((i < byteCount) && (j < max))
                {
                    val = bytes[i + byteIndex];
                    val3 = this.primaryCharsetToUnicodeMapping_[val];
                    i++;

                    switch (val3)
                    {
                        // buildConversionTables stores -1 for bytes that start a two-byte code, -3
                        // for three-byte leads and -4 for four-byte leads; values of 0 or more are
                        // the Unicode char itself.
                        case -1: // need to consume a second byte:
                            if (i >= byteCount)
                            {
                                throw new UtilException(UtilExceptionReason.TRANSLITERATION_DATA_FORMAT_ERROR, this.encodingName_);
                            }

                            val2 = bytes[i + byteIndex];
                            i++;
                            if ((this.secondaryCharsetToUnicodeMapping_[val] != null) &&
                                    (this.secondaryCharsetToUnicodeMapping_[val][val2] != -1))
                            {
                                chars[charIndex + j] = (char)this.secondaryCharsetToUnicodeMapping_[val][val2];
                            }
                            else
                            {
                                chars[charIndex + j] = '?';
                            }
                            j++;
                            break;

                        case -3: // need to consume two more bytes:
                            // Two more bytes are needed. With byteCount 5 and a lead at index 3, i
                            // is 4 here and 4 >= 4 throws, because only one byte is left.
                            if (i >= byteCount - 1)
                            {
                                throw new UtilException(UtilExceptionReason.TRANSLITERATION_DATA_FORMAT_ERROR, this.encodingName_);
                            }

                            val2 = bytes[i + byteIndex];
                            i++;
                            int val5 = bytes[i + byteIndex];
                            i++;

                            // The key is rebuilt high byte first, exactly as readByteSequence
                            // combined the same bytes, so bytes 0x8F 0xA2 0xAF look up key
                            // 0x8FA2AF.
                            fourByteMap = (val << 16) | (val2 << 8) | val5;
                            val4 = this.threePlusBytesCharsetToUnicodeMapping_[fourByteMap];
                            if (val4 == null)
                            {
                                chars[charIndex + j] = '?';
                            }
                            else
                            {
                                // The hashtable holds boxed ints, so the value is unboxed to int
                                // before narrowing to char.
                                chars[charIndex + j] = (char)(int)val4;
                            }
                            j++;

                            break;

                        case -4: // need to consume three more bytes:
                            if (i >= byteCount - 2)
                            {
                                throw new UtilException(UtilExceptionReason.TRANSLITERATION_DATA_FORMAT_ERROR, this.encodingName_);
                            }

                            val2 = bytes[i + byteIndex];
                            i++;
                            val5 = bytes[i + byteIndex];
                            i++;
                            int val6 = bytes[i + byteIndex];
                            i++;

                            // A first byte of 0x80 or more makes this key negative, which matches
                            // the negative int readByteSequence produced for the same four bytes.
                            fourByteMap = (val << 24) | (val2 << 16) | (val5 << 8) | val6;
                            val4 = this.threePlusBytesCharsetToUnicodeMapping_[fourByteMap];
                            if (val4 == null)
                            {
                                chars[charIndex + j] = '?';
                            }
                            else
                            {
                                chars[charIndex + j] = (char)(int)val4;
                            }
                            j++;

                            break;

                        default:
                            chars[charIndex + j] = (char)val3;
                            j++;
                            break;
                    }
                }
            }
            return j;
        }
        #endregion


        #region Private methods
        /// <summary>
        /// Every "\xHH" token from offset to the end of the line is read and combined high byte
        /// first, so "\x42\x81" returns 0x4281. The array holds four bytes, which caps a code at
        /// four bytes. The call also widens minBytes_ and maxBytes_ to cover this sequence's
        /// length. A line with no backslash, or a backslash not followed by 'x', throws
        /// ICU_TRANSLITERATION_TABLE_FORMAT_ERROR.
        /// </summary>
        private int readByteSequence(String line, int offset)
        {
            int[] bytes = new int[4];
            for (int i = 0; i < 4; i++)
            {
                bytes[i] = 0;
            }
            int index = offset;
            int nbytes = 0;
            int rtn = 0;

            int start = line.IndexOf('\\', index);
            if (start == -1)
            {
                throw new UtilException(UtilExceptionReason.ICU_TRANSLITERATION_TABLE_FORMAT_ERROR, this.encodingName_);
            }
            while (start != -1)
            {
                nbytes++;

                if (line[start + 1] != 'x')
                {
                    throw new UtilException(UtilExceptionReason.ICU_TRANSLITERATION_TABLE_FORMAT_ERROR, this.encodingName_);
                }
                bytes[nbytes - 1] =
                    Int32.Parse(line.Substring(start + 2, 2), NumberStyles.HexNumber);

                // Skips past the backslash, the 'x' and the two hex digits before searching for
                // the next token.
                index = start + 4;
                start = line.IndexOf('\\', index);
            }

            for (int i = 0; i < nbytes; i++)
            {
                rtn = (rtn << 8) | bytes[i];
            }

            if (this.minBytes_ > nbytes)
            {
                this.minBytes_ = nbytes;
            }

            if (this.maxBytes_ < nbytes)
            {
                this.maxBytes_ = nbytes;
            }

            return rtn;
        }


        /// <summary>
        /// The parse reads the .ucm text line by line and moves between two states. Outside CHARMAP
        /// it reads the &lt;subchar&gt;, &lt;subchar1&gt; and &lt;uconv_class&gt; header keywords;
        /// inside, each entry line has the form "&lt;Uxxxx&gt; \xHH... |n". Blank lines and lines
        /// whose first column is '#' are skipped in both states. The order of header lines matters:
        /// &lt;uconv_class&gt; must come before the entries because entry handling checks for
        /// STATEFUL, and &lt;subchar&gt; must come before CHARMAP for its value to fill the
        /// unmapped entries.
        /// </summary>
        private void buildConversionTables(StreamReader sr)
        {
            this.unicodeToCharsetMapping_ = new int[0x10000];
            this.primaryCharsetToUnicodeMapping_ = new int[0x100];
            this.secondaryCharsetToUnicodeMapping_ = new int[0x100][];
            this.fallback_ = new int[0x10000];

            try
            {
                bool inCharMap = false;
                int j;
                string line = sr.ReadLine();
                while (line != null)
                {
                    if ((line.Trim().Equals(String.Empty)) || (line[0] == '#'))
                    {
                        // skip blank lines and comment lines
                        line = sr.ReadLine();
                        continue;
                    }

                    int peekAt;
                    if (inCharMap == false)
                    {
                        peekAt = 0;
                        if ((line.Substring(peekAt, 7).ToUpper().Equals("CHARMAP")))
                        {
                            // The tables are initialized when CHARMAP is seen, not at allocation.
                            // Every Unicode entry gets the current subChar_ and fallback status 2,
                            // and every single byte decodes to '?' until an entry overwrites it.
                            inCharMap = true;

                            // Initialize lookup tables:
                            for (int i = 0; i < 0x10000; i++)
                            {
                                this.unicodeToCharsetMapping_[i] = this.subChar_;
                                this.fallback_[i] = 2;
                            }
                            for (int i = 0; i < 0x100; i++)
                            {
                                this.primaryCharsetToUnicodeMapping_[i] = '?';
                            }
                        }
                        else if ((line.Substring(peekAt, 9).ToUpper().Equals("<SUBCHAR>")))
                        {
                            // subChar_ replaces the 0x3F default only for table initialization
                            // that happens after this line.
                            this.subChar_ = this.readByteSequence(line, 9);
                        }
                        else if ((line.Substring(peekAt, 10).ToUpper().Equals("<SUBCHAR1>")))
                        {
                            this.subChar1_ = this.readByteSequence(line, 10);
                        }
                        else if (line.Substring(peekAt, 13).ToUpper().Equals("<UCONV_CLASS>"))
                        {
                            // The class name is the text between the first pair of double quotes,
                            // so <uconv_class> "DBCS" selects DBCS. Both EBCDIC_STATEFUL and
                            // ASCII_STATEFUL become STATEFUL, and any other name throws
                            // ICU_MAPTYPE_NOT_SUPPORTED.
                            int start = line.IndexOf('"');
                            if (start == -1)
                            {
                                throw new UtilException(UtilExceptionReason.ICU_TRANSLITERATION_TABLE_FORMAT_ERROR, this.encodingName_);
                            }

                            int end = line.IndexOf('"', start + 1);
                            if (end == -1)
                            {
                                throw new UtilException(UtilExceptionReason.ICU_TRANSLITERATION_TABLE_FORMAT_ERROR, this.encodingName_);
                            }

                            string type = line.Substring(start + 1, end - start - 1).ToUpper();
                            if (type.Equals("SBCS"))
                            {
                                this.mapType_ = ICUMapType.SBCS;
                            }
                            else if (type.Equals("DBCS"))
                            {
                                this.mapType_ = ICUMapType.DBCS;
                            }
                            else if (type.Equals("MBCS"))
                            {
                                this.mapType_ = ICUMapType.MBCS;
                            }
                            else if (type.Equals("EBCDIC_STATEFUL"))
                            {
                                this.mapType_ = ICUMapType.STATEFUL;
                            }
                            else if (type.Equals("ASCII_STATEFUL"))
                            {
                                this.mapType_ = ICUMapType.STATEFUL;
                            }
                            else
                            {
                                throw new UtilException(UtilExceptionReason.ICU_MAPTYPE_NOT_SUPPORTED, this.encodingName_ + " type " + type);
                            }
                        }
                    }
                    else // We are in the charmap section!
                    {
                        // Leaving the section returns to header parsing; a later CHARMAP line
                        // would reinitialize every table.
                        if ((line.Substring(0, 11).ToUpper().Equals("END CHARMAP")))
                        {
                            inCharMap = false;
                            line = sr.ReadLine();
                            continue;
                        }

                        // An entry must begin with "<U", four hex digits and '>', so only code
                        // points up to U+FFFF fit into the 65536-entry arrays, for example
                        // "<U00C4> \x63 |0".
                        if (((line[0] != '<') || (line[1] != 'U')) || (line[6] != '>'))
                        {
                            throw new UtilException(UtilExceptionReason.ICU_TRANSLITERATION_TABLE_FORMAT_ERROR, this.encodingName_);
                        }

                        string hexString = line.Substring(2, 4);
                        j = Int32.Parse(hexString, NumberStyles.HexNumber);
                        // The byte sequence is read from just after the closing '>' to the end of
                        // the line.
                        int charsetCode = this.readByteSequence(line, 6);

                        // The precision indicator is the integer after the first '|' at or after
                        // index 10, so "|0" gives 0. A line without it is a format error.
                        int fallback_start_idx = line.IndexOf('|', 10);
                        if (fallback_start_idx == -1)
                        {
                            throw new UtilException(UtilExceptionReason.ICU_TRANSLITERATION_TABLE_FORMAT_ERROR, this.encodingName_);
                        }

                        int fallbackValue = Int32.Parse(line.Substring(fallback_start_idx + 1));
                        // Every entry except |3 sets the encode direction. Only entries with |0 or |3 feed
                        // the decode tables below, so other fallback mappings cannot affect decoding.
                        if (fallbackValue != 3)
                        {
                            this.fallback_[j] = fallbackValue;
                            this.unicodeToCharsetMapping_[j] = charsetCode;
                        }
                        if (fallbackValue == 0 || fallbackValue == 3)
                        {
                            // Single-byte codes map straight to Unicode in the lead-byte array.
                            if ((charsetCode < 0x100) && (charsetCode >= 0))
                            {
                                this.primaryCharsetToUnicodeMapping_[charsetCode] = j;
                            }
                            if ((charsetCode > 255) &&
                                    (charsetCode < 0x10000))
                            {
                                // A two-byte code is split into lead and trail bytes, so 0x4281
                                // becomes row 0x42, column 0x81.
                                int val1 = charsetCode >> 8;
                                int val2 = charsetCode & 0xff;
                                // Stateful maps leave the lead byte's single-byte mapping alone,
                                // because shift bytes rather than lead-byte markers select
                                // two-byte decoding there; the same byte value can be both a
                                // single char and a lead byte.
                                if (this.mapType_ != ICUMapType.STATEFUL)
                                {
                                    // marks first byte as a double byte lead:
                                    this.primaryCharsetToUnicodeMapping_[val1] = -1;
                                }
                                // Rows are allocated only for bytes that actually lead a two-byte
                                // code, and each new row is filled with '?' so unlisted trail
                                // bytes decode to '?'.
                                if (this.secondaryCharsetToUnicodeMapping_[val1] == null)
                                {
                                    this.secondaryCharsetToUnicodeMapping_[val1] = new int[0x100];
                                    for (int i = 0; i < 0x100; i++)
                                    {
                                        this.secondaryCharsetToUnicodeMapping_[val1][i] = '?';
                                    }
                                }
                                this.secondaryCharsetToUnicodeMapping_[val1][val2] = j;
                            }
                            // The uint comparison also catches four-byte codes that
                            // readByteSequence stored as negative ints.
                            if ((uint)charsetCode > 0xffff)
                            {
                                // Shifting right until one byte remains isolates the first byte,
                                // so 0x8FA2AF gives 0x8F.
                                uint firstByte = (uint)charsetCode;
                                while (firstByte > 0xff)
                                {
                                    firstByte = firstByte >> 8;
                                }

                                if ((uint)charsetCode <= 0xffffff)
                                {
                                    // marks first byte as three-byte lead:
                                    this.primaryCharsetToUnicodeMapping_[firstByte] = -3;
                                }
                                else
                                {
                                    // marks first byte as four-byte lead:
                                    this.primaryCharsetToUnicodeMapping_[firstByte] = -4;
                                }

                                if (this.threePlusBytesCharsetToUnicodeMapping_ == null)
                                {
                                    this.threePlusBytesCharsetToUnicodeMapping_ = new Hashtable();
                                }

                                // Hashtable.Add throws on a key that is already present, so two |0
                                // or |3 entries for the same three- or four-byte code stop the
                                // parse.
                                this.threePlusBytesCharsetToUnicodeMapping_.Add(charsetCode, j);
                            }
                        }
                    }
                    line = sr.ReadLine();
                }
            }
            catch (IOException)
            {
                // The IOException is rethrown with its original stack, and other exceptions also
                // pass through, so any parse failure aborts construction.
                throw;
            }
        }
        #endregion


        #region Private static methodsand constants
        /// <summary>
        /// The path is relative to the current working directory.
        /// </summary>
        private static string getFileName(string ICUMapName)
        {
            return @".\" + ICUMapName + ".ucm";
        }
        #endregion


        #region Internal explorations added to .NET Encoding
        internal static Encoding GetEncoding(int codePage)
        {
            return GetEncoding(codePage, null, null);
        }


        /// <summary>
        /// A code page that UtilTransliterator cannot name throws TRANSLITERATION_TABLE_NOT_FOUND
        /// with the code page as text. Otherwise a new instance is built, and its table is parsed
        /// again.
        /// </summary>
        internal static Encoding GetEncoding(int codePage, EncoderFallback encoderFallback,
            DecoderFallback decoderFallback)
        {
            string mapName = UtilTransliterator.CodepageToICUMapName(codePage);
            if (mapName == null)
            {
                throw new UtilException(UtilExceptionReason.TRANSLITERATION_TABLE_NOT_FOUND, (codePage.ToString()));
            }

            return new UtilTransliteratorUsingICUTable(mapName, codePage, encoderFallback, decoderFallback);
        }


        internal static Encoding GetEncoding(string encodingName)
        {
            return GetEncoding(encodingName, null, null);
        }


        internal static Encoding GetEncoding(string encodingName, EncoderFallback encoderFallback,
            DecoderFallback decoderFallback)
        {
            // The upper-cased name is used for the code page lookup and is also passed on as the
            // map name for the file and resource search.
            encodingName = encodingName.ToUpper();

            int codePage = UtilTransliterator.ICUMapNameToCodepage(encodingName);

            return new UtilTransliteratorUsingICUTable(encodingName, codePage, encoderFallback, decoderFallback);
        }
        #endregion


        #region Private data and constants
        internal const string footprint = "$Revision:   1.9.3.0  $";

        private string encodingName_;           // encoding name
        private int codePage_;                  // Windows code page of this encoding

        /// <summary>
        /// GetChars and buildConversionTables write the bare values -1, -3 and -4, which carry the
        /// meanings named here.
        /// </summary>
        private const int DOUBLE_BYTE = -1;     // marks lead byte of a double byte DBCS char
        private const int USE_HASHTABLE_3_BYTES = -3;   // redirects three byte lookups to hashtable
        private const int USE_HASHTABLE_4_BYTES = -4;   // redirects four byte lookups to hashtable

        /// <summary>
        /// The value held when CHARMAP is reached is what unmapped Unicode chars encode to.
        /// </summary>
        private int subChar_ = 0x3f;      // substitution character in the charset range
        private const int QUESTION_MARK = '?';   // default substitution character in Unicode
        /// <summary>
        /// The minimum starts at 4 and the maximum at 1, so the first sequence parsed sets both.
        /// </summary>
        private int minBytes_ = 4;                  // minimum bytes per char
        private int maxBytes_ = 1;                  // maximum bytes per char
        private ICUMapType mapType_;                // the character set type

        /// <summary>
        /// This array is indexed by UTF-16 code unit, and each entry holds the whole charset code
        /// as one int with its bytes high byte first.
        /// </summary>
        private int[] unicodeToCharsetMapping_;     // mapping between Unicode to encoded value
        private int[] primaryCharsetToUnicodeMapping_;  // mapping from encoded value to Unicode
        /// <summary>
        /// Rows are indexed [lead][trail], and a row stays null when no two-byte code starts with
        /// that lead byte.
        /// </summary>
        private int[][] secondaryCharsetToUnicodeMapping_;   // Needed for DBCS only
        /// <summary>
        /// Entries hold the .ucm precision indicator of the mapping; 2 marks chars with no entry.
        /// GetBytes triggers the fallback on any non-zero value.
        /// </summary>
        private int[] fallback_;                 // specifies fallback status of a character
        /// <summary>
        /// The table stays null until the first three- or four-byte entry, and GetChars reaches it
        /// only for bytes marked -3 or -4, which are set in the same step that adds the key.
        /// </summary>
        private Hashtable threePlusBytesCharsetToUnicodeMapping_;   // Needed for any three or four byte encoded
        // character
        private int subChar1_;                // obsolete

        /// <summary>
        /// The stream is opened and closed within the constructor.
        /// </summary>
        private Stream istream_;                    // in-memory stream where
        // the table is loaded from

        // encoding fallback bookkeeping.
        protected EncoderFallback m_encoderFallback;
        /// <summary>
        /// GetBytes uses this single buffer for every call on this instance.
        /// </summary>
        protected EncoderFallbackBuffer m_encoderFallbackBuffer;
        protected DecoderFallback m_decoderFallback;
        protected DecoderFallbackBuffer m_decoderFallbackBuffer;

        // the character set types that are supported:
        private enum ICUMapType : short
        {
            /// <summary>
            /// UNKNOWN is the value when the table has no &lt;uconv_class&gt; line; GetByteCount
            /// throws for it, and GetMaxByteCount falls back to its widest estimate.
            /// </summary>
            UNKNOWN = 0,
            SBCS = 1,
            DBCS = 2,
            MBCS = 3,
            STATEFUL = 4
        }
        #endregion
    }
}
