/*
 * Holds the fields of one header record and fills them from a PacketReader in a single fixed pass:
 * a short version, an encoded name, an int status, 27 length-prefixed ASCII strings, 25 ints, 27
 * shorts and 24 counter ints. The read order is the record's layout, so moving, adding or dropping
 * a read shifts every later value. ServerName and TextEncoding are declared here but ReadFrom does
 * not assign them. DefaultBufferSize, exposed as BufferLength, is a separate setting that reading
 * leaves alone.
 */
namespace Caldevan.Data.SqlClient.Protocol
{
    using System;

    internal partial class RecordHeader
    {
        /// <summary>
        /// First value in the record, read as a 16-bit integer.
        /// </summary>
        public short Version;
        /// <summary>
        /// ReadFrom does not assign this; the item read second goes through ReadEncodedName
        /// instead.
        /// </summary>
        public string ServerName;
        public int Status;
        /// <summary>
        /// These 27 strings, from DatabaseName through TargetText, are each read as length-prefixed
        /// ASCII in declaration order.
        /// </summary>
        public string DatabaseName;
        public string TableName;
        public string OwnerName;
        public string IndexName;
        public string HostName;
        public string ServiceName;
        public string UserName;
        public string PasswordText;
        public string CharsetName;
        public string CollationName;
        public string SchemaName;
        public string CatalogName;
        public string CommentText;
        public string LabelText;
        public string PrefixText;
        public string SuffixText;
        public string TagText;
        public string FormatText;
        public string LocaleText;
        public string RegionText;
        public string ZoneText;
        public string TitleText;
        public string NoteText;
        public string AliasText;
        public string DescriptionText;
        public string SourceText;
        public string TargetText;
        /// <summary>
        /// The 25 ints from Limit through Rank follow the strings, read in the order declared.
        /// </summary>
        public int Limit;
        public int Threshold;
        public int Timeout;
        public int RetryCount;
        public int BufferSize;
        public int PageSize;
        public int MaxRows;
        public int MinRows;
        public int FetchSize;
        public int BatchSize;
        public int QueueDepth;
        public int WindowSize;
        public int ChunkSize;
        public int SlotCount;
        public int Mode;
        public int Flags;
        public int Level;
        public int Revision;
        public int Options;
        public int Variant;
        public int Attributes;
        public int Category;
        public int Priority;
        public int Weight;
        public int Rank;
        /// <summary>
        /// The 27 shorts from Kind through Pulse come next, again in declaration order.
        /// </summary>
        public short Kind;
        public short Subkind;
        public short Phase;
        public short Stage;
        public short Step;
        public short Tier;
        public short Group;
        public short Bucket;
        public short Segment;
        public short Slot;
        public short Lane;
        public short Band;
        public short Layer;
        public short Shift;
        public short Gate;
        public short Hook;
        public short Trigger;
        public short Anchor;
        public short Pivot;
        public short Latch;
        public short Sentinel;
        public short Marker;
        public short Token;
        public short Signal;
        public short Beacon;
        public short Beat;
        public short Pulse;
        /// <summary>
        /// The 24 counters close the record, Counter01 first and Counter24 last.
        /// </summary>
        public int Counter01;
        public int Counter02;
        public int Counter03;
        public int Counter04;
        public int Counter05;
        public int Counter06;
        public int Counter07;
        public int Counter08;
        public int Counter09;
        public int Counter10;
        public int Counter11;
        public int Counter12;
        public int Counter13;
        public int Counter14;
        public int Counter15;
        public int Counter16;
        public int Counter17;
        public int Counter18;
        public int Counter19;
        public int Counter20;
        public int Counter21;
        public int Counter22;
        public int Counter23;
        public int Counter24;
        /// <summary>
        /// ReadFrom never sets this; the strings above are decoded with the ASCII encoding constant
        /// regardless of its value.
        /// </summary>
        public System.Text.Encoding TextEncoding;
        private void ReadEncodedName(PacketReader reader)
        {
            // The name arrives as a length-prefixed byte block that goes to ParityCodec.a and
            // then, with the reader, to ck; because ck receives the reader, any bytes it reads
            // come before Status in the layout.
            byte[] encoded = reader.ReadLengthPrefixedBytes();
            Caldevan.Data.SqlClient.Protocol.ParityCodec.a(encoded);
            ck(encoded, reader);
        }
        /// <summary>
        /// Reads and writes DefaultBufferSize; ReadFrom never changes it.
        /// </summary>
        internal int BufferLength { get { return this.DefaultBufferSize; } set { this.DefaultBufferSize = value; } }
        public void ReadFrom(PacketReader reader)
        {
            // If any read throws, the fields assigned before it keep their new values and those
            // after it keep their old ones, so a partly read header can remain.
            this.Version = reader.ReadInt16();
            ReadEncodedName(reader);
            this.Status = reader.ReadInt32();
            // Every string item has the same form, so swapping two of these lines swaps their
            // values without any error being raised.
            this.DatabaseName = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.TableName = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.OwnerName = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.IndexName = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.HostName = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.ServiceName = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.UserName = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.PasswordText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.CharsetName = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.CollationName = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.SchemaName = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.CatalogName = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.CommentText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.LabelText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.PrefixText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.SuffixText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.TagText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.FormatText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.LocaleText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.RegionText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.ZoneText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.TitleText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.NoteText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.AliasText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.DescriptionText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.SourceText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);
            this.TargetText = reader.ReadStringWithLength(Caldevan.Data.SqlClient.Protocol.Constants.AsciiEncoding);

