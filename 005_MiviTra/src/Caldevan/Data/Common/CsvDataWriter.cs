/*
 * Writes the rows of an IDataReader to a CSV file, together with an XML control file that
 * describes each column and separate ".lob" files for text and binary values larger than the
 * configured thresholds. WriteToFile drives every step: it resets the LOB sequence, resolves the
 * CSV path, reads the reader's schema table into a list of CsvColumn entries, writes the control
 * file from that list, then streams each row through WriteBulkColumn, which picks a text form for
 * each column type. The reader, the output stream, the file info, the column list and the reusable
 * byte and char buffers are instance fields shared by these steps, so an instance handles one
 * export at a time and WriteToFile must run before any other writing method.
 */
using System;
using System.IO;
using System.Text;
using System.Configuration;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Xml;

using MiviTra.Utility;
using MiviTra.Common;

using Caldevan.Data.Common;

namespace Caldevan.Data.Common
{
    /// <summary>
    /// Keeps the state of each export in fields, so one instance must not run two WriteToFile calls
    /// at once. Calls made one after another are fine because WriteToFile resets the LOB counter
    /// and rebuilds the schema each time.
    /// </summary>
    public class CsvDataWriter
    {
        #region Constructor
        /// <summary>
        /// Resolving the default "UTF-16LE" name here means unicodeCsvEncoding is set as soon as
        /// the object exists, and a failure in the encoding lookup surfaces from the constructor.
        /// </summary>
        public CsvDataWriter()
        {
            unicodeCsvEncoding = GetEncoding(csvCharacterSetName);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Reads the configured workaround flags at most once per instance: the backing field
        /// starts at -1, meaning unread, and then caches 0 or 1.
        /// </summary>
        private bool DisableEncoderErrorDetection
        {
            get
            {
                if (disableEncoderErrorDetection == -1)
                {
                    disableEncoderErrorDetection = 0;
                    // The app setting is a number treated as a set of flag bits, and bit value 1
                    // turns off exception fallbacks. For example "3" gives 3 & 1 == 1 and disables
                    // detection, while "2" or a non-numeric string leaves detection on.
                    String wa = ConfigurationManager.AppSettings[WORK_AROUND];
                    if (wa != null)
                    {
                        int w = 0;
                        if (int.TryParse(wa, out w) && ((w & DISABLE_ENCODER_ERROR_DETECTION) == DISABLE_ENCODER_ERROR_DETECTION))
                        {
                            disableEncoderErrorDetection = 1;
                        }
                    }
                }
                // GetEncoding calls this property, so the setting is read during construction, and
                // later changes to the configuration are not seen by this instance.
                return (disableEncoderErrorDetection == 1);
            }
        }

        // Beginning of Public API

        // Bulk threshold methods

        /// <summary>
        /// Gets or sets the threshold, in KB, to be used when transfering binary data
        /// </summary>
        public int BinaryThreshold
        {
            // The value is stored in bytes, and the getter divides by 1024 with integer division,
            // so the default 32768 bytes reads back as 32.
            get
            {
                return binaryThreshold / 1024;
            }
            set
            {
                if (value < 0)
                {
                    throw ExceptionHelper.CreateArgumentOutOfRangeExceptionWithParam(BULK_BINARY_THRESHOLD); 
                }
                // A value of 10 is stored as 10240 bytes. A binary value goes to a LOB file only
                // when its length is strictly greater than this, so 0 sends every non-empty binary
                // value to a LOB file.
                binaryThreshold = value * 1024;
            }
        }

        /// <summary>
        /// Gets or sets the threshold, in KB, to be used when transfering character data
        /// </summary>
        public int CharacterThreshold
        {
            get
            {
                return characterThreshold/1024;
            }
            set
            {
                if (value < 0)
                {
                    throw ExceptionHelper.CreateArgumentOutOfRangeExceptionWithParam(BULK_CHARACTER_THRESHOLD);
                }
                // This threshold counts characters, not bytes: the default of 64 is stored as
                // 65536, and a text value goes to a LOB file only when its character count exceeds
                // that.
                characterThreshold = value * 1024;
            }
        }

        // character set methods
        /// <summary>
        /// Gets or sets the encoding character set used for character data
        /// </summary>
        public string CsvCharacterSetName
        {
            get
            {
                return csvCharacterSetName;
            }
            set
            {
                try
                {
                    // The encoding is resolved before the name is stored, so a rejected name
                    // leaves both the old name and the old encoding in place, and the lookup
                    // failure is rethrown wrapped by DCEM.InvalidCharacterSetName. The name as
                    // given is what WriteXmlControlFile later writes into the codepage attribute.
                    unicodeCsvEncoding = GetEncoding(value);
                    csvCharacterSetName = value;
                }
                catch (Exception e)
                {
                    throw DCEM.InvalidCharacterSetName(e);
                }
            }
        }

        /**
         * Write the data object to a CSV file.
         * Related CSV and XML lob files are also written to disk.
         * If the specified file name does not have a file extension
         *     then "csv" extension will be added to the file name.
         * Related XML control file is also created based on the 
         *     name of the CSV file.
         */
        public void WriteToFile(String bulkCsvFile, IDataReader reader)
        {
            // LOB numbering restarts at 1 for every export, so each CSV file's LOB files are
            // numbered from _000001 no matter how many exports this instance has already run.
            this.InitializeFileWriter();

            if (reader == null)
            {
                // The null check comes after the sequence reset but before any file is touched, so
                // a null reader creates nothing on disk.
                throw ExceptionHelper.CreateArgumentNullExceptionWithParam("reader");
            }

            // Check to see if the file has an extension
            bcpCsvFile = new FileInfo(bulkCsvFile);
            // Only a missing extension adds the suffix: "out" becomes "out.csv", while "out.txt"
            // is kept as given.
            if (bcpCsvFile.Extension.Length == 0)
            {
                // Add a csv file extension
                bcpCsvFile = new FileInfo(String.Concat(bulkCsvFile, ".csv"));
            }
            
            // Does the file already exist
            if (bcpCsvFile.Exists)
            {
                // An existing CSV file is never overwritten, and this check runs before the
                // control file or any LOB file is created.
                throw DCEM.BulkCsvFileAlreadyExists(bcpCsvFile.Name);
            }

            // Extract column metadata
            dataReader = reader;
            // This value selects the provider mapping table that GetBulkMetaDataType uses, so it
            // must be set before GetColumnSchemaInfo runs.
            databaseProviderType = (CommonValueType)CommonUtility.GetDataReaderType(dataReader);

            // The order matters: the control file is built from columnSchema, and the row loop
            // below also relies on it for the column count and the column types.
            this.GetColumnSchemaInfo();

            // The control file is written, and can fail because the file already exists, before
            // the CSV stream is opened. If reading rows fails later, the control file stays on
            // disk.
            this.WriteXmlControlFile();

            // Create the CSV output stream
            csvOutputStream = new StreamWriter(bcpCsvFile.FullName, false, unicodeCsvEncoding, CSV_BUFFER_SIZE);

            // for safe cross-plat
            csvOutputStream.NewLine = CSV_LINE_SEPARATOR;

            // The finally block closes the stream whether the loop ends normally or a reader or
            // write error propagates, and closing also flushes the buffered text to disk.
            try
            {
                // Each Read advances one row. A reader with no rows leaves an empty CSV file next
                // to a complete control file.
                while (dataReader.Read())
                {
                    // Cycle through the columns of the target
                    int numCols = columnSchema.Count;
                    // The column count comes from the rows of the schema table, and each loop
                    // index is used directly as the reader ordinal.
                    for (int columnCounter = 0; columnCounter < numCols; columnCounter++)
                    {
                        // Write the column field to the csv file
                        WriteBulkColumn(columnCounter);
                    }

                    // Write the row to the csv file
                    WriteBulkCsvRow();
                }
            }
            finally
            {
                // Close this write
                if (csvOutputStream != null)
                {
                    csvOutputStream.Close();
                }
            }
        }

        /**
         * Write single value of the data object to the CSV file.
         */
        private void WriteBulkColumn(int ordinal)
        {
            // The delimiter comes before every field except the first, and it is written before
            // the null check, so a null still takes a slot: the row (1, NULL, 'x') becomes 1,,"x".
            if (ordinal != 0)
            {
                csvOutputStream.Write(CSV_FIELD_DELIMITER);
            }

            if (dataReader.IsDBNull(ordinal))
            {
                // A null is written as an empty field with no quotes, while an empty string is
                // written as "", so the two stay distinct.
                return;
            }

            long valueLen;
            int scale;
            string typeFormatString, lobFileName;
            // The switch uses the mapped CommonCsvDbType, not the CLR type, so the reader must
            // return a value that suits the getter each case calls.
            CommonCsvDbType metaDataType = columnSchema[ordinal].DbType;
            switch (metaDataType)
            {
            case CommonCsvDbType.UnsignedBigInt:
                // Unboxing needs the boxed value to be exactly ulong. The uint, ushort and sbyte
                // cases below follow the same rule because they also read through GetValue rather
                // than a typed getter.
                csvOutputStream.Write(((ulong)dataReader.GetValue(ordinal)).ToString("G"));
                break;

            case CommonCsvDbType.BigInt:
                csvOutputStream.Write(dataReader.GetInt64(ordinal).ToString("G"));
                break;

            case CommonCsvDbType.Bit:
                // Booleans are written as 1 or 0, without quotes.
                csvOutputStream.Write((dataReader.GetBoolean(ordinal)) ? CSV_TRUE : CSV_FALSE);
                break;

            case CommonCsvDbType.Date:
                // Only the date part is kept, and the time of day is dropped.
                csvOutputStream.Write(dataReader.GetDateTime(ordinal).ToString("yyyy-MM-dd"));
                break;

            case CommonCsvDbType.DateTime:
                // The scale sets the number of fraction digits. Scale 3 gives the format
                // "yyyy-MM-dd HH:mm:ss.fff", so a time is written as 12:30:45.123, and scale 0
                // adds no fraction. TIME_FORMAT covers scales 0 to 9.
                typeFormatString = "yyyy-MM-dd HH:mm:ss" + TIME_FORMAT[columnSchema[ordinal].Scale];
                csvOutputStream.Write(dataReader.GetDateTime(ordinal).ToString(typeFormatString));
                break;

            case CommonCsvDbType.DateTimeWithTz:
                // Values with a time zone, and the decimal floating types below, are written in
                // the provider's own string form, unchanged and without quotes.
                csvOutputStream.Write(dataReader.GetString(ordinal));
                break;

            case CommonCsvDbType.DecFloat16:
            case CommonCsvDbType.DecFloat34:
                csvOutputStream.Write(dataReader.GetString(ordinal));
                break;

            case CommonCsvDbType.Decimal:
                scale = columnSchema[ordinal].Scale;
                if (scale > PRECISION_MAX)
                {
                    scale = PRECISION_MAX;
                }
                typeFormatString = "F" + scale.ToString();
                // The scale is capped at 28, the most digits a .NET decimal can hold after the
                // point. With scale 2 the format is "F2" and 12.5 is written as 12.50, always with
                // a period because of the invariant culture.
                csvOutputStream.Write(dataReader.GetDecimal(ordinal).ToString(typeFormatString, CultureInfo.InvariantCulture));
                break;

            case CommonCsvDbType.DoublePrecision:
                // for roundtripping floating values
                csvOutputStream.Write(dataReader.GetDouble(ordinal).ToString("R", CultureInfo.InvariantCulture));
                break;

            case CommonCsvDbType.Guid:
                // Format "D" gives 32 hex digits in groups separated by hyphens, without braces.
                csvOutputStream.Write(dataReader.GetGuid(ordinal).ToString("D"));
                break;

            case CommonCsvDbType.UnsignedInteger:
                csvOutputStream.Write(((uint)dataReader.GetValue(ordinal)).ToString("G"));
                break;

            case CommonCsvDbType.Integer:
                csvOutputStream.Write(dataReader.GetInt32(ordinal).ToString("G"));
                break;

            case CommonCsvDbType.Binary:
            case CommonCsvDbType.VarBinary:
            case CommonCsvDbType.LongVarBinary:
            case CommonCsvDbType.XmlBinary:
                {
                    // With a null buffer, GetBytes returns the field's total length in bytes
                    // without copying anything, and that length decides between inline hex and a
                    // LOB file.
                    valueLen = dataReader.GetBytes(ordinal, 0, null, 0, 0);
                    if (valueLen > binaryThreshold)
                    {
                        // write lob, setup lob file
                        lobFileName = PutLob(ordinal, valueLen, null);
                        // The CSV field then holds a reference of the form {DD LOBFILE
                        // "data_000001.lob"} in place of the value.
                        csvOutputStream.Write(LOBFILE_INDICATOR_PREFIX + DOUBLE_QUOTE + lobFileName + DOUBLE_QUOTE + LOBFILE_INDICATOR_SUFFIX);
                    }
                    else
                    {
                        // extract value
                        if (byteValue == null || byteValue.Length < valueLen)
                        {
                            // This buffer is shared by all binary columns and by PutLob, and it
                            // only ever grows, so a short value after a long one reuses the larger
                            // array and only the first valueLen bytes count.
                            byteValue = new byte[valueLen];
                        }
                        dataReader.GetBytes(ordinal, 0, byteValue, 0, (int)valueLen);

                        // For binary types other than fixed-length Binary, j stays at the last
                        // byte, so all valueLen bytes are written.
                        int j = (int)valueLen - 1;
                        // if column is a binary type, trim trailing nulls
                        if (metaDataType == CommonCsvDbType.Binary)
                        {
                            // Fixed-length binary values are padded with zero bytes, so the scan
                            // from the end stops at the last nonzero byte: 01 02 00 00 is written
                            // as 0x0102. An all-zero value leaves j at -1 and passes a length of
                            // zero to BytesToHex.
                            for (j = (int)valueLen - 1; j >= 0; --j)
                            {
                                if (byteValue[j] != 0)
                                {
                                    break;
                                }
                            }
                        }

                        // j + 1 is the number of bytes kept after trimming, and the "0x" prefix
                        // marks the field as hex.
                        csvOutputStream.Write(HEX_CHAR + HexConverter.BytesToHex(byteValue, 0, j + 1));
                    }
                    break;
                }

            case CommonCsvDbType.Char:
            case CommonCsvDbType.VarChar:
            case CommonCsvDbType.LongVarChar:
            case CommonCsvDbType.UnicodeChar:
            case CommonCsvDbType.UnicodeVarChar:
            case CommonCsvDbType.UnicodeLongVarChar:
            case CommonCsvDbType.XmlText:
                {
                    // With a null buffer, GetChars returns the total character count, and that
                    // count is compared against the threshold in characters.
                    valueLen = dataReader.GetChars(ordinal, 0, null, 0, 0);
                    if (valueLen > characterThreshold)
                    {
                        // write lob, setup lob file
                        Encoding valueEncoding = columnSchema[ordinal].FileEncoding;
                        if (valueEncoding == null)
                        {
                            valueEncoding = unicodeCsvEncoding;
                        }
                        lobFileName = PutLob(ordinal, valueLen, valueEncoding);
                        csvOutputStream.Write(LOBFILE_INDICATOR_PREFIX + DOUBLE_QUOTE + lobFileName + DOUBLE_QUOTE + LOBFILE_INDICATOR_SUFFIX);
                    }
                    else
                    {
                        // extract value
                        if (charValue == null || charValue.Length < valueLen)
                        {
                            // Like byteValue, this array is shared with PutLob and never shrinks.
                            charValue = new char[valueLen];
                        }
                        dataReader.GetChars(ordinal, 0, charValue, 0, (int)valueLen);

                        // write to csv, escape special characters
                        csvOutputStream.Write(CSV_ESCAPE_CHAR);
                        // Text fields are always enclosed in double quotes, even when they are
                        // empty.
                        int j = (int)valueLen - 1;
                        // if column is a char type, trim trailing spaces
                        if (metaDataType == CommonCsvDbType.Char || metaDataType == CommonCsvDbType.UnicodeChar)
                        {
                            // Fixed-length character values are padded with spaces, so trailing
                            // spaces are dropped: "ab  " becomes "ab". An all-space value leaves j
                            // at -1 and writes an empty quoted field.
                            for (j = (int)valueLen - 1; j >= 0; --j)
                            {
                                if (charValue[j] != CSV_TRAILING_CHAR[0])
                                {
                                    break;
                                }
                            }
                        }
                        // Embedded quotes are doubled by flushing the run up to and including each
                        // quote, then starting the next run at that same quote so it is written
                        // again. For a"b, reaching the quote writes a and the quote, the run
                        // restarts at index 1 with length 1, b extends it to 2, and the final
                        // flush writes the quote and b again, so the field reads "a""b".
                        int copyFromIndex = 0;
                        int copyLen = 0;
                        for (int i = 0; i < j + 1; ++i)
                        {
                            ++copyLen;
                            if (charValue[i] == CSV_ESCAPE_CHAR[0])
                            {
                                // write data currently in buffer
                                csvOutputStream.Write(charValue, copyFromIndex, copyLen);
                                // start of a new copy buffer
                                copyFromIndex = i;
                                copyLen = 1;
                            }
                        }
                        // copyLen is zero only when trimming left no characters to write.
                        if (copyLen > 0)
                        {
                            csvOutputStream.Write(charValue, copyFromIndex, copyLen);
                        }

                        csvOutputStream.Write(CSV_ESCAPE_CHAR);
                    }
                    break;
                }
            case CommonCsvDbType.SinglePrecision:
                // for roundtripping floating values
                csvOutputStream.Write(dataReader.GetFloat(ordinal).ToString("R", CultureInfo.InvariantCulture));
                break;

            case CommonCsvDbType.UnsignedSmallInt:
                csvOutputStream.Write(((ushort)dataReader.GetValue(ordinal)).ToString("G"));
                break;

            case CommonCsvDbType.SmallInt:
                csvOutputStream.Write(dataReader.GetInt16(ordinal).ToString("G"));
                break;

            case CommonCsvDbType.Time:
                // This uses the same scale-driven fraction as DateTime: scale 0 gives "HH:mm:ss"
                // and scale 2 gives "HH:mm:ss.ff". The date part of the value is ignored.
                typeFormatString = "HH:mm:ss" + TIME_FORMAT[columnSchema[ordinal].Scale];
                csvOutputStream.Write(dataReader.GetDateTime(ordinal).ToString(typeFormatString));
                break;

            case CommonCsvDbType.TinyInt:
                // Signed tiny integers are unboxed from GetValue as sbyte, while the unsigned form
                // is read with GetByte.
                csvOutputStream.Write(((sbyte)dataReader.GetValue(ordinal)).ToString("G"));
                break;

            case CommonCsvDbType.UnsignedTinyInt:
                csvOutputStream.Write(dataReader.GetByte(ordinal).ToString("G"));
                break;

            default:
                // Types without a case of their own, such as the interval types, are written
                // through the value's own ToString, without quotes.
                csvOutputStream.Write(dataReader.GetValue(ordinal).ToString());
                break;
            }
        }

        /**
         * Write LOB data to the file.
         * Returns the name of the lob file.
         */
        string PutLob(int ordinal, long lobLength, Encoding lobEncoding)
        {
            // Create Lob file
            string lobFileName = bcpCsvFile.DirectoryName + Path.DirectorySeparatorChar
                + Path.GetFileNameWithoutExtension(bcpCsvFile.Name) + "_" + lobFileSequence.ToString("D6") + ".lob";
            // LOB files sit in the same folder as the CSV file and take its base name plus a
            // six-digit sequence number: for C:\out\data.csv and sequence 7, the path ends in
            // data_000007.lob.
            FileStream lobFileStream = null;
            StreamWriter lobWriter = null;
            try
            {
                // FileMode.Create replaces any existing file of the same name, whereas the CSV and
                // control files are refused if they already exist.
                lobFileStream = new FileStream(lobFileName, FileMode.Create);
                // Lengths are handled as int here, so this path works in units of up to
                // int.MaxValue.
                int remainingLobLength = (int)lobLength;
                // The chunk size is the smaller of 32768 and the whole length, so a value of 70000
                // characters is read in chunks of 32768, 32768 and then 4464.
                int lobBufferLength = (int)(LOB_BUFFER_SIZE < lobLength ? LOB_BUFFER_SIZE : lobLength);
                // A null encoding means binary data: the caller passes null for binary columns and
                // a resolved encoding for text columns.
                if (lobEncoding != null)
                {
                    // this is a LOB_TEXT
                    if (charValue == null || charValue.Length < lobBufferLength)
                    {
                        charValue = new char[lobBufferLength];
                    }
                    // The StreamWriter wraps the FileStream, so closing the writer in the finally
                    // block also closes the file.
                    lobWriter = new StreamWriter(lobFileStream, lobEncoding);
                    int charLobOffset = 0;
                    while (remainingLobLength > 0)
                    {
                        // The offset moves forward by the count actually returned, and the
                        // remaining length is recomputed from the total, so the loop ends once the
                        // offset reaches lobLength.
                        charLobOffset += (int)dataReader.GetChars(ordinal, charLobOffset, charValue, 0, lobBufferLength);
                        remainingLobLength = (int)lobLength - charLobOffset;
                        // Each pass writes lobBufferLength characters from the start of the shared
                        // buffer, and that length shrinks to the remaining count only before the
                        // last chunk.
                        lobWriter.Write(charValue, 0, lobBufferLength);
                        // After the second 32768-character chunk of a 70000-character value, 4464
                        // characters remain, so the next and final read asks for 4464.
                        if (remainingLobLength < lobBufferLength)
                        {
                            lobBufferLength = remainingLobLength;
                        }
                    }
                }
                else
                {
                    // this is a LOB_BINARY
                    if (byteValue == null || byteValue.Length < lobBufferLength)
                    {
                        byteValue = new byte[lobBufferLength];
                    }
                    int binaryLobOffset = 0;
                    while (remainingLobLength > 0)
                    {
                        // The binary path uses the same chunking as the text path, but the bytes
                        // go straight to the FileStream with no encoder.
                        binaryLobOffset += (int)dataReader.GetBytes(ordinal, binaryLobOffset, byteValue, 0, lobBufferLength);
                        remainingLobLength = (int)lobLength - binaryLobOffset;
                        lobFileStream.Write(byteValue, 0, lobBufferLength);
                        if (remainingLobLength < lobBufferLength)
                        {
                            lobBufferLength = remainingLobLength;
                        }
                    }
                }
            }
            finally
            {
                // The counter moves on even when writing fails, so a failed LOB still uses up its
                // number and the next file gets the following one.
                lobFileSequence++;
                // One close is enough: for text the writer closes its underlying stream, and for
                // binary data the stream is closed directly.
                if (lobWriter != null)
                {
                    lobWriter.Close();
                }
                else if (lobFileStream != null)
                {
                    lobFileStream.Close();
                }
            }
            // Only the bare file name is returned, so the reference in the CSV is relative to the
            // CSV file's folder.
            return Path.GetFileName(lobFileName);
        }

        /**
         * Write a new line in the CSV file
         */
        private void WriteBulkCsvRow()
        {
            // The row ends with CSV_LINE_SEPARATOR, which WriteToFile set as NewLine, so every row
            // ends in CR LF on every platform.
            csvOutputStream.WriteLine();
        }

        /**
         * Initialize the lob sequence to 1
         */
        private void InitializeFileWriter()
        {
            // define lobFileSequence number
            lobFileSequence = 1;
        }

        /**
         * Get schema information for the cursor.
         */
        private void GetColumnSchemaInfo()
        {
            // The schema table has one row per result column, in ordinal order, which is the order
            // that WriteBulkColumn and the control file also use.
            DataTable schema = dataReader.GetSchemaTable();
            columnSchema = new List<CsvColumn>();
            foreach (DataRow row in schema.Rows)
            {
                CsvColumn jtxm = new CsvColumn();
                // These are direct casts, so each schema value must be non-null and of exactly the
                // boxed type shown: Int16 for precision and scale, and int for the provider type
                // and the size.
                jtxm.IsNullable = (bool) row[SchemaTableColumn.AllowDBNull];
                jtxm.ClrType = (Type) row[SchemaTableColumn.DataType];
                jtxm.ColumnName = (string) row[SchemaTableColumn.ColumnName];
                jtxm.Precision = (Int16) row[SchemaTableColumn.NumericPrecision];
                // The provider type number is translated through the table chosen by
                // databaseProviderType.
                jtxm.DbType = GetBulkMetaDataType((int) row[SchemaTableColumn.ProviderType]);
                jtxm.Scale = (Int16) row[SchemaTableColumn.NumericScale];
                jtxm.ColumnLength = (int) row[SchemaTableColumn.ColumnSize];
                // The character set column is optional. When it is present and non-null, a
                // non-empty name is resolved with the same error-detection setting as the CSV
                // encoding, and an empty name counts as no encoding.
                if (schema.Columns.Contains("CharacterSetName") && !(row["CharacterSetName"] is DBNull) )
                {
                    String CharacterSetName = (String)row["CharacterSetName"];
                    jtxm.SourceEncoding = CharacterSetName.Length == 0 ? null : GetEncoding(CharacterSetName);
                    jtxm.FileEncoding = jtxm.SourceEncoding;
                }
                else
                {
                    jtxm.SourceEncoding = null;
                    jtxm.FileEncoding = null;
                }
                // Text columns always end up with a file encoding, falling back to the CSV
                // encoding, and WriteXmlControlFile relies on this when it reads
                // FileEncoding.WebName. Other columns may keep null.
                if (jtxm.FileEncoding == null && IsTextObject(jtxm.DbType))
                {
                    jtxm.FileEncoding = unicodeCsvEncoding;
                }
                columnSchema.Add(jtxm);
            }
        }

        /**
         * Write the XML control file for the bulk operation
         */
        private void WriteXmlControlFile()
        {
            // The control file shares the CSV file's folder and base name with an xml extension,
            // so data.csv pairs with data.xml.
            string xmlControlFile = bcpCsvFile.DirectoryName + Path.DirectorySeparatorChar
                + Path.ChangeExtension(bcpCsvFile.Name, XML_CONTROL_FILE_EXTENSION);
            // Check if xml file already exists
            if (File.Exists(xmlControlFile))
            {
                // As with the CSV file, an existing control file stops the export before anything
                // is written.
                throw DCEM.BulkCsvConfigFileAlreadyExists(Path.GetFileName(xmlControlFile));
            }

            XmlDocument xmlDocument = new XmlDocument();

            // UTF8.WebName is "utf-8", which NativeEncoding passes through unchanged, and Save
            // writes the document in the encoding that the declaration names.
            XmlDeclaration xmlDeclaration = xmlDocument.CreateXmlDeclaration(XmlNames.XmlVersion,
                NativeEncoding(Encoding.UTF8.WebName), null);
            xmlDocument.AppendChild(xmlDeclaration);

            XmlElement rootElement = xmlDocument.CreateElement(XmlNames.TableElement);

            XmlAttribute csvCodepage = xmlDocument.CreateAttribute(XmlNames.CodepageAttribute);
            // The CSV encoding is recorded under the name the caller supplied, not under the
            // encoding's WebName.
            csvCodepage.Value = csvCharacterSetName;
            rootElement.Attributes.Append(csvCodepage);

            // This adds an xsi:noNamespaceSchemaLocation attribute on the root element.
            XmlAttribute xmlns = xmlDocument.CreateAttribute(XMLNSSL_PREFIX, XMLNSSL_LOCALNAME, XMLNSSL_NAMESPACE_URI);
            xmlns.Value = XML_NAMESPACE_URI;
            rootElement.Attributes.Append(xmlns);

            // A single row element holds one column element per schema entry, in column order.
            XmlElement rowElement = xmlDocument.CreateElement(XmlNames.RowElement);

            for (int i = 0; i < columnSchema.Count; ++i)
            {
                CsvColumn metaData = columnSchema[i];

                XmlElement columnElement = xmlDocument.CreateElement(XmlNames.ColumnElement);

                XmlAttribute columnDataType = xmlDocument.CreateAttribute(XmlNames.DatatypeAttribute);
                // The type name comes from DataTypeToString, while length, precision, scale and
                // codepages are added only for the types that carry them.
                columnDataType.Value = DataTypeToString(metaData.DbType);
                columnElement.Attributes.Append(columnDataType);

                // Only fixed-length and varying-length types get a length attribute, and the long
                // text and binary types do not.
                if (IsLengthMetaData(metaData.DbType))
                {
                    XmlAttribute columnLength = xmlDocument.CreateAttribute(XmlNames.LengthAttribute);
                    columnLength.Value = metaData.ColumnLength.ToString();
                    columnElement.Attributes.Append(columnLength);
                }

                if (IsPrecisionMetaData(metaData.DbType))
                {
                    XmlAttribute columnPrecision = xmlDocument.CreateAttribute(XmlNames.PrecisionAttribute);
                    columnPrecision.Value = metaData.Precision.ToString();
                    columnElement.Attributes.Append(columnPrecision);
                }

                if (IsScaleMetaData(metaData.DbType))
                {
                    XmlAttribute columnScale = xmlDocument.CreateAttribute(XmlNames.ScaleAttribute);
                    columnScale.Value = metaData.Scale.ToString();
                    columnElement.Attributes.Append(columnScale);
                }

                if (IsTextObject(metaData.DbType))
                {
                    // The source codepage appears only when the schema table supplied a character
                    // set. The external file codepage is always present for text, because
                    // GetColumnSchemaInfo makes sure every text column has a FileEncoding.
                    if (metaData.SourceEncoding != null)
                    {
                        XmlAttribute columnSourceCodepage = xmlDocument.CreateAttribute(XmlNames.SourceCodepageAttribute);
                        columnSourceCodepage.Value = NativeEncoding(metaData.SourceEncoding.WebName);
                        columnElement.Attributes.Append(columnSourceCodepage);
                    }
                    XmlAttribute columnExternalFileCodepage = xmlDocument.CreateAttribute(XmlNames.ExternalFileCodepageAttribute);
                    columnExternalFileCodepage.Value = NativeEncoding(metaData.FileEncoding.WebName);
                    columnElement.Attributes.Append(columnExternalFileCodepage);
                }

                XmlAttribute columnNullable = xmlDocument.CreateAttribute(XmlNames.NullableAttribute);
                columnNullable.Value = metaData.IsNullable ? XML_TRUE : XML_FALSE;
                columnElement.Attributes.Append(columnNullable);

                // The column name is the element's text rather than an attribute.
                columnElement.InnerText = metaData.ColumnName;

                rowElement.AppendChild(columnElement);
            }

            rootElement.AppendChild(rowElement);

            xmlDocument.AppendChild(rootElement);

            // The file is written only after the whole document is built, so a failure earlier in
            // this method leaves no partial control file.
            xmlDocument.Save(xmlControlFile);
        }

        private Encoding GetEncoding(String charSet)
        {
            // With detection on, exception fallbacks make a character that cannot be encoded throw
            // during writing rather than being silently replaced. With detection off, the
            // single-argument lookup is used instead.
            return DisableEncoderErrorDetection ? Utils.GetEncoding(charSet) : Utils.GetEncoding(charSet, new EncoderExceptionFallback(), new DecoderExceptionFallback());
        }

        private string NativeEncoding(string charSet)  
        {
            // .NET web names are mapped to the labels the control file uses. "utf-16" becomes
            // UTF-16LE, "unicodefffe" and "unicodefeff" become UTF-16BE, and any other name
            // passes through unchanged.
            switch (charSet.ToLower())
            {
            case "utf-16":
                return "UTF-16LE";
            case "unicodefffe" :
            case "unicodefeff" :
                return "UTF-16BE";
            default:
                return charSet;
            }
        }

        /**
         * Returns a string equivalent to the given CommonCsvDbType
         */
        private string DataTypeToString(CommonCsvDbType metaDataType)
        {
            // Most names are the enum name in upper case, and the explicit cases add underscores.
            // UnicodeVarChar becomes UNICODE_VARCHAR, while VarChar reaches the default and
            // becomes VARCHAR.
            switch (metaDataType)
            {
            case CommonCsvDbType.UnicodeChar:
                return "UNICODE_CHAR";
            case CommonCsvDbType.UnicodeLongVarChar:
                return "UNICODE_LONGVARCHAR";
            case CommonCsvDbType.UnicodeVarChar:
                return "UNICODE_VARCHAR";
            case CommonCsvDbType.UnsignedBigInt:
                return "UNSIGNED_BIGINT";
            case CommonCsvDbType.UnsignedInteger:
                return "UNSIGNED_INTEGER";
            case CommonCsvDbType.UnsignedSmallInt:
                return "UNSIGNED_SMALLINT";
            case CommonCsvDbType.UnsignedTinyInt:
                return "UNSIGNED_TINYINT";
            case CommonCsvDbType.DecFloat16:
                return "DECFLOAT_16";
            case CommonCsvDbType.DecFloat34:
                return "DECFLOAT_34";
            case CommonCsvDbType.DoublePrecision:
                return "DOUBLE_PRECISION";
            case CommonCsvDbType.SinglePrecision:
                return "SINGLE_PRECISION";
            case CommonCsvDbType.DateTimeWithTz:
                return "DATETIME_WITH_TZ";
            case CommonCsvDbType.IntervalDay:
                return "INTERVAL_DAY";
            case CommonCsvDbType.IntervalDayToHour:
                return "INTERVAL_DAY_TO_HOUR";
            case CommonCsvDbType.IntervalDayToMinute:
                return "INTERVAL_DAY_TO_MINUTE";
            case CommonCsvDbType.IntervalDayToSecond:
                return "INTERVAL_DAY_TO_SECOND";
            case CommonCsvDbType.IntervalHour:
                return "INTERVAL_HOUR";
            case CommonCsvDbType.IntervalHourToMinute:
                return "INTERVAL_HOUR_TO_MINUTE";
            case CommonCsvDbType.IntervalHourToSecond:
                return "INTERVAL_HOUR_TO_SECOND";
            case CommonCsvDbType.IntervalMinute:
                return "INTERVAL_MINUTE";
            case CommonCsvDbType.IntervalMinuteToSecond:
                return "INTERVAL_MINUTE_TO_SECOND";
            case CommonCsvDbType.IntervalMonth:
                return "INTERVAL_MONTH";
            case CommonCsvDbType.IntervalSecond:
                return "INTERVAL_SECOND";
            case CommonCsvDbType.IntervalYear:
                return "INTERVAL_YEAR";
            case CommonCsvDbType.IntervalYearToMonth:
                return "INTERVAL_YEAR_TO_MONTH";
            case CommonCsvDbType.XmlBinary:
                return "XML_BINARY";
            case CommonCsvDbType.XmlText:
                return "XML_TEXT";
            case CommonCsvDbType.Char:
            // Char shares the default branch and yields CHAR.
            default:
                return metaDataType.ToString().ToUpper();
            }
        }

        private bool IsScaleMetaData(CommonCsvDbType metaDataType)
        {
            // These types get a scale attribute. For Time and DateTime, the same scale picks the
            // number of fraction digits written in the CSV.
            switch (metaDataType)
            {
            case CommonCsvDbType.Decimal:
            case CommonCsvDbType.Time:
            case CommonCsvDbType.DateTime:
            case CommonCsvDbType.DateTimeWithTz:
                return true;
            default:
                return false;
            }

        }

        private bool IsPrecisionMetaData(CommonCsvDbType metaDataType)
        {
            // Only Decimal gets a precision attribute.
            if (metaDataType == CommonCsvDbType.Decimal)
            {
                return true;
            }
            return false; 
        }

        private bool IsTextObject(CommonCsvDbType metaDataType)
        {
            // This is the same set of types that WriteBulkColumn quotes and may send to a text LOB
            // file.
            switch (metaDataType)
            {
            case CommonCsvDbType.Char:
            case CommonCsvDbType.VarChar:
            case CommonCsvDbType.LongVarChar:
            case CommonCsvDbType.UnicodeChar:
            case CommonCsvDbType.UnicodeVarChar:
            case CommonCsvDbType.UnicodeLongVarChar:
            case CommonCsvDbType.XmlText:
                return true;
            default:
                return false;
            }
        }

        private bool IsLengthMetaData(CommonCsvDbType metaDataType)
        {
            // The long variants are left out, so LongVarChar and LongVarBinary columns carry no
            // length attribute.
            switch (metaDataType)
            {
            case CommonCsvDbType.Char:
            case CommonCsvDbType.VarChar:
            case CommonCsvDbType.UnicodeChar:
            case CommonCsvDbType.UnicodeVarChar:
            case CommonCsvDbType.Binary:
            case CommonCsvDbType.VarBinary:
                return true;
            default:
                return false;
            }
        }

        private CommonCsvDbType GetBulkMetaDataType(int providerType)
        {
            // VarChar is the result for any reader kind not listed in the switch.
            CommonCsvDbType metaDataType = CommonCsvDbType.VarChar;
            // Each reader kind has its own table, indexed by the schema's provider type number;
            // for example, caldevan[3] is BigInt. A provider type number past the end of the table
            // throws IndexOutOfRangeException.
            switch (databaseProviderType)
            {
            case CommonValueType.Int16:
                return cloudscape[providerType];

            case CommonValueType.UInt16:
                return db2[providerType];

            case CommonValueType.Int32:
                return informix[providerType];

            case CommonValueType.UInt32:
                return oracle[providerType];

            case CommonValueType.UInt64:
                return caldevan[providerType];

            case CommonValueType.SByte:
                // For this reader kind, the provider type number is used as the CommonCsvDbType
                // value itself, with no table.
                return (CommonCsvDbType)providerType;

            default:
                return metaDataType;
            }
        }

        #endregion

        #region Data members

        /// <summary>
        /// Names the app setting read by DisableEncoderErrorDetection, whose value is parsed as an
        /// integer of flag bits.
        /// </summary>
        private const string WORK_AROUND = "JalroNia.Data.Common.WorkArounds";
        private const int DISABLE_ENCODER_ERROR_DETECTION = 1;

        /// <summary>
        /// These parameter names are reported when a negative threshold is rejected.
        /// </summary>
        private const string BULK_BINARY_THRESHOLD = "BulkBinaryThreshold";
        private const string BULK_CHARACTER_THRESHOLD = "BulkCharacterThreshold";

        /// <summary>
        /// This caps the number of decimal digits after the point and equals the largest scale that
        /// System.Decimal supports.
        /// </summary>
        private const int PRECISION_MAX = 28;

        private const string HEX_CHAR = "0x";
        /// <summary>
        /// The prefix and suffix wrap the quoted LOB file name in the CSV field.
        /// </summary>
        private const string LOBFILE_INDICATOR_PREFIX = "{DD LOBFILE ";
        private const string LOBFILE_INDICATOR_SUFFIX = "}";

        /// <summary>
        /// This extension replaces the CSV extension to form the control file's name.
        /// </summary>
        private const string XML_CONTROL_FILE_EXTENSION = "xml";
        private const string XMLNSSL_PREFIX = "xsi";
        private const string XMLNSSL_LOCALNAME = "noNamespaceSchemaLocation";
        private const string XMLNSSL_NAMESPACE_URI = "http://www.w3.org/2001/XMLSchema-instance";
        private const string XML_NAMESPACE_URI = "http://www.bulkschema.example/ns/bulk/BulkData.xsd";
        private const string XML_TRUE = "true";
        private const string XML_FALSE = "false";

        // Buffer the file I/O 32KB
        static int CSV_BUFFER_SIZE = 32768;

        // Misc constants
        static string CSV_FIELD_DELIMITER = ",";
        /// <summary>
        /// A fixed CR LF is assigned to the writer's NewLine, so row endings do not depend on
        /// Environment.NewLine.
        /// </summary>
        static string CSV_LINE_SEPARATOR = "\r\n";

        static string CSV_NULL_IND  = "<null>";
        static string CSV_TRUE      = "1";
        static string CSV_FALSE     = "0";

        /// <summary>
        /// The escape character and the enclosing quote are the same double quote, and the escape
        /// loop compares against the first character of this string.
        /// </summary>
        static string CSV_ESCAPE_CHAR       = "\"";
        static string DOUBLE_QUOTE          = "\"";
        /// <summary>
        /// Its first character is the padding removed from fixed-length text.
        /// </summary>
        static string CSV_TRAILING_CHAR     = " ";

        /// <summary>
        /// The array is indexed by column scale from 0 to 9. Entries 7 through 9 all use seven
        /// digits because seven is the finest fraction that DateTime custom formatting supports.
        /// </summary>
        static string[] TIME_FORMAT = { "", ".f", ".ff", ".fff", ".ffff", ".fffff", ".ffffff", ".fffffff", ".fffffff", ".fffffff" };

        /// <summary>
        /// The chunk size is in units of the LOB data: characters for text and bytes for binary.
        /// </summary>
        static int LOB_BUFFER_SIZE = 32768;

        // Default character set for the CSV file
        string csvCharacterSetName = "UTF-16LE";

        // Default character threshold is 64 KB
        int characterThreshold = 65536;

        // Default binary threshold is 32 KB
        int binaryThreshold = 32768;

        // Metadata for the columns(CsvColumn)
        List<CsvColumn> columnSchema = null;

        /// <summary>
        /// Set by WriteToFile and read by every writing helper. The reader is never closed here, so
        /// the caller keeps ownership of it.
        /// </summary>
        IDataReader dataReader = null;

        // Metadata for the cursor
        CommonValueType databaseProviderType;

        // Name of bulk CSV file(Name given by the user)
        FileInfo bcpCsvFile = null;

        // Output stream for the CSV file
        StreamWriter csvOutputStream = null;

        // Encoding used to tell us how to write the CSV file
        Encoding unicodeCsvEncoding;

        // Used for writing out data to lob file
        byte[] byteValue = null;
        /// <summary>
        /// These reusable buffers are shared between inline values and PutLob chunks. Each grows on
        /// demand and is not reset between exports.
        /// </summary>
        char[] charValue = null;

        /// <summary>
        /// Forms part of each LOB file name. InitializeFileWriter resets it to 1, and it increases
        /// after each LOB file.
        /// </summary>
        int lobFileSequence = 1;

        /// <summary>
        /// Cache for DisableEncoderErrorDetection: -1 means not read yet, 0 means detection is on
        /// and 1 means detection is off.
        /// </summary>
        int disableEncoderErrorDetection = -1;
        #endregion
        
        #region Inner  Classes

        // This does the mapping between SQL types and the XML schema mapped types
        private CommonCsvDbType[] cloudscape = {
                                           CommonCsvDbType.VarChar,  // Unknown
                                           CommonCsvDbType.BigInt,
                                           CommonCsvDbType.Binary,
                                           CommonCsvDbType.LongVarBinary,
                                           CommonCsvDbType.Char,
                                           CommonCsvDbType.LongVarChar,
                                           CommonCsvDbType.Binary, // CommonCsvDbType.Raw
                                           CommonCsvDbType.Date,
                                           CommonCsvDbType.UnicodeLongVarChar,
                                           CommonCsvDbType.Decimal,
                                           CommonCsvDbType.DoublePrecision,
                                           CommonCsvDbType.UnicodeChar,
                                           CommonCsvDbType.Integer,
                                           CommonCsvDbType.LongVarBinary,
                                           CommonCsvDbType.LongVarChar,
                                           CommonCsvDbType.UnicodeLongVarChar,
                                           CommonCsvDbType.SinglePrecision,
                                           CommonCsvDbType.Binary, // CommonCsvDbType.CharForBitData (character bit data)
                                           CommonCsvDbType.SmallInt,
                                           CommonCsvDbType.Time,
                                           CommonCsvDbType.DateTime,
                                           CommonCsvDbType.VarBinary,
                                           CommonCsvDbType.VarChar,
                                           CommonCsvDbType.UnicodeVarChar,
                                           CommonCsvDbType.XmlText, // CommonCsvDbType.Xml
                                           CommonCsvDbType.DecFloat34
											  };

        /// <summary>
        /// Used when databaseProviderType is UInt16. Each position is looked up directly by
        /// provider type number; db2[3], for example, gives UnsignedTinyInt. Several numbers share
        /// a type, and the entries marked LOB, CLOB and DBCLOB map to LongVarBinary.
        /// </summary>
        private CommonCsvDbType[] db2 = {
                                           CommonCsvDbType.VarChar,  // Unknown
                                           CommonCsvDbType.LongVarBinary,  //LOB
                                           CommonCsvDbType.LongVarBinary,  //CLOB
                                           CommonCsvDbType.UnsignedTinyInt,
                                           CommonCsvDbType.Char,
                                           CommonCsvDbType.LongVarChar,
                                           CommonCsvDbType.DateTime,
                                           CommonCsvDbType.DoublePrecision,
                                           CommonCsvDbType.SinglePrecision,
                                           CommonCsvDbType.SmallInt,
                                           CommonCsvDbType.Integer,
                                           CommonCsvDbType.BigInt,
                                           CommonCsvDbType.LongVarChar,
                                           CommonCsvDbType.LongVarBinary,  //DBCLOB
                                           CommonCsvDbType.UnicodeChar,
                                           CommonCsvDbType.UnicodeLongVarChar,
                                           CommonCsvDbType.Decimal,
                                           CommonCsvDbType.UnicodeVarChar,
                                           CommonCsvDbType.TinyInt,
                                           CommonCsvDbType.VarBinary,
                                           CommonCsvDbType.VarChar,
                                           CommonCsvDbType.DateTime,
                                           CommonCsvDbType.DateTime,  //TIMESTAMP
                                           CommonCsvDbType.DateTimeWithTz,
                                           CommonCsvDbType.UnsignedSmallInt,
                                           CommonCsvDbType.UnsignedInteger,
                                           CommonCsvDbType.UnsignedBigInt,
                                           CommonCsvDbType.VarChar,     // CommonCsvDbType.RowId
                                           CommonCsvDbType.XmlText,
                                           CommonCsvDbType.VarChar
											  };

        /// <summary>
        /// Used when databaseProviderType is Int32. Unlike the other tables, it has no Unknown
        /// entry at index 0, so provider type 0 maps to BigInt.
        /// </summary>
        private CommonCsvDbType[] informix = {
                                           CommonCsvDbType.BigInt,
                                           CommonCsvDbType.Binary,
                                           CommonCsvDbType.Bit,
                                           CommonCsvDbType.Char,
                                           CommonCsvDbType.DateTime,
                                           CommonCsvDbType.Decimal,
                                           CommonCsvDbType.DoublePrecision,
                                           CommonCsvDbType.LongVarBinary,
                                           CommonCsvDbType.Integer,
                                           CommonCsvDbType.Decimal,
                                           CommonCsvDbType.UnicodeChar,
                                           CommonCsvDbType.UnicodeLongVarChar,
                                           CommonCsvDbType.Decimal,
                                           CommonCsvDbType.UnicodeVarChar,
                                           CommonCsvDbType.SinglePrecision,
                                           CommonCsvDbType.DateTime,
                                           CommonCsvDbType.SmallInt,
                                           CommonCsvDbType.Decimal,
                                           CommonCsvDbType.LongVarChar,
                                           CommonCsvDbType.DateTime,
                                           CommonCsvDbType.UnsignedTinyInt,
                                           CommonCsvDbType.Guid,
                                           CommonCsvDbType.VarBinary,
                                           CommonCsvDbType.VarChar,
                                           CommonCsvDbType.VarBinary,
                                           CommonCsvDbType.LongVarChar,
                                           CommonCsvDbType.UnicodeLongVarChar,
                                           CommonCsvDbType.LongVarBinary,
                                           CommonCsvDbType.XmlText
											  };

        /// <summary>
        /// Used when databaseProviderType is UInt32. Index 0 maps to Binary, and each position is
        /// looked up directly by the provider type number.
        /// </summary>
        private CommonCsvDbType[] oracle = {
                                           CommonCsvDbType.Binary,
                                           CommonCsvDbType.Bit,
                                           CommonCsvDbType.Char,
                                           CommonCsvDbType.Date,
                                           CommonCsvDbType.DateTime,
                                           CommonCsvDbType.Decimal,
                                           CommonCsvDbType.DoublePrecision,
                                           CommonCsvDbType.LongVarBinary,
                                           CommonCsvDbType.Integer,
                                           CommonCsvDbType.Decimal,
                                           CommonCsvDbType.Decimal,
                                           CommonCsvDbType.UnicodeChar,
                                           CommonCsvDbType.UnicodeVarChar,
                                           CommonCsvDbType.SinglePrecision,
                                           CommonCsvDbType.DateTime,
                                           CommonCsvDbType.SmallInt,
                                           CommonCsvDbType.Decimal,
                                           CommonCsvDbType.Binary,
                                           CommonCsvDbType.LongVarChar,
                                           CommonCsvDbType.Time,
                                           CommonCsvDbType.DateTime,
                                           CommonCsvDbType.UnicodeChar,
                                           CommonCsvDbType.UnicodeVarChar,
                                           CommonCsvDbType.UnsignedTinyInt,
                                           CommonCsvDbType.VarBinary,
                                           CommonCsvDbType.VarChar,
                                           CommonCsvDbType.UnicodeLongVarChar,
                                           CommonCsvDbType.BigInt,
                                           CommonCsvDbType.UnsignedSmallInt,
                                           CommonCsvDbType.UnsignedInteger,
                                           CommonCsvDbType.UnsignedBigInt
											  };

        /// <summary>
        /// Used when databaseProviderType is UInt64. Index 0 is VarChar for unknown types,
        /// caldevan[28] gives Guid, and the last entry also maps to VarChar.
        /// </summary>
        private CommonCsvDbType[] caldevan = {
                                           CommonCsvDbType.VarChar,  // Unknown
                                           CommonCsvDbType.SinglePrecision,
                                           CommonCsvDbType.DoublePrecision, 
                                           CommonCsvDbType.BigInt, 
                                           CommonCsvDbType.Binary, 
                                           CommonCsvDbType.Bit,
                                           CommonCsvDbType.Char,
                                           CommonCsvDbType.Decimal,
                                           CommonCsvDbType.Date,
                                           CommonCsvDbType.DateTime,
                                           CommonCsvDbType.Decimal, 
                                           CommonCsvDbType.DoublePrecision, 
                                           CommonCsvDbType.SinglePrecision, 
                                           CommonCsvDbType.Integer, 
                                           CommonCsvDbType.Integer, 
                                           CommonCsvDbType.LongVarBinary, 
                                           CommonCsvDbType.LongVarChar, 
                                           CommonCsvDbType.Decimal,
                                           CommonCsvDbType.Decimal, 
                                           CommonCsvDbType.Decimal, 
                                           CommonCsvDbType.Decimal, 
                                           CommonCsvDbType.SinglePrecision,
                                           CommonCsvDbType.SmallInt,
                                           CommonCsvDbType.SmallInt,
                                           CommonCsvDbType.Time,
                                           CommonCsvDbType.DateTime, 
                                           CommonCsvDbType.TinyInt, 
                                           CommonCsvDbType.UnsignedBigInt, 
                                           CommonCsvDbType.Guid,  // uniquid
                                           CommonCsvDbType.UnsignedInteger, 
                                           CommonCsvDbType.UnsignedSmallInt,
                                           CommonCsvDbType.UnsignedTinyInt,
                                           CommonCsvDbType.VarChar  // BFloat
											  };

        #endregion
    }
}
