/*
 * Reads a fixed-layout session header record from a PacketReader into public fields. ReadFields
 * pulls, in wire order: a short kind, then a length-prefixed block that goes through
 * ByteMixer.ReverseMix before it is parsed, then a record length, then 27 ASCII strings, and then
 * runs of 25 ints, 27 shorts and 24 ints. Session later reads some of these fields to decide
 * whether authentication is needed. MessageLimit is a separate setting with a default of 1024, and
 * parsing leaves it untouched.
 */
namespace Caldevan.Data.SqlClient.Connector
{
    #region using

    using System.Text;

    #endregion

    #region RecordHeader

    /// <summary>
    /// Header record read at the start of a session.
    /// </summary>
    internal partial class RecordHeader
    {
        #region Variable initialization

        /// <summary>
        /// First value on the wire, read as a 16-bit integer before the prefix block.
        /// </summary>
        public short HeaderKind;
        public string Signature;
        /// <summary>
        /// Read right after the prefix block and stored as received.
        /// </summary>
        public int RecordLength;
        /// <summary>
        /// TextField01 to TextField27 are filled in this order by ReadFields, and each is decoded
        /// with the ASCII encoding from ProtocolConstants.
        /// </summary>
        public string TextField01;
        public string TextField02;
        public string TextField03;
        public string TextField04;
        public string TextField05;
        public string TextField06;
        public string TextField07;
        public string TextField08;
        public string TextField09;
        public string TextField10;
        public string TextField11;
        public string TextField12;
        public string TextField13;
        public string TextField14;
        public string TextField15;
        public string TextField16;
        public string TextField17;
        public string TextField18;
        public string TextField19;
        public string TextField20;
        public string TextField21;
        public string TextField22;
        public string TextField23;
        public string TextField24;
        public string TextField25;
        public string TextField26;
        public string TextField27;
        /// <summary>
        /// IntField01 to IntField25 follow the strings. Within each run the numbering follows wire
        /// order, so inserting or renumbering a field shifts every later value.
        /// </summary>
        public int IntField01;
        public int IntField02;
        public int IntField03;
        public int IntField04;
        public int IntField05;
        public int IntField06;
        public int IntField07;
        public int IntField08;
        public int IntField09;
        public int IntField10;
        public int IntField11;
        public int IntField12;
        public int IntField13;
        public int IntField14;
        public int IntField15;
        public int IntField16;
        public int IntField17;
        public int IntField18;
        public int IntField19;
        public int IntField20;
        public int IntField21;
        public int IntField22;
        public int IntField23;
        public int IntField24;
        public int IntField25;
        /// <summary>
        /// ShortField01 to ShortField27 sit between the two int runs on the wire.
        /// </summary>
        public short ShortField01;
        public short ShortField02;
        public short ShortField03;
        public short ShortField04;
        public short ShortField05;
        public short ShortField06;
        public short ShortField07;
        public short ShortField08;
        public short ShortField09;
        public short ShortField10;
        public short ShortField11;
        public short ShortField12;
        public short ShortField13;
        public short ShortField14;
        public short ShortField15;
        public short ShortField16;
        public short ShortField17;
        public short ShortField18;
        public short ShortField19;
        public short ShortField20;
        public short ShortField21;
        public short ShortField22;
        public short ShortField23;
        public short ShortField24;
        public short ShortField25;
        public short ShortField26;
        public short ShortField27;
        /// <summary>
        /// IntField26 to IntField49 come after the shorts and continue the int numbering, even
        /// though the shorts lie in between.
        /// </summary>
        public int IntField26;
        public int IntField27;
        public int IntField28;
        public int IntField29;
        public int IntField30;
        public int IntField31;
        public int IntField32;
        public int IntField33;
        public int IntField34;
        public int IntField35;
        public int IntField36;
        public int IntField37;
        public int IntField38;
        public int IntField39;
        public int IntField40;
        public int IntField41;
        public int IntField42;
        public int IntField43;
        public int IntField44;
        public int IntField45;
        public int IntField46;
        public int IntField47;
        public int IntField48;
        public int IntField49;
        public Encoding TextEncoding;

