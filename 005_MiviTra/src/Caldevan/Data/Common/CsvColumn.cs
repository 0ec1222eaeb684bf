/*
 * Holds one field of the current CSV row and converts it on demand to the column's .NET type.
 * Callers feed the field's text through RecordValue. The first segment is only referenced in the
 * caller's buffer (Direct). Further segments, or a call to CopyValue, move the text into a private
 * CsvCharacterBuilder (Copied). RecordFilenameValue instead turns the value into the name of a
 * file under the bulk-files directory (File), which GetChars, GetBytes and GetString open lazily.
 * Reset returns the column to Direct between rows, closes any open file and keeps the copy buffer
 * for reuse.
 */
using System;
using System.IO;
using System.Text;
using MiviTra.Common;

namespace Caldevan.Data.Common
{
    internal sealed partial class CsvColumn
    {
        /// <summary>
        /// Where the current value lives. Direct means a span of a buffer the column does not own,
        /// described by m_directBuffer, m_directOffset and m_directLength. Copied means the
        /// characters in m_copyBuffer. File means m_lobFilename names a file whose contents are the
        /// value.
        /// </summary>
        enum ColumnStorage : int
        {
            Direct = 0,
            Copied,
            File
        }

        // properties populated from the schema settings
        internal string Name;
        internal int Ordinal;
        internal int Size;
        internal int Precision;
        internal int Scale;
        internal bool AllowDBNull;

        // computed based on schema settings
        internal CommonCsvDbType ProviderType;
        /// <summary>
        /// The typed getters compare against this type and throw InvalidCastException on a
        /// mismatch, so it decides which getter a column accepts.
        /// </summary>
        internal Type DataType;

        // computed at initialization based on codepage and content of field
        internal Encoding ExternalFileCodePage;
        internal Encoding SourceColumnCodePage;
        /// <summary>
        /// Checked first by GetData and by every getter: GetData turns a null value into
        /// DBNull.Value, while the getters throw InvalidCastException.
        /// </summary>
        internal bool m_isNull;

        // state of field
        private ColumnStorage m_columnStorage;
        /// <summary>
        /// Set by RecordFilenameValue from the recorded text, and resolved against the bulk-files
        /// directory by OpenLobFile.
        /// </summary>
        private string m_lobFilename;
        private FileStream m_lobFileStream;
        private StreamReader m_lobFileStreamReader;
        /// <summary>
        /// Span of m_directBuffer holding the value while storage is Direct; a length of zero also
        /// tells RecordValue that no segment has arrived yet.
        /// </summary>
        private int m_directOffset;
        private int m_directLength;
        private char[] m_directBuffer;
        /// <summary>
        /// Allocated on first need and kept across Reset, which only clears it, so later rows reuse
        /// its capacity.
        /// </summary>
        private CsvCharacterBuilder m_copyBuffer;

        // access to sibling directory containing LOB file
        private string m_bulkFilesDirectoryName;

        // state of StreamReader
        private long m_LobFileStreamReaderOffset;

        /// <summary>
        /// The directory name is the base that OpenLobFile puts in front of a recorded file name,
        /// and the resolved path must stay inside it.
        /// </summary>
        internal CsvColumn(string bulkFilesDirectoryName)
        {
            m_bulkFilesDirectoryName = bulkFilesDirectoryName;
        }

        internal CsvColumn()
        {
        }

        /// <summary>
        /// Prepares the column for the next row: Direct storage with an empty span, no file name
        /// and not null. The copy buffer is cleared rather than dropped, and any open file stream
        /// is closed so it is not carried over.
        /// </summary>
        internal void Reset()
        {
            m_columnStorage = ColumnStorage.Direct;
            if (m_copyBuffer != null) { m_copyBuffer.Clear(); }
            m_directBuffer = null;
            m_directOffset = 0;
            m_directLength = 0;
            m_lobFilename = null;
            IsNull = false;

            CloseLobFile();
        }