            // After the 27 strings, the next 25 reads fill Limit through Rank.
            this.Limit = reader.ReadInt32();
            this.Threshold = reader.ReadInt32();
            this.Timeout = reader.ReadInt32();
            this.RetryCount = reader.ReadInt32();
            this.BufferSize = reader.ReadInt32();
            this.PageSize = reader.ReadInt32();
            this.MaxRows = reader.ReadInt32();
            this.MinRows = reader.ReadInt32();
            this.FetchSize = reader.ReadInt32();
            this.BatchSize = reader.ReadInt32();
            this.QueueDepth = reader.ReadInt32();
            this.WindowSize = reader.ReadInt32();
            this.ChunkSize = reader.ReadInt32();
            this.SlotCount = reader.ReadInt32();
            this.Mode = reader.ReadInt32();
            this.Flags = reader.ReadInt32();
            this.Level = reader.ReadInt32();
            this.Revision = reader.ReadInt32();
            this.Options = reader.ReadInt32();
            this.Variant = reader.ReadInt32();
            this.Attributes = reader.ReadInt32();
            this.Category = reader.ReadInt32();
            this.Priority = reader.ReadInt32();
            this.Weight = reader.ReadInt32();
            this.Rank = reader.ReadInt32();

            // Twenty-seven Int16 reads follow, Kind first and Pulse last.
            this.Kind = reader.ReadInt16();
            this.Subkind = reader.ReadInt16();
            this.Phase = reader.ReadInt16();
            this.Stage = reader.ReadInt16();
            this.Step = reader.ReadInt16();
            this.Tier = reader.ReadInt16();
            this.Group = reader.ReadInt16();
            this.Bucket = reader.ReadInt16();
            // From here the assignments drop the this. prefix but still set the same instance
            // fields.
            Segment = reader.ReadInt16();
            Slot = reader.ReadInt16();
            Lane = reader.ReadInt16();
            Band = reader.ReadInt16();
            Layer = reader.ReadInt16();
            Shift = reader.ReadInt16();
            Gate = reader.ReadInt16();
            Hook = reader.ReadInt16();
            Trigger = reader.ReadInt16();
            Anchor = reader.ReadInt16();
            Pivot = reader.ReadInt16();
            Latch = reader.ReadInt16();
            Sentinel = reader.ReadInt16();
            Marker = reader.ReadInt16();
            Token = reader.ReadInt16();
            Signal = reader.ReadInt16();
            Beacon = reader.ReadInt16();
            Beat = reader.ReadInt16();
            Pulse = reader.ReadInt16();
            // Counter24 is the last item read; any bytes after it stay in the reader for the
            // caller.
            Counter01 = reader.ReadInt32();
            Counter02 = reader.ReadInt32();
            Counter03 = reader.ReadInt32();
            Counter04 = reader.ReadInt32();
            Counter05 = reader.ReadInt32();
            Counter06 = reader.ReadInt32();
            Counter07 = reader.ReadInt32();
            Counter08 = reader.ReadInt32();
            Counter09 = reader.ReadInt32();
            Counter10 = reader.ReadInt32();
            Counter11 = reader.ReadInt32();
            Counter12 = reader.ReadInt32();
            Counter13 = reader.ReadInt32();
            Counter14 = reader.ReadInt32();
            Counter15 = reader.ReadInt32();
            Counter16 = reader.ReadInt32();
            Counter17 = reader.ReadInt32();
            Counter18 = reader.ReadInt32();
            Counter19 = reader.ReadInt32();
            Counter20 = reader.ReadInt32();
            Counter21 = reader.ReadInt32();
            Counter22 = reader.ReadInt32();
            Counter23 = reader.ReadInt32();
            Counter24 = reader.ReadInt32();
        }
        /// <summary>
        /// The value 1024 holds until BufferLength is set.
        /// </summary>
        public int DefaultBufferSize = 1024;
        /// <summary>
        /// Every other field stays at its default, strings null and numbers zero, until ReadFrom
        /// runs.
        /// </summary>
        public RecordHeader()
        {
        }
    }
}