        /// <summary>
        /// Maximum message length.
        /// </summary>
        public int DeletedFlag = 1024;

        #endregion

        #region Property accessors
        /// <summary>
        /// Wraps DeletedFlag, so reading or writing MessageLimit reads or writes that same field,
        /// which defaults to 1024; ReadFields never changes it.
        /// </summary>
        internal int MessageLimit
        {
            get
            {
                return DeletedFlag;
            }
            set
            {
                DeletedFlag = value;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves every field at its default, with null strings and zero numbers, until ReadFields
        /// runs; before then Session.NeedsAuthentication sees zeros and reports true.
        /// </summary>
        public RecordHeader()
        {
        }

        #endregion

        #region Method member

        /// <summary>
        /// Reads one length-prefixed byte block, runs ByteMixer.ReverseMix on that array and then
        /// hands the same array, together with the reader, to the two-argument ReadPrefix overload
        /// for parsing.
        /// </summary>
        private void ReadPrefix(PacketReader reader)
        {
            byte[] block = reader.ReadLengthPrefixedBytes();
            ByteMixer.ReverseMix(block);
            ReadPrefix(block, reader);
        }

        /// <summary>
        /// Reads the header fields from the reader.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadFields(PacketReader reader)
        {
            // The reads must stay in exactly this order because the reader consumes the stream in
            // sequence; moving one call shifts every later field onto the wrong bytes.
            HeaderKind = reader.ReadInt16();
            // The prefix block sits between the kind and the record length, so it has to be
            // consumed here, before RecordLength is read.
            ReadPrefix(reader);
            RecordLength = reader.ReadInt32();

            // One encoding instance is fetched once and reused for all 27 strings.
            Encoding ascii = ProtocolConstants.AsciiEncoding;
            // If a read throws midway, the fields already assigned keep their new values and the
            // rest keep their previous ones, so the record can be left half updated.
            TextField01 = reader.ReadLengthPrefixedString(ascii);
            TextField02 = reader.ReadLengthPrefixedString(ascii);
            TextField03 = reader.ReadLengthPrefixedString(ascii);
            TextField04 = reader.ReadLengthPrefixedString(ascii);
            TextField05 = reader.ReadLengthPrefixedString(ascii);
            TextField06 = reader.ReadLengthPrefixedString(ascii);
            TextField07 = reader.ReadLengthPrefixedString(ascii);
            TextField08 = reader.ReadLengthPrefixedString(ascii);
            TextField09 = reader.ReadLengthPrefixedString(ascii);
            TextField10 = reader.ReadLengthPrefixedString(ascii);
            TextField11 = reader.ReadLengthPrefixedString(ascii);
            TextField12 = reader.ReadLengthPrefixedString(ascii);
            TextField13 = reader.ReadLengthPrefixedString(ascii);
            TextField14 = reader.ReadLengthPrefixedString(ascii);
            TextField15 = reader.ReadLengthPrefixedString(ascii);
            TextField16 = reader.ReadLengthPrefixedString(ascii);
            TextField17 = reader.ReadLengthPrefixedString(ascii);
            TextField18 = reader.ReadLengthPrefixedString(ascii);
            TextField19 = reader.ReadLengthPrefixedString(ascii);
            TextField20 = reader.ReadLengthPrefixedString(ascii);
            TextField21 = reader.ReadLengthPrefixedString(ascii);
            TextField22 = reader.ReadLengthPrefixedString(ascii);
            TextField23 = reader.ReadLengthPrefixedString(ascii);
            TextField24 = reader.ReadLengthPrefixedString(ascii);
            TextField25 = reader.ReadLengthPrefixedString(ascii);
            TextField26 = reader.ReadLengthPrefixedString(ascii);
            TextField27 = reader.ReadLengthPrefixedString(ascii);

            // After the strings comes a fixed-size tail of 25 + 27 + 24 numeric reads; if
            // ReadInt32 and ReadInt16 take four and two bytes, that is 100 + 54 + 96 = 250 bytes.
            IntField01 = reader.ReadInt32();
            IntField02 = reader.ReadInt32();
            IntField03 = reader.ReadInt32();
            IntField04 = reader.ReadInt32();
            IntField05 = reader.ReadInt32();
            IntField06 = reader.ReadInt32();
            IntField07 = reader.ReadInt32();
            IntField08 = reader.ReadInt32();
            IntField09 = reader.ReadInt32();
            IntField10 = reader.ReadInt32();
            IntField11 = reader.ReadInt32();
            IntField12 = reader.ReadInt32();
            IntField13 = reader.ReadInt32();
            IntField14 = reader.ReadInt32();
            IntField15 = reader.ReadInt32();
            IntField16 = reader.ReadInt32();
            IntField17 = reader.ReadInt32();
            IntField18 = reader.ReadInt32();
            IntField19 = reader.ReadInt32();
            IntField20 = reader.ReadInt32();
            IntField21 = reader.ReadInt32();
            IntField22 = reader.ReadInt32();
            IntField23 = reader.ReadInt32();
            IntField24 = reader.ReadInt32();
            IntField25 = reader.ReadInt32();

            // The shorts come between the two int runs, so their count of 27 decides where
            // IntField26 starts.
            ShortField01 = reader.ReadInt16();
            ShortField02 = reader.ReadInt16();
            ShortField03 = reader.ReadInt16();
            ShortField04 = reader.ReadInt16();
            ShortField05 = reader.ReadInt16();
            ShortField06 = reader.ReadInt16();
            ShortField07 = reader.ReadInt16();
            ShortField08 = reader.ReadInt16();
            ShortField09 = reader.ReadInt16();
            ShortField10 = reader.ReadInt16();
            ShortField11 = reader.ReadInt16();
            ShortField12 = reader.ReadInt16();
            ShortField13 = reader.ReadInt16();
            ShortField14 = reader.ReadInt16();
            ShortField15 = reader.ReadInt16();
            ShortField16 = reader.ReadInt16();
            ShortField17 = reader.ReadInt16();
            ShortField18 = reader.ReadInt16();
            ShortField19 = reader.ReadInt16();
            ShortField20 = reader.ReadInt16();
            ShortField21 = reader.ReadInt16();
            ShortField22 = reader.ReadInt16();
            ShortField23 = reader.ReadInt16();
            ShortField24 = reader.ReadInt16();
            ShortField25 = reader.ReadInt16();
            ShortField26 = reader.ReadInt16();
            ShortField27 = reader.ReadInt16();

            // The last 24 ints end the record. Nothing after IntField49 is read here, so any
            // further bytes stay in the reader, and Session reads its field list next.
            IntField26 = reader.ReadInt32();
            IntField27 = reader.ReadInt32();
            IntField28 = reader.ReadInt32();
            IntField29 = reader.ReadInt32();
            IntField30 = reader.ReadInt32();
            IntField31 = reader.ReadInt32();
            IntField32 = reader.ReadInt32();
            IntField33 = reader.ReadInt32();
            IntField34 = reader.ReadInt32();
            IntField35 = reader.ReadInt32();
            IntField36 = reader.ReadInt32();
            IntField37 = reader.ReadInt32();
            IntField38 = reader.ReadInt32();
            IntField39 = reader.ReadInt32();
            IntField40 = reader.ReadInt32();
            IntField41 = reader.ReadInt32();
            IntField42 = reader.ReadInt32();
            IntField43 = reader.ReadInt32();
            IntField44 = reader.ReadInt32();
            IntField45 = reader.ReadInt32();
            IntField46 = reader.ReadInt32();
            IntField47 = reader.ReadInt32();
            IntField48 = reader.ReadInt32();
            IntField49 = reader.ReadInt32();
        }
        #endregion Method member
    }

    #endregion
}