        /// <summary>
        /// Reads the whole file into m_copyBuffer as text and switches to Copied, so every getter
        /// then reads the copy and the file is closed. It relies on m_lobFilename still being set,
        /// and reads through the StreamReader that OpenLobFile creates for string columns.
        /// </summary>
        private void CopyLobFile()
        {
            OpenLobFile();
            // Capacity is the largest character count the encoding can yield from the file's byte
            // length. It is taken only when no buffer exists yet; a buffer kept from an earlier
            // row is reused as it is.
            if (m_copyBuffer == null) { m_copyBuffer = new CsvCharacterBuilder(ExternalFileCodePage.GetMaxCharCount((int)m_lobFileStreamReader.BaseStream.Length)); }
            m_copyBuffer.Clear();
            m_copyBuffer.Append(m_lobFileStreamReader);
            CloseLobFile();

            // Clearing the span keeps Direct-only checks from seeing stale offsets once the value
            // lives in the copy.
            m_columnStorage = ColumnStorage.Copied;
            m_directBuffer = null;
            m_directOffset = 0;
            m_directLength = 0;
        }

        /// <summary>
        /// Detaches the value from the caller's buffer by appending the Direct span to m_copyBuffer
        /// and switching to Copied. A null value, or a value already Copied or File, is left as it
        /// is, so a second call appends nothing.
        /// </summary>
        internal void CopyValue()
        {
            if (m_isNull) { return; }

            // copy direct buffer to secondary buffer
            if (m_columnStorage == ColumnStorage.Direct)
            {
                // Sized to the span on first use. A buffer from an earlier row was cleared by
                // Reset, so appending starts at zero.
                if (m_copyBuffer == null) { m_copyBuffer = new CsvCharacterBuilder(m_directLength); }
                m_copyBuffer.Append(m_directBuffer, m_directOffset, m_directLength);
                m_columnStorage = ColumnStorage.Copied;
                m_directBuffer = null;
                m_directOffset = 0;
                m_directLength = 0;
            }
        }

        /// <summary>
        /// Appends a further segment after the value so far. CopyValue first moves any Direct span
        /// into m_copyBuffer, so the segments end up in order. Example: a Direct span "ab" followed
        /// by segment "cd" leaves "abcd" in the copy buffer. A null value ignores the segment.
        /// </summary>
        internal void CopyValue(char[] value, int offset, int length)
        {
            if (IsNull)
            {
                return;
            }

            CopyValue();
            m_copyBuffer.Append(value, offset, length);
        }

        /// <summary>
        /// Records one segment of the field's text. The first segment is only referenced, with no
        /// copy, so the caller's buffer must keep those characters until CopyValue runs or the row
        /// ends.
        /// </summary>
        internal void RecordValue(char[] value, int offset, int length)
        {
            // handle case where this is the first segment of a value
            if (m_columnStorage == ColumnStorage.Direct && m_directLength == 0)
            {
                m_directBuffer = value;
                m_directOffset = offset;
                m_directLength = length;
                return;
            }
            // A second segment, or any segment after the value was copied, goes through the copy
            // buffer.
            CopyValue(value, offset, length);
        }

        /// <summary>
        /// Takes the file name from inside the recorded value. In Direct storage the offset counts
        /// from the start of the span; in Copied storage it counts from the start of m_copyBuffer.
        /// Example: span offset 100 and filenameOffset 3 read the name from buffer index 103.
        /// Afterwards the storage is File and the value's text is no longer read.
        /// </summary>
        internal void RecordFilenameValue(int filenameOffset, int filenameLength)
        {
            if (m_columnStorage == ColumnStorage.Direct)
            {
                m_lobFilename = new string(m_directBuffer, m_directOffset + filenameOffset, filenameLength);
            }
            else
            {
                m_lobFilename = new string(m_copyBuffer.Chars, filenameOffset, filenameLength);
            }
            m_columnStorage = ColumnStorage.File;
        }

        // used to remove terminal character of values that disappear
        // during binary serialization
        internal void TrimValue(int characterCount)
        {
            // Only the recorded length shrinks; the characters stay in place. Example: a Direct
            // span of length 6 trimmed by 1 is read as 5 characters.
            if (m_columnStorage == ColumnStorage.Direct)
            {
                m_directLength -= characterCount;
            }
            else 
            {
                m_copyBuffer.Length -= characterCount;
            }
        }
        /// <summary>
        /// True for the long character, long binary and both XML provider types.
        /// </summary>
        internal bool IsLong
        {
            get
            {
                return (ProviderType == CommonCsvDbType.LongVarBinary ||
                        ProviderType == CommonCsvDbType.LongVarChar ||
                        ProviderType == CommonCsvDbType.UnicodeLongVarChar ||
                        ProviderType == CommonCsvDbType.XmlText ||
                        ProviderType == CommonCsvDbType.XmlBinary);
            }
        }

