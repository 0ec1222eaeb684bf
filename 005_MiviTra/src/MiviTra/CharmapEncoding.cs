/*
 * Builds a text Encoding from an ICU-style .ucm character map, which it loads from a file in the
 * working directory or, failing that, from an embedded resource. The constructor opens the map,
 * and readMapFile parses its header and CHARMAP body into lookup tables, using TCVToInt to turn
 * each "\xNN" byte sequence into one packed integer. Those tables are filled once and then only
 * read: GetBytes encodes through m_pFromUnicodeTable, adding shift bytes for stateful maps.
 * GetChars decodes through m_pToUnicodeTable, where negative marker values send a lead byte to the
 * double-byte rows or to the hashtable of three- and four-byte codes. The byte-count methods
 * choose their formula from the map class named in the header.
 */
namespace MiviTra
{
    namespace Utility
    {
        using System;
        using System.Collections;
        using System.IO;
        using System.Reflection;
        using System.Text;

        /// <summary>
        /// Encoding whose conversion tables come from a .ucm map; each lookup table is indexed by a
        /// Unicode value or by the first byte of a code.
        /// </summary>
        internal class CharmapEncoding : Encoding
        {
            /// <summary>
            /// Set from the &lt;uconv_class&gt; header line and Unknown if that line is absent; it
            /// picks the byte-count formulas and whether GetBytes and GetChars handle shift bytes.
            /// </summary>
            private enum CharmapType : short
            {
                Unknown = 0,  // no class given in the table
                Sbcs = 1,     // single byte
                Dbcs = 2,     // double-byte code
                Mbcs = 3,     // multi-byte code
                Stateful = 4  // state-controlled, EBCDIC or ASCII shift characters
            }

            internal const string RevisionTag = "$Revision:   1.9.4.0  $";

            /******************************************************************/

            private const int UNSUPPORTED_CONVERSION = -1;  /* use -1, per unicode.org usage, NOT -22 */
            /// <summary>
            /// Markers stored in m_pToUnicodeTable for the lead byte of a three- or four-byte code;
            /// being negative, they can't clash with a Unicode value from 0 to 0xFFFF.
            /// </summary>
            private const int INVALID_CHARACTER = -3; // 3 byte code for ICU transliteration, invalid 
            private const int INVALID_CHARACTER_F = -4; // 4 byte code for ICU transliteration, invalid 
            /// <summary>
            /// Default for every decode slot, so a byte with no mapping decodes to (char)0x3F,
            /// which is '?'.
            /// </summary>
            private const int EBCDIC_SUBCHAR = 0x3f;      /* always use SUB for EBCDIC encodings */

            /******************************************************************/

            private string m_strMapName;                   /* table path and name, used for exceptions */
            /// <summary>
            /// Only reported through CodePage; conversion never reads it.
            /// </summary>
            private int m_lCCSID;                    /* converter CCSID */
            private CharmapType m_eMapType;                 /* map type */
            /// <summary>
            /// Indexed by the first byte; holds a Unicode value or one of the negative markers
            /// telling GetChars how many more bytes to read.
            /// </summary>
            private int[] m_pToUnicodeTable;        /* EBCDIC to Unicode or SBCS lookup table */
            /// <summary>
            /// Indexed by Unicode value; set to 2 for every value when CHARMAP is reached, then to
            /// the map's flag, so GetBytes sends every value not mapped with flag 0 to the fallback
            /// buffer.
            /// </summary>
            private int[] m_aByteCharMap;           /* fallback flag of each Unicode value */
            /// <summary>
            /// One row of 256 per lead byte, created only when a two-byte code with that lead byte
            /// appears; other rows stay null.
            /// </summary>
            private int[][] m_pDBCSUnicodeTable;        /* DBCS to Unicode lookup table */
            /// <summary>
            /// Maps a whole three- or four-byte code packed big-endian into an int to its Unicode
            /// value; null until the first such entry.
            /// </summary>
            private Hashtable m_th;                    /* table of 3 & 4 byte codes */
            /// <summary>
            /// Packed byte code for each Unicode value: below 256 is one byte, below 65536 two, and
            /// larger or negative values three or four.
            /// </summary>
            private int[] m_pFromUnicodeTable;      /* Unicode to EBCDIC lookup table */
            /// <summary>
            /// Copied into every slot of m_pFromUnicodeTable only when the CHARMAP line is read, so
            /// a &lt;subchar&gt; line has effect only if it comes before CHARMAP.
            /// </summary>
            private int m_wSubChar = 0x3f;           /* substitution character */
            private int m_wSubChar1;                 /* substitution character second byte */
            /// <summary>
            /// Closed through the StreamReader that wraps it in the constructor.
            /// </summary>
            private Stream m_fileStream;			     /* file I/O object to open conversion table */
            /// <summary>
            /// The buffers are created once in the constructor and shared by all calls; GetBytes
            /// resets the encoder buffer after each fallback.
            /// </summary>
            protected System.Text.EncoderFallback FallbackEncoder = null;
            protected System.Text.EncoderFallbackBuffer FallbackEncoderBuffer = null;
            protected System.Text.DecoderFallback FallbackDecoder = null;
            protected System.Text.DecoderFallbackBuffer FallbackDecoderBuffer = null;