        internal bool IsNull
        {
            get { return m_isNull; }
            set { m_isNull = value; }
        }

        private void OpenLobFile()
        {
            // this opens a FileStream on the filename recorded in the parent tabular file
            // OpenLobFile must be called before the column is closed since the filename
            // is stored in buffers which might be recycled before the file is closed
            
            string baseDirectory = Path.GetFullPath(m_bulkFilesDirectoryName + Path.DirectorySeparatorChar);
            // Both paths go through Path.GetFullPath, so relative segments in the file name are
            // resolved before the check. The file must lie strictly below the bulk-files
            // directory, compared without regard to case. A name that resolves outside it, or to
            // the directory itself, throws UnauthorizedAccessException before any file is opened.
            string lobPath = Path.GetFullPath(m_bulkFilesDirectoryName + Path.DirectorySeparatorChar + m_lobFilename);
            if (!lobPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase) ||
                lobPath.Length == baseDirectory.Length)
            {
                throw new UnauthorizedAccessException();
            }

            // FileMode.Open requires an existing file, which is opened for reading only.
            m_lobFileStream = new FileStream(lobPath,
                                             FileMode.Open, FileAccess.Read);

            // supporting StreamReader semantics for character types
            if (DataType == typeof(string))
            {
                // Only string columns get a reader; binary reads use the FileStream directly.
                m_lobFileStreamReader = new StreamReader(m_lobFileStream, ExternalFileCodePage);
            }

            // capture state of StreamReader
            m_LobFileStreamReaderOffset = 0;
        }

        /// <summary>
        /// Closing the reader also closes the FileStream under it, so only one Close is needed.
        /// Both references are then cleared so the next open starts fresh.
        /// </summary>
        private void CloseLobFile()
        {
            // this closes the FileStream on the filename recorded in the parent tabular file

            if (m_lobFileStreamReader != null)
            {
                m_lobFileStreamReader.Close();
            }
            else if (m_lobFileStream != null)
            {
                m_lobFileStream.Close();
            }
            m_lobFileStreamReader = null;
            m_lobFileStream = null;
        }

        /// <summary>
        /// Returns the value boxed as the type its provider type maps to, choosing the typed getter
        /// by provider type. A null value gives DBNull.Value, and an unlisted provider type gives
        /// null.
        /// </summary>
        internal object GetData()
        {
            if (m_isNull) { return DBNull.Value; }
            
            switch (ProviderType)
            {
                case CommonCsvDbType.Char:
                case CommonCsvDbType.VarChar:
                case CommonCsvDbType.LongVarChar:
                case CommonCsvDbType.UnicodeChar:
                case CommonCsvDbType.UnicodeVarChar:
                case CommonCsvDbType.UnicodeLongVarChar:
                case CommonCsvDbType.XmlText:
                // Interval types have no typed getter here and come back as their text.
                case CommonCsvDbType.IntervalMonth:
                case CommonCsvDbType.IntervalYear:
                case CommonCsvDbType.IntervalYearToMonth:
                case CommonCsvDbType.IntervalDay:
                case CommonCsvDbType.IntervalHour:
                case CommonCsvDbType.IntervalMinute:
                case CommonCsvDbType.IntervalSecond:
                case CommonCsvDbType.IntervalDayToHour:
                case CommonCsvDbType.IntervalDayToMinute:
                case CommonCsvDbType.IntervalDayToSecond:
                case CommonCsvDbType.IntervalHourToMinute:
                case CommonCsvDbType.IntervalHourToSecond:
                case CommonCsvDbType.IntervalMinuteToSecond:
                    return GetString();
                case CommonCsvDbType.Decimal:
                    return GetDecimal();
                case CommonCsvDbType.Bit:
                    return GetBoolean();
                case CommonCsvDbType.TinyInt:
                    return GetInt8();
                case CommonCsvDbType.SmallInt:
                    return GetInt16();
                case CommonCsvDbType.Integer:
                    return GetInt32();
                case CommonCsvDbType.BigInt:
                    return GetInt64();
                case CommonCsvDbType.UnsignedTinyInt:
                    return GetUInt8();
                case CommonCsvDbType.UnsignedSmallInt:
                    return GetUInt16();
                case CommonCsvDbType.UnsignedInteger:
                    return GetUInt32();
                case CommonCsvDbType.UnsignedBigInt:
                    return GetUInt64();
                // Both decimal floating types are read as double, matching
                // ConvertProviderTypeToSystemType.
                case CommonCsvDbType.DecFloat16:
                case CommonCsvDbType.DecFloat34:
                    return GetDouble();
                case CommonCsvDbType.SinglePrecision:
                    return GetFloat();
                case CommonCsvDbType.DoublePrecision:
                    return GetDouble();
                case CommonCsvDbType.Binary:
                case CommonCsvDbType.VarBinary:
                case CommonCsvDbType.LongVarBinary:
                case CommonCsvDbType.XmlBinary:
                    // The first call, with no buffer, asks only for the byte length; the array is
                    // then filled in a single call from offset zero.
                    int byteLength = (int) GetBytes(0, null, 0, 0);
                    byte[] bytes = new byte[byteLength];
                    GetBytes(0, bytes, 0, byteLength);
                    return bytes;
                // DATETIME_WITH_TZ has string as its data type but is still converted here, which
                // GetDateTime allows for that provider type.
                case CommonCsvDbType.Date:
                case CommonCsvDbType.Time:
                case CommonCsvDbType.DateTime:
                case CommonCsvDbType.DateTimeWithTz:
                    return GetDateTime();
                case CommonCsvDbType.Guid:
                    return GetGuid();
                default:
                    return null;
            }
        }

        //-----------------------------------
        // GetData Methods
        //-----------------------------------

        internal long GetChars(long fieldOffset, char[] destinationBuffer, int destinationOffset, int length)
        {
            // limited to string and character data
            if (m_isNull ||
                (DataType != typeof(string) &&
                 DataType != typeof(char[]) &&
                 // supporting client side conversion of double-encoded numeric datatypes
                 ProviderType != CommonCsvDbType.DecFloat16 &&
                 ProviderType != CommonCsvDbType.DecFloat34))
            {
                // Character reads are allowed for string and char[] columns and for the two
                // decimal floating types, whose text the client can convert; a null value always
                // throws.
                throw new InvalidCastException();
            }

            // A file-stored value gets its reader on first use, and later calls continue with the
            // same reader.
            if (m_columnStorage == ColumnStorage.File && m_lobFileStreamReader == null)
            {
                OpenLobFile();
            }

            // With no destination buffer the call returns the value's total length in characters.
            // For a file this means copying the whole file into the copy buffer, so after the call
            // storage is Copied.
            if (destinationBuffer == null)
            {
                if (m_columnStorage == ColumnStorage.Direct)
                {
                    return m_directLength;
                }
                if (m_columnStorage == ColumnStorage.Copied)
                {
                    return m_copyBuffer.Length;
                }
                CloseLobFile();
                CopyLobFile();
                return m_copyBuffer.Length;
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                if (fieldOffset > m_directLength) { throw CEM.BadFieldOffset(); }
                // The copy is clipped to what remains after fieldOffset. Example: a 10-character
                // value read at offset 4 with length 8 copies 6 characters and returns 6. An
                // offset equal to the length copies nothing; one past it throws.
                if (length > m_directLength - fieldOffset) { length = m_directLength - (int)fieldOffset; }
                Array.Copy(m_directBuffer, fieldOffset + m_directOffset, destinationBuffer, destinationOffset, length);
            }
            else if (m_columnStorage == ColumnStorage.Copied)
            {
                if (fieldOffset > m_copyBuffer.Length) { throw CEM.BadFieldOffset(); }
                if (length > m_copyBuffer.Length - fieldOffset) { length = m_copyBuffer.Length - (int)fieldOffset; }
                Array.Copy(m_copyBuffer.Chars, fieldOffset, destinationBuffer, destinationOffset, length);
            }
            else
            {
                // A read that continues exactly where the previous one stopped is served straight
                // from the reader. The position advances by the characters actually read, which
                // may be fewer than requested, and at end of stream the result is 0.
                if (m_LobFileStreamReaderOffset == fieldOffset)
                {
                    if (m_lobFileStreamReader.EndOfStream)
                    {
                        length = 0;
                    }
                    else
                    {
                        length = m_lobFileStreamReader.Read(destinationBuffer, destinationOffset, length);
                        m_LobFileStreamReaderOffset += length;
                    }
                }
                else
                {
                    // Any other offset falls back to copying the whole file and indexing the copy,
                    // and storage stays Copied for later calls.
                    CloseLobFile();
                    CopyLobFile();
                    if (fieldOffset > m_copyBuffer.Length) { throw CEM.BadFieldOffset(); }
                    if (length > m_copyBuffer.Length - (int)fieldOffset) { length = m_copyBuffer.Length - (int)fieldOffset; }
                    Array.Copy(m_copyBuffer.Chars, fieldOffset, destinationBuffer, destinationOffset, length);
                }
            }

            return (long)length;
        }