            /******************************************************************/
            private int m_nMinBytesPerCodePage = 4;
            /// <summary>
            /// Widest code seen by TCVToInt, starting at 1; the minimum above starts at 4 and only
            /// goes down. Both also count &lt;subchar&gt; lines.
            /// </summary>
            private int m_nMaxBytesPerCodePage = 1;

            /*
            * This method is used to read in the original Unicode to Non-Unicode
            * translation table.  It is designed to read in 16 bit Unicode charaters
            * and 8 bit or 16 bit Non-Unicode codepages
            *
            */

            internal CharmapEncoding(string sMap, int lCCSID,
                                    EncoderFallback ef, DecoderFallback df)
                : base()
            {
                // A null or empty name is rejected before any file or resource lookup, with an
                // empty detail string.
                if (sMap == null || sMap.Length == 0)
                    throw new UtilException(UtilExceptionReason.TRANSLITERATION_TABLE_NOT_FOUND, "");

                m_strMapName = sMap;
                m_lCCSID = lCCSID;

                // With a null EncoderFallback the buffer stays null and GetBytes reports nothing.
                FallbackEncoder = ef;
                if (FallbackEncoder != null)
                    FallbackEncoderBuffer = FallbackEncoder.CreateFallbackBuffer();
                FallbackDecoder = df;
                if (FallbackDecoder != null)
                    FallbackDecoderBuffer = FallbackDecoder.CreateFallbackBuffer();

                // The file path uses the name as given, while the resource search below compares
                // upper-cased names.
                String sFileName = IcuFileName(sMap);
                String sMapName = sMap.ToUpper();

                // Any failure to open the file, such as a missing file or denied access, is
                // swallowed so that the embedded resources are searched instead.
                try
                {
                    m_fileStream = new System.IO.FileStream(sFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                }
                catch
                {
                    // then try to get it from the resource file
                }

                if (m_fileStream == null)
                {
                    Assembly executingAssembly;
                    executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                    String[] sManifestList = executingAssembly.GetManifestResourceNames();
                    if (sManifestList != null)
                    {
                        // Resource names are matched by case-insensitive substring and the loop
                        // doesn't stop, so the last matching name in manifest order supplies the
                        // stream.
                        for (int i = 0; i < sManifestList.Length; i++)
                        {
                            if (sManifestList[i].ToUpper().IndexOf(sMapName) >= 0)
                            {
                                m_fileStream = executingAssembly.GetManifestResourceStream(sManifestList[i]);
                            }
                        }
                    }
                    // Reached when neither the file nor any resource matched; the message carries
                    // the map name.
                    if (m_fileStream == null)
                        throw new UtilException(UtilExceptionReason.TRANSLITERATION_TABLE_NOT_FOUND, m_strMapName);
                }

                // Closing this reader later also closes m_fileStream.
                StreamReader fileReader = new System.IO.StreamReader(m_fileStream);

                try
                {
                    // Any parse error passes to the caller, but only after the finally block has
                    // closed the reader.
                    readMapFile(fileReader);
                }
                finally
                {
                    // An error from Close is ignored so that it can't replace an exception thrown
                    // by readMapFile.
                    try { fileReader.Close(); }
                    catch { }
                }

                return;
            }

            private static string IcuFileName(string sMap)
            {
                // Relative path, resolved against the process working directory; for example "X"
                // gives ".\X.ucm".
                return ".\\" + sMap + ".ucm";
            }

            internal static Encoding CreateEncoding(int lCCSID)
            {
                return CreateEncoding(lCCSID, null, null);
            }

            internal static Encoding CreateEncoding(int lCCSID, EncoderFallback ef, DecoderFallback df)
            {
                // Code page to map name through CodePageMap; an unknown code page throws with the
                // number as the detail.
                String sMap = CodePageMap.GetIcuMapName(lCCSID);
                if (sMap == null)
                    throw new UtilException(UtilExceptionReason.TRANSLITERATION_TABLE_NOT_FOUND, lCCSID.ToString());

                return new CharmapEncoding(sMap, lCCSID, ef, df);
            }

            internal static Encoding CreateEncoding(string sMap)
            {
                return CreateEncoding(sMap, null, null);
            }

            internal static Encoding CreateEncoding(string sMap, EncoderFallback ef, DecoderFallback df)
            {
                // The upper-cased name becomes EncodingName; the code page from CodePageMap is
                // passed on without a check.
                sMap = sMap.ToUpper();
                int lCCSID = CodePageMap.GetIcuCodePage(sMap);
                return new CharmapEncoding(sMap, lCCSID, ef, df);
            }

            /*
             * This method reads a translation table, either Unicode to Non-Unicode,
             * or Non-Unicode to Unicode.  It creates the appropriate structures in
             * memory to allow for fast conversion of character sets.
             */

            private void readMapFile(System.IO.StreamReader mapFileReader)
            {
                // The tables are allocated before parsing, but their default fill happens only
                // when the CHARMAP line is met.
                m_pToUnicodeTable = new int[256];
                m_aByteCharMap = new int[65536];
                m_pDBCSUnicodeTable = new int[256][];
                m_pFromUnicodeTable = new int[65536];

                try
                {
                    int uniValue, byteLen, srcIdx;
                    String srcString;
                    Boolean bFoundCharMap = false;
                    String sReadLine = mapFileReader.ReadLine();

                    while (sReadLine != null)
                    {
                        // Blank lines and lines starting with '#' in the first column are skipped
                        // both in the header and in the body.
                        if (sReadLine.Trim().Equals(String.Empty) ||
                                    sReadLine[0] == '#')
                        {
                            sReadLine = mapFileReader.ReadLine();
                            continue;
                        }

                        // Header mode compares fixed-length prefixes, so a non-blank header line
                        // shorter than a tested prefix makes Substring throw
                        // ArgumentOutOfRangeException. Long enough lines that match no keyword are
                        // ignored.
                        if (!bFoundCharMap)
                        {
                            // Starts the body and resets all defaults; a second CHARMAP section
                            // would reset them again and wipe the earlier entries.
                            if (sReadLine.Substring(0, 7).ToUpper().Equals("CHARMAP"))
                            {
                                bFoundCharMap = true;

                                for (uniValue = 0; uniValue < 65536; uniValue++)
                                {
                                    m_pFromUnicodeTable[uniValue] = m_wSubChar;
                                    m_aByteCharMap[uniValue] = 2;
                                }
                                for (int i = 0; i < 256; i++)
                                {
                                    m_pToUnicodeTable[i] = EBCDIC_SUBCHAR;
                                }
                            }
                            else if (sReadLine.Substring(0, 9).ToUpper().Equals("<SUBCHAR>"))
                            {
                                // For example "<subchar> \x3F" gives 0x3F, and "<subchar>
                                // \xFE\xFE" gives 0xFEFE.
                                m_wSubChar = TCVToInt(sReadLine, 9);
                            }
                            else if (sReadLine.Substring(0, 10).ToUpper().Equals("<SUBCHAR1>"))
                            {
                                m_wSubChar1 = TCVToInt(sReadLine, 10);
                            }
                            else if (sReadLine.Substring(0, 13).ToUpper().Equals("<UCONV_CLASS>"))
                            {
                                // byteLen and srcIdx are reused here as the positions of the two
                                // quotes; for example <uconv_class> "SBCS" yields SBCS.
                                byteLen = sReadLine.IndexOf('"');
                                if (byteLen == -1)
                                    throw new UtilException(UtilExceptionReason.ICU_TRANSLITERATION_TABLE_FORMAT_ERROR, m_strMapName);

                                srcIdx = sReadLine.IndexOf('"', byteLen + 1);
                                if (srcIdx == -1)
                                    throw new UtilException(UtilExceptionReason.ICU_TRANSLITERATION_TABLE_FORMAT_ERROR, m_strMapName);

                                srcString = sReadLine.Substring(byteLen + 1, srcIdx - byteLen - 1).ToUpper();

                                // Both stateful classes map to the same type, so both use bytes 14
                                // and 15 to shift.
                                if (srcString.Equals("SBCS"))
                                {
                                    // single byte codepage
                                    m_eMapType = CharmapType.Sbcs;
                                }
                                else if (srcString.Equals("DBCS"))
                                {
                                    // this table contains one or more values above 255, so
                                    // it is a double byte characterset
                                    m_eMapType = CharmapType.Dbcs;
                                }
                                else if (srcString.Equals("MBCS"))
                                {
                                    m_eMapType = CharmapType.Mbcs;
                                }
                                else if (srcString.Equals("EBCDIC_STATEFUL"))
                                {
                                    m_eMapType = CharmapType.Stateful;
                                }
                                else if (srcString.Equals("ASCII_STATEFUL"))
                                {
                                    m_eMapType = CharmapType.Stateful;
                                }
                                else
                                {
                                    throw new UtilException(UtilExceptionReason.ICU_MAPTYPE_NOT_SUPPORTED, m_strMapName + " type " + srcString);
                                }
                            }
                        }
                        else
                        {

                            // Returns to header mode; a body line shorter than 11 characters makes
                            // Substring throw.
                            if (sReadLine.Substring(0, 11).ToUpper().Equals("END CHARMAP"))
                            {
                                bFoundCharMap = false;
                                sReadLine = mapFileReader.ReadLine();
                                continue;
                            }

                            // A body line must start with "<U" plus exactly four hex digits and
                            // '>', as in "<U0041> \xC1 |0", so code points above U+FFFF fail here.
                            if ((sReadLine[0] != '<') || (sReadLine[1] != 'U') || (sReadLine[6] != '>'))
                                throw new UtilException(UtilExceptionReason.ICU_TRANSLITERATION_TABLE_FORMAT_ERROR, m_strMapName);

                            srcString = sReadLine.Substring(2, 4);
                            uniValue = int.Parse(srcString, System.Globalization.NumberStyles.HexNumber);
                            // Reads every "\xNN" group on the rest of the line into one big-endian
                            // value; for example "\x42\x41" gives 0x4241.
                            byteLen = TCVToInt(sReadLine, 6); // parses the ICU nn form where nn is the codepage octets

                            // The flag is everything after the first '|' found from position 10
                            // on, parsed as an int.
                            srcIdx = sReadLine.IndexOf('|', 10);
                            if (srcIdx == -1)
                                throw new UtilException(UtilExceptionReason.ICU_TRANSLITERATION_TABLE_FORMAT_ERROR, m_strMapName);

                            int lFallBackFlag = int.Parse(sReadLine.Substring(srcIdx + 1));

                            // Later entries for the same Unicode value overwrite earlier ones in
                            // both encode tables.
                            if (lFallBackFlag != 3) // flag 3 entries are used for decoding only
                            {
                                m_aByteCharMap[uniValue] = lFallBackFlag; // used by GetBytes

                                m_pFromUnicodeTable[uniValue] = (int)byteLen;
                            }

                            // Round-trip entries (flag 0) and decode-only entries (flag 3) fill the
                            // decode tables; other fallback entries set only the encode table above,
                            // so the mapping is one way.
                            if (lFallBackFlag == 0 || lFallBackFlag == 3)  /* do NOT fall back */
                            {
                                // A later single-byte entry for a byte value replaces a two-byte
                                // marker set for it earlier.
                                if (byteLen < 256 && byteLen >= 0)
                                {
                                    m_pToUnicodeTable[byteLen] = (int)uniValue;
                                }
                                // For example 0x4241 goes to row 0x42, column 0x41. For
                                // non-stateful maps the lead byte 0x42 is marked -1 so that
                                // GetChars reads a second byte, while stateful maps keep the
                                // single-byte meaning because shift state decides the width.
                                if (byteLen > 255 && byteLen < 65536)
                                {
                                    // byte values can range 0-0xff
                                    // first U+nn from ICU table is the first byte
                                    int hVal = (int)(byteLen >> 8);
                                    int lVal = (int)(byteLen & (int)(0xff));

                                    if (m_eMapType != CharmapType.Stateful)
                                        m_pToUnicodeTable[hVal] = UNSUPPORTED_CONVERSION;

                                    // New rows are filled with 0x3F so that low bytes without an
                                    // entry decode to '?'.
                                    if (m_pDBCSUnicodeTable[hVal] == null)
                                    {
                                        m_pDBCSUnicodeTable[hVal] = new int[256];
                                        for (int camp1 = 0; camp1 < 256; camp1++)
                                        {
                                            /* unpopulated low-byte characters return SUB */
                                            m_pDBCSUnicodeTable[hVal][camp1] =
                                                    EBCDIC_SUBCHAR;
                                        }
                                    }
                                    // populate the DBCS table
                                    m_pDBCSUnicodeTable[hVal][lVal] = (int)uniValue;
                                }
                                // Codes with the top bit set in four bytes are negative as ints,
                                // so they land here as well.
                                if (byteLen > 65535 || byteLen < 0)
                                {
                                    // codepage values of three or four bytes

                                    int firstNibble; // d<PL or d<FL

                                    // Shifting right as unsigned leaves the most significant
                                    // non-zero byte, the one GetChars sees first; for example
                                    // 0x8FA1A1 gives 0x8F.
                                    firstNibble = byteLen;
                                    while ((uint)firstNibble > 255)
                                    {
                                        firstNibble = (int)((uint)firstNibble >> 8);
                                    }
                                    // Negative values fall to the four-byte branch, which matches
                                    // their top byte being 0x80 or more.
                                    if (byteLen >= 0 && byteLen < 0x1000000) // 3 byte code
                                    {
                                        m_pToUnicodeTable[firstNibble] = INVALID_CHARACTER;

                                    }
                                    else // 4 byte code
                                    {
                                        m_pToUnicodeTable[firstNibble] = INVALID_CHARACTER_F;
                                    }

                                    // populate the hashmap for future lookups
                                    if (m_th == null)
                                    {
                                        m_th = new Hashtable();
                                    }
                                    // Hashtable.Add throws ArgumentException when the same
                                    // multi-byte code is listed twice with flag 0 or 3.
                                    m_th.Add(byteLen, uniValue);
                                }
                            }
                        }
                        sReadLine = mapFileReader.ReadLine();
                    }
                }
                catch (System.IO.IOException)
                {
                    // Read errors propagate unchanged, just like every other exception raised
                    // during parsing.
                    throw;
                }

            }

            /// <summary>
            /// Packs up to four "\xNN" bytes, starting at the first backslash at or after iOffset,
            /// into one big-endian int, and widens the tracked byte range. A fifth group overflows
            /// aBytesUsed and throws IndexOutOfRangeException.
            /// </summary>
            private int TCVToInt(String sLine, int iOffset)
            {
                int[] aBytesUsed = new int[4];
                int iLen;
                int convertedInt;
                for (iLen = 0; iLen < 4; iLen++) { aBytesUsed[iLen] = 0; }
                int iMove = iOffset;
                int value = 0;
                int iIdx = 0; // number of ICU "\xnn" codepage values

                // A line with no backslash after the offset has no byte code and is a format
                // error.
                int tIdx = sLine.IndexOf('\\', iMove);
                if (tIdx == -1)       /* indexOf returns -1 it it cannot find */
                    throw new UtilException(UtilExceptionReason.ICU_TRANSLITERATION_TABLE_FORMAT_ERROR, m_strMapName);

                while (tIdx != -1)
                {
                    iIdx++;
                    // Each backslash must be followed by 'x' and two hex digits.
                    if (sLine[tIdx + 1] != 'x')
                    {
                        throw new UtilException(UtilExceptionReason.ICU_TRANSLITERATION_TABLE_FORMAT_ERROR, m_strMapName);
                    }
                    // parse the two bytes (converting hex)
                    aBytesUsed[iIdx - 1]
                            = int.Parse(sLine.Substring(tIdx + 2, 2),
                            System.Globalization.NumberStyles.HexNumber);
                    // Skips the four characters of one "\xNN" group.
                    iMove = tIdx + 4;  /* \\x + 2 positions for ICU code point */
                    tIdx = sLine.IndexOf('\\', iMove);
                }

                // For example \x8F, \xA1, \xA1 gives 0x8FA1A1; four bytes whose first is 0x80 or
                // more give a negative int.
                for (int campl = 0; campl < iIdx; campl++)
                {
                    value = (value << 8) | aBytesUsed[campl];
                }
                if (m_nMinBytesPerCodePage > iIdx)
                {
                    m_nMinBytesPerCodePage = iIdx;
                }
                if (m_nMaxBytesPerCodePage < iIdx)
                {
                    m_nMaxBytesPerCodePage = iIdx;
                }
                convertedInt = value;

                return convertedInt;
            }

            public override string EncodingName
            {
                get
                {
                    return m_strMapName;
                }
            }

            /// <summary>
            /// For a map chosen by name, this is the value that CodePageMap returned for that name.
            /// </summary>
            public override int CodePage
            {
                get
                {
                    return m_lCCSID;
                }
            }

            /// <summary>
            /// Worst case per type: an Mbcs map whose widest code is 3 bytes gives 30 bytes for 10
            /// chars. Stateful and Unknown maps add 2 bytes per char, so a stateful map with 2-byte
            /// codes allows 4 bytes per char.
            /// </summary>
            public override int GetMaxByteCount(int charCount)
            {
                switch (m_eMapType)
                {
                    case CharmapType.Dbcs:
                        return charCount * 2;
                    case CharmapType.Mbcs:
                        return charCount * m_nMaxBytesPerCodePage;
                    case CharmapType.Sbcs:
                        return charCount;
                    default:  // added 2 bytes to allow for shift from U+000E to
                              // U+000F characters

                        return charCount * (m_nMaxBytesPerCodePage + 2);
                }

            }

            /// <summary>
            /// Dbcs maps allow half as many chars as bytes, rounded down (7 bytes give 3 chars);
            /// other types allow one char per byte.
            /// </summary>
            public override int GetMaxCharCount(int byteCount)
            {
                if (m_eMapType == CharmapType.Dbcs)
                    return (int)(byteCount / 2);
                return byteCount;
            }

            /// <summary>
            /// Dbcs counts 2 bytes and Sbcs 1 byte per char without looking at the chars; Mbcs,
            /// Stateful and Unknown maps throw.
            /// </summary>
            public override int GetByteCount(char[] chars, int index, int count)
            {
                switch (m_eMapType)
                {
                    case CharmapType.Dbcs:
                        return count * 2;
                    case CharmapType.Mbcs:
                        throw new Exception("TO DO");
                    case CharmapType.Sbcs:
                        return count;
                    case CharmapType.Stateful:
                        throw new Exception("TO DO");
                    case CharmapType.Unknown:
                        throw new Exception("TO DO");
                }
                return count;
            }

            /// <summary>
            /// Writes 1 to 4 big-endian bytes per char and returns the total written. The shift
            /// state is local, so every call starts and ends unshifted.
            /// </summary>
            public override int GetBytes(char[] chars, int charIndex,
                                        int charCount, byte[] bytes, int byteIndex)
            {

                int codePoint;
                int idxOut = 0;
                Boolean bShifted = false;

                for (int i = 0; i < charCount; i++)
                {
                    // Each UTF-16 code unit, including each half of a surrogate pair, is looked up
                    // on its own.
                    codePoint = chars[charIndex + i];
                    if (FallbackEncoderBuffer != null)
                    {
                        // Any flag other than 0, including the default 2 for unmapped values, is
                        // reported at position i relative to charIndex. The buffer is then reset
                        // at once, and the table value is still written.
                        if (m_aByteCharMap[codePoint] != 0) /* only 0 flag acceptable value */
                        {
                            FallbackEncoderBuffer.Fallback((char)codePoint, i);
                            FallbackEncoderBuffer.Reset();
                        }
                    }
                    // The cast to uint sends negative packed four-byte codes to the last branch.
                    uint outCp = (uint)m_pFromUnicodeTable[codePoint];
                    if (outCp < 256)
                    {
                        // With stateful maps a run such as single, double, single becomes s, 14,
                        // hi, lo, 15, s; the shift-in byte is written only on leaving a
                        // double-byte run.
                        if (bShifted && m_eMapType == CharmapType.Stateful)
                        {
                            bytes[byteIndex + idxOut++] = (byte)15; // ControlConstants.SHIFT_IN;
                            bShifted = false;
                        }
                        bytes[byteIndex + idxOut++] = (byte)outCp;
                    }
                    else if (outCp > 0xff && outCp < 65536)
                    {
                        if (m_eMapType == CharmapType.Stateful && !bShifted)
                        {
                            bytes[byteIndex + idxOut++] = (byte)14; // ControlConstants.SHIFT_OUT;
                            bShifted = true;
                        }
                        bytes[byteIndex + idxOut++] = (byte)(outCp >> 8);
                        bytes[byteIndex + idxOut++] = (byte)(outCp);
                    }
                    else if (outCp > 65535 && outCp < 16777216)
                    {
                        // Three-byte codes are written without any shift bytes.
                        bytes[byteIndex + idxOut++] = (byte)(outCp >> 16);
                        bytes[byteIndex + idxOut++] = (byte)((outCp >> 8) & (uint)0xff);
                        bytes[byteIndex + idxOut++] = (byte)(outCp & (uint)0xff);
                    }
                    else
                    {
                        bytes[byteIndex + idxOut++] = (byte)(outCp >> 24);
                        bytes[byteIndex + idxOut++] = (byte)((outCp >> 16) & (uint)0xff);
                        bytes[byteIndex + idxOut++] = (byte)((outCp >> 8) & (uint)0xff);
                        bytes[byteIndex + idxOut++] = (byte)(outCp & (uint)0xff);
                    }
                }

                // a double-byte run at the end is closed with a shift-in byte
                if (bShifted && m_eMapType == CharmapType.Stateful)
                {
                    bytes[byteIndex + idxOut++] = (byte)15; // ControlConstants.SHIFT_IN;
                }

                return idxOut;
            }

            public override int GetCharCount(byte[] bytes, int index,
                                           int count)
            {
                // Each byte yields at most one char, so a scratch array of count chars is enough
                // for the decode.
                return GetChars(bytes, index, count, new char[count], 0); // decode into scratch space to count the characters
            }

            public override int GetChars(byte[] bytes, int byteIndex, int byteCount,
                                        char[] chars, int charIndex)
            {
                int nOutCount = 0;
                int idx = 0;
                int cp, hCode;
                Boolean bShifted = false;

                // Stateful input: byte 14 enters double-byte mode and 15 leaves it. Outside that
                // mode each byte maps directly through m_pToUnicodeTable.
                if (m_eMapType == CharmapType.Stateful)
                {
                    while (idx < byteCount)
                    {
                        cp = bytes[idx + byteIndex];
                        idx++;
                        if (!bShifted)
                        {
                            if (cp == 14) // default onShift
                            {
                                bShifted = true;
                                continue;
                            }
                            else
                            {
                                chars[charIndex + nOutCount] =
                                    (char)m_pToUnicodeTable[cp];
                            }
                            nOutCount++;
                            continue;
                        }

                        // shifted checks
                        if (cp == 15) // default onUnShift
                        {
                            bShifted = false;
                            continue;
                        }
                        // A lead byte as the last input byte while shifted has no second byte and
                        // throws.
                        if (idx >= byteCount)
                        {
                            throw new UtilException(UtilExceptionReason.TRANSLITERATION_DATA_FORMAT_ERROR, m_strMapName);
                        }

                        // The lead byte picks the row and this byte the column; a lead byte with
                        // no row decodes to '?'.
                        hCode = bytes[idx + byteIndex] & 0xff;
                        idx++;
                        // DBCS character assembly
                        if (m_pDBCSUnicodeTable[cp] != null &&
                                    m_pDBCSUnicodeTable[cp][hCode] != null)
                        {
                            chars[charIndex + nOutCount] =
                                (char)m_pDBCSUnicodeTable[cp][hCode];
                        }
                        else
                        {
                            chars[charIndex + nOutCount] = '?'; // ERROR_UNICODEVALUE;
                        }
                        nOutCount++;
                    }
                    // Input that ends without the closing 15 throws, though the chars decoded
                    // before that are already in the output array.
                    if (bShifted)
                    {
                        throw new UtilException(UtilExceptionReason.TRANSLITERATION_DATA_FORMAT_ERROR, m_strMapName);
                    }
                }
                else
                {
                    int maxIdx = charIndex + chars.Length;
                    while (idx < byteCount && nOutCount < maxIdx)
                    {
                        cp = bytes[idx + byteIndex];
                        // The table value, real or marker, decides how many more bytes this char
                        // uses.
                        int unicodeValue = m_pToUnicodeTable[cp];
                        idx++;
                        switch (unicodeValue)
                        {
                            case UNSUPPORTED_CONVERSION:
                                // A two-byte code needs one more byte; otherwise the input is
                                // truncated and a format error is thrown.
                                if (idx >= byteCount)
                                {
                                    throw new UtilException(UtilExceptionReason.TRANSLITERATION_DATA_FORMAT_ERROR, m_strMapName);
                                }
                                hCode = bytes[idx + byteIndex];
                                idx++;
                                // DBCS character assembly
                                if (m_pDBCSUnicodeTable[cp] != null &&
                                    m_pDBCSUnicodeTable[cp][hCode] != null)
                                {
                                    chars[charIndex + nOutCount] =
                                        (char)m_pDBCSUnicodeTable[cp][hCode];
                                }
                                else
                                {
                                    chars[charIndex + nOutCount] = '?';
                                }
                                nOutCount++;
                                break;
                            case INVALID_CHARACTER:
                                int cp1, cp2;
                                // A three-byte code needs two more bytes. They are packed as in
                                // readMapFile, so 8F A1 A1 becomes key 0x8FA1A1; a key that isn't
                                // found decodes to '?'.
                                if (idx >= (byteCount - 1))
                                {
                                    throw new UtilException(UtilExceptionReason.TRANSLITERATION_DATA_FORMAT_ERROR, m_strMapName);
                                }
                                hCode = bytes[idx + byteIndex];
                                idx++;

                                cp1 = bytes[idx + byteIndex];
                                idx++;

                                // byteValue
                                int unIcode = (cp << 16) | (hCode << 8) | cp1;
                                // m_th is not null here, since these markers are set only together
                                // with a hashtable entry.
                                object o = m_th[unIcode];
                                chars[charIndex + nOutCount] =
                                                o != null ? (char)(int)o : '?';
                                nOutCount++;
                                break;
                            case INVALID_CHARACTER_F:
                                // A four-byte code needs three more bytes; a lead byte of 0x80 or
                                // more makes the key negative, matching the key that TCVToInt
                                // stored.
                                if (idx >= (byteCount - 2))
                                {
                                    throw new UtilException(UtilExceptionReason.TRANSLITERATION_DATA_FORMAT_ERROR, m_strMapName);
                                }
                                hCode = bytes[idx + byteIndex];
                                idx++;
                                cp1 = bytes[idx + byteIndex];
                                idx++;
                                cp2 = bytes[idx + byteIndex];
                                idx++;
                                unIcode = (cp << 24) | (hCode << 16) | (cp1 << 8) | cp2;
                                object o1 = m_th[unIcode];
                                chars[charIndex + nOutCount] =
                                                o1 != null ? (char)(int)o1 : '?';
                                nOutCount++;
                                break;
                            // Plain Unicode values, including the 0x3F default for unmapped bytes.
                            default: // unicodeValue is within range
                                chars[charIndex + nOutCount] =
                                                (char)unicodeValue;
                                nOutCount++;
                                break;
                        }
                    }
                }
                // Number of chars written, which GetCharCount also returns.
                return nOutCount;
            }
        }
    }
}