        /// <summary>
        /// Reads binary data. In Direct and Copied storage the text is hexadecimal, two characters
        /// per byte after an optional leading prefix, and it is decoded on each call. In File
        /// storage the file's bytes are returned as they are. A null destination buffer asks for
        /// the total byte length.
        /// </summary>
        internal long GetBytes(long fieldOffset, byte[] buffer, int bufferOffset, int length)
        {
            // limited to binary data
            if (m_isNull || DataType != typeof(byte[]))
            {
                throw new InvalidCastException();
            }

            // The FileStream is opened on first use and kept, so later reads continue from its
            // position.
            if (m_columnStorage == ColumnStorage.File && m_lobFileStream == null)
            {
                OpenLobFile();
            }

            if (buffer == null)
            {
                if (m_columnStorage == ColumnStorage.Direct)
                {
                    bool hasLeadingHexSpecifier = CommonConvert.HasHexPrefix(m_directBuffer, m_directOffset, m_directLength);
                    // Example: 8 hex characters give 8/2 = 4 bytes; with a prefix the same 8
                    // characters give 4 - 1 = 3, since the prefix takes two characters.
                    return (m_directLength / 2) - (hasLeadingHexSpecifier ? 1 : 0);
                }
                if (m_columnStorage == ColumnStorage.Copied)
                {
                    bool hasLeadingHexSpecifier = CommonConvert.HasHexPrefix(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
                    return (m_copyBuffer.Length / 2) - (hasLeadingHexSpecifier ? 1 : 0);
                }
                // For a file the length is the file size in bytes, and unlike GetChars nothing is
                // copied.
                return m_lobFileStream.Length;
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                bool hasLeadingHexSpecifier = CommonConvert.HasHexPrefix(m_directBuffer, m_directOffset, m_directLength);
                int valueLength = (m_directLength / 2) - (hasLeadingHexSpecifier ? 1 : 0);
                if (fieldOffset > valueLength) { throw CEM.BadFieldOffset(); }
                if (length > valueLength - fieldOffset) { length = valueLength - (int)fieldOffset; }
                // Byte positions map to character positions by doubling and skipping the prefix.
                // Example: with a prefix, fieldOffset 1 and length 2 decode 4 characters starting
                // at character 4 of the value.
                int hexOffset = ((int)fieldOffset * 2) + (hasLeadingHexSpecifier ? 2 : 0);
                int hexLength = length * 2;
                CommonConvert.ConvertHexToBytes(m_directBuffer, m_directOffset + hexOffset, hexLength, buffer, bufferOffset);
            }
            else if (m_columnStorage == ColumnStorage.Copied)
            {
                bool hasLeadingHexSpecifier = CommonConvert.HasHexPrefix(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
                int valueLength = (m_copyBuffer.Length / 2) - (hasLeadingHexSpecifier ? 1 : 0);
                if (fieldOffset > valueLength) { throw CEM.BadFieldOffset(); }
                if (length > valueLength - fieldOffset) { length = valueLength - (int)fieldOffset; }
                int hexOffset = ((int)fieldOffset * 2) + (hasLeadingHexSpecifier ? 2 : 0);
                int hexLength = length * 2;
                CommonConvert.ConvertHexToBytes(m_copyBuffer.Chars, hexOffset, hexLength, buffer, bufferOffset);
            }
            else
            {
                // Offsets are checked and clipped against the file size in bytes.
                if (fieldOffset > m_lobFileStream.Length) { throw CEM.BadFieldOffset(); }
                if (length > m_lobFileStream.Length - fieldOffset) { length = (int)(m_lobFileStream.Length - fieldOffset); }
                // A read at the stream's current position goes straight on; any other offset seeks
                // first. The count returned is what Read delivered.
                if (m_lobFileStream.Position == fieldOffset)
                {
                    length = m_lobFileStream.Read(buffer, bufferOffset, length);
                }
                else
                {
                    m_lobFileStream.Seek(fieldOffset, SeekOrigin.Begin);
                    length = m_lobFileStream.Read(buffer, bufferOffset, length);
                }
            }

            return (long)length;
        }

        /// <summary>
        /// Returns the whole value as a string; a null value throws instead of returning null.
        /// </summary>
        internal string GetString()
        {
            if (m_isNull)
            {
                throw new InvalidCastException();
            }

            // The file opened here is closed again by the default case below, and CopyLobFile then
            // reopens it itself.
            if (m_columnStorage == ColumnStorage.File && m_lobFileStreamReader == null)
            {
                OpenLobFile();
            }

            switch (m_columnStorage)
            {
                case ColumnStorage.Direct:
                    return new string(m_directBuffer, m_directOffset, m_directLength);
                case ColumnStorage.Copied:
                    return new string(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
                default:
                    // The whole file is copied, as for a length request, so a repeated read gives
                    // the same text and later GetChars calls index the copy.
                    CloseLobFile();
                    CopyLobFile();
                    goto case ColumnStorage.Copied;
            }
        }

        /// <summary>
        /// Each typed getter below follows one pattern. It checks the null flag and DataType, then
        /// passes the Direct span to the matching CommonConvert routine; any other storage passes
        /// m_copyBuffer from index zero.
        /// </summary>
        internal decimal GetDecimal()
        {
            if (m_isNull || DataType != typeof(decimal))
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                return CommonConvert.ConvertToDecimal(m_directBuffer, m_directOffset, m_directLength);
            }
            else
            {
                return CommonConvert.ConvertToDecimal(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
            }
        }

        /// <summary>
        /// Serves DOUBLE_PRECISION and both decimal floating types, all of which map to double.
        /// </summary>
        internal double GetDouble()
        {
            if (m_isNull || DataType != typeof(double))
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                return CommonConvert.ConvertToDouble(m_directBuffer, m_directOffset, m_directLength);
            }
            else
            {
                return CommonConvert.ConvertToDouble(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
            }
        }

        internal float GetFloat()
        {
            if (m_isNull || DataType != typeof(float))
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                return CommonConvert.ConvertToFloat(m_directBuffer, m_directOffset, m_directLength);
            }
            else
            {
                return CommonConvert.ConvertToFloat(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
            }
        }

        internal long GetInt64()
        {
            if (m_isNull || DataType != typeof(long))
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                return CommonConvert.ConvertToInt64(m_directBuffer, m_directOffset, m_directLength);
            }
            else
            {
                return CommonConvert.ConvertToInt64(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
            }
        }

        internal ulong GetUInt64()
        {
            if (m_isNull || DataType != typeof(ulong))
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                return CommonConvert.ConvertToUInt64(m_directBuffer, m_directOffset, m_directLength);
            }
            else
            {
                return CommonConvert.ConvertToUInt64(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
            }
        }

        internal int GetInt32()
        {
            if (m_isNull || DataType != typeof(int))
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                return CommonConvert.ConvertToInt32(m_directBuffer, m_directOffset, m_directLength);
            }
            else
            {
                return CommonConvert.ConvertToInt32(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
            }
        }

        internal uint GetUInt32()
        {
            if (m_isNull || DataType != typeof(uint))
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                return CommonConvert.ConvertToUInt32(m_directBuffer, m_directOffset, m_directLength);
            }
            else
            {
                return CommonConvert.ConvertToUInt32(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
            }
        }

        internal short GetInt16()
        {
            if (m_isNull || DataType != typeof(short))
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                return CommonConvert.ConvertToInt16(m_directBuffer, m_directOffset, m_directLength);
            }
            else
            {
                return CommonConvert.ConvertToInt16(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
            }
        }

        internal ushort GetUInt16()
        {
            if (m_isNull || DataType != typeof(ushort))
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                return CommonConvert.ConvertToUInt16(m_directBuffer, m_directOffset, m_directLength);
            }
            else
            {
                return CommonConvert.ConvertToUInt16(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
            }
        }

        internal sbyte GetInt8()
        {
            if (m_isNull || DataType != typeof(sbyte))
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                return CommonConvert.ConvertToInt8(m_directBuffer, m_directOffset, m_directLength);
            }
            else
            {
                return CommonConvert.ConvertToInt8(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
            }
        }

        /// <summary>
        /// The unsigned tiny integer type maps to byte, so this shares GetByte's checks and
        /// conversion.
        /// </summary>
        internal byte GetUInt8()
        {
            return GetByte();
        }

        internal bool GetBoolean()
        {
            if (m_isNull || DataType != typeof(bool))
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                // Any parsed value other than zero reads as true; parsing goes through the
                // unsigned 8-bit conversion.
                return (CommonConvert.ConvertToUInt8(m_directBuffer, m_directOffset, m_directLength) != 0) ? true : false;
            }
            else
            {
                return (CommonConvert.ConvertToUInt8(m_copyBuffer.Chars, 0, m_copyBuffer.Length) != 0) ? true : false;
            }
        }

        internal DateTime GetDateTime()
        {
            // Throws for a null value, and for string columns other than DATETIME_WITH_TZ; a
            // DATETIME_WITH_TZ value's text is still parsed as a date and time.
            if (m_isNull || (DataType != typeof(DateTime) &&
                             DataType == typeof(string) && // supporting implicit conversion of DATETIME_WITH_TZ
                             ProviderType != CommonCsvDbType.DateTimeWithTz)) // supporting explicit call of GetDateTime GetValue
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                return CommonConvert.ConvertToDateTime(m_directBuffer, m_directOffset, m_directLength);
            }
            else
            {
                return CommonConvert.ConvertToDateTime(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
            }
        }

        internal byte GetByte()
        {
            if (m_isNull || DataType != typeof(byte))
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                return CommonConvert.ConvertToUInt8(m_directBuffer, m_directOffset, m_directLength);
            }
            else
            {
                return CommonConvert.ConvertToUInt8(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
            }
        }

        internal char GetChar()
        {
            if (m_isNull || (DataType != typeof(string) && DataType != typeof(char)))
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                // Only the first character of the value is returned; the rest is ignored.
                return m_directBuffer[m_directOffset];
            }
            else
            {
                return m_copyBuffer.Chars[0];
            }
        }

        internal Guid GetGuid()
        {
            if (m_isNull || DataType != typeof(Guid))
            {
                throw new InvalidCastException();
            }

            if (m_columnStorage == ColumnStorage.Direct)
            {
                return CommonConvert.ConvertToGuid(m_directBuffer, m_directOffset, m_directLength);
            }
            else
            {
                return CommonConvert.ConvertToGuid(m_copyBuffer.Chars, 0, m_copyBuffer.Length);
            }
        }

        //-------------------------------------------------------------
        // utility
        //-------------------------------------------------------------
        internal static CommonCsvDbType ConvertDataTypeToProviderType(string dataType)
        {
            // Names with underscores are matched here, before the enum parse. The switch compares
            // exactly, so only the upper-case spellings hit these cases.
            switch (dataType)
            {
                case "UNICODE_CHAR":
                    return CommonCsvDbType.UnicodeChar;
                case "UNICODE_LONGVARCHAR":
                    return CommonCsvDbType.UnicodeLongVarChar;
                case "UNICODE_VARCHAR":
                    return CommonCsvDbType.UnicodeVarChar;
                case "UNSIGNED_BIGINT":
                    return CommonCsvDbType.UnsignedBigInt;
                case "UNSIGNED_INTEGER":
                    return CommonCsvDbType.UnsignedInteger;
                case "UNSIGNED_SMALLINT":
                    return CommonCsvDbType.UnsignedSmallInt;
                case "UNSIGNED_TINYINT":
                    return CommonCsvDbType.UnsignedTinyInt;
                case "DECFLOAT_16":
                    return CommonCsvDbType.DecFloat16;
                case "DECFLOAT_34":
                    return CommonCsvDbType.DecFloat34;
                case "DOUBLE_PRECISION":
                    return CommonCsvDbType.DoublePrecision;
                case "SINGLE_PRECISION":
                    return CommonCsvDbType.SinglePrecision;
                case "DATETIME_WITH_TZ":
                    return CommonCsvDbType.DateTimeWithTz;
                case "INTERVAL_DAY":
                    return CommonCsvDbType.IntervalDay;
                case "INTERVAL_DAY_TO_HOUR":
                    return CommonCsvDbType.IntervalDayToHour;
                case "INTERVAL_DAY_TO_MINUTE":
                    return CommonCsvDbType.IntervalDayToMinute;
                case "INTERVAL_DAY_TO_SECOND":
                    return CommonCsvDbType.IntervalDayToSecond;
                case "INTERVAL_HOUR":
                    return CommonCsvDbType.IntervalHour;
                case "INTERVAL_HOUR_TO_MINUTE":
                    return CommonCsvDbType.IntervalHourToMinute;
                case "INTERVAL_HOUR_TO_SECOND":
                    return CommonCsvDbType.IntervalHourToSecond;
                case "INTERVAL_MINUTE":
                    return CommonCsvDbType.IntervalMinute;
                case "INTERVAL_MINUTE_TO_SECOND":
                    return CommonCsvDbType.IntervalMinuteToSecond;
                case "INTERVAL_MONTH":
                    return CommonCsvDbType.IntervalMonth;
                case "INTERVAL_SECOND":
                    return CommonCsvDbType.IntervalSecond;
                case "INTERVAL_YEAR":
                    return CommonCsvDbType.IntervalYear;
                case "INTERVAL_YEAR_TO_MONTH":
                    return CommonCsvDbType.IntervalYearToMonth;
                case "XML_BINARY":
                    return CommonCsvDbType.XmlBinary;
                case "XML_TEXT":
                    return CommonCsvDbType.XmlText;
                default:
                    // Any other name goes to Enum.Parse ignoring case, so for example "varchar"
                    // yields VarChar. A name with no matching member makes Enum.Parse throw
                    // ArgumentException.
                    return (CommonCsvDbType)Enum.Parse(typeof(CommonCsvDbType), dataType, true);
            }
        }

        /// <summary>
        /// Maps a provider type to the .NET type its values convert to; the result is what the
        /// typed getters compare DataType against.
        /// </summary>
        internal static Type ConvertProviderTypeToSystemType(CommonCsvDbType providerType)
        {
            Type sType;

            switch (providerType)
            {
                case CommonCsvDbType.Char:
                case CommonCsvDbType.VarChar:
                case CommonCsvDbType.LongVarChar:
                case CommonCsvDbType.UnicodeChar:
                case CommonCsvDbType.UnicodeVarChar:
                case CommonCsvDbType.UnicodeLongVarChar:
                // DATETIME_WITH_TZ maps to string, yet GetData still sends it to GetDateTime.
                case CommonCsvDbType.DateTimeWithTz:
                case CommonCsvDbType.XmlText:
                    sType = typeof(string);
                    break;
                case CommonCsvDbType.Decimal:
                    sType = typeof(decimal);
                    break;
                case CommonCsvDbType.Bit:
                    sType = typeof(bool);
                    break;
                case CommonCsvDbType.TinyInt:
                    sType = typeof(sbyte);
                    break;
                case CommonCsvDbType.SmallInt:
                    sType = typeof(short);
                    break;
                case CommonCsvDbType.Integer:
                    sType = typeof(int);
                    break;
                case CommonCsvDbType.BigInt:
                    sType = typeof(long);
                    break;
                case CommonCsvDbType.UnsignedTinyInt:
                    sType = typeof(byte);
                    break;
                case CommonCsvDbType.UnsignedSmallInt:
                    sType = typeof(ushort);
                    break;
                case CommonCsvDbType.UnsignedInteger:
                    sType = typeof(uint);
                    break;
                case CommonCsvDbType.UnsignedBigInt:
                    sType = typeof(ulong);
                    break;
                case CommonCsvDbType.DecFloat16:
                case CommonCsvDbType.DecFloat34:
                    sType = typeof(double);
                    break;
                case CommonCsvDbType.SinglePrecision:
                    sType = typeof(float);
                    break;
                case CommonCsvDbType.DoublePrecision:
                    sType = typeof(double);
                    break;
                case CommonCsvDbType.Binary:
                case CommonCsvDbType.VarBinary:
                case CommonCsvDbType.LongVarBinary:
                case CommonCsvDbType.XmlBinary:
                    sType = typeof(byte[]);
                    break;
                case CommonCsvDbType.Date:
                case CommonCsvDbType.Time:
                case CommonCsvDbType.DateTime:
                    sType = typeof(DateTime);
                    break;
                case CommonCsvDbType.Guid:
                    sType = typeof(Guid);
                    break;
                // Types not listed, such as the interval types, are treated as strings.
                default:
                    sType = typeof(string);
                    break;
            }

            return sType;
        }
    }
}
