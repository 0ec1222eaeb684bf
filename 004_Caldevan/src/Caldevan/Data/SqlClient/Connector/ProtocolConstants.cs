/*
 * Gathers the connector's shared numbers and names: code page labels, a maximum buffer size, many
 * groups of short and int codes, bit-flag sets, a helper that turns an offset into a negative
 * error code, and preset text encodings. Most members are const, which the compiler copies into
 * every place that reads them. The static members without readonly are fields read at run time,
 * and any code can reassign them. The encoding fields are built by the type initializer, not by
 * any call.
 */
using System.Text;

namespace Caldevan.Data.SqlClient.Connector
{
	/// <summary>
	/// Only static members are declared and the class is not marked static, so an instance can be
	/// created, though it carries no state of its own.
	/// </summary>
	internal class ProtocolConstants
	{
		/// <summary>
		/// Like every int member here it fits in a 32-bit signed int; compare against the name
		/// rather than the literal so a change stays in one place.
		/// </summary>
		internal const int MagicNumber = 666000666;

		/// <summary>
		/// StartValue1–5 read 0, 0, 0, 1, 1; as shorts, an expression such as StartValue4 +
		/// StartValue5 is computed as int and needs a cast to be stored back in a short.
		/// </summary>
		internal const short StartValue1 = 0;
		internal const short StartValue2 = 0;
		internal const short StartValue3 = 0;
		internal const short StartValue4 = 1;
		internal const short StartValue5 = 1;

		/// <summary>
		/// Limit1 is 255, the largest unsigned byte value; Limit3 and Limit4 are both 14, so a
		/// stored 14 cannot show which of the two it came from.
		/// </summary>
		internal const int Limit1 = 255;
		internal const int Limit2 = 16;
		internal const int Limit3 = 14;
		internal const int Limit4 = 14;
		internal const int Limit5 = 30;

		/// <summary>
		/// These are plain strings, so any match against them depends on exact spelling and case;
		/// Latin1CodePage is written ISO8859_1 with an underscore rather than the hyphenated
		/// iso-8859-1 form.
		/// </summary>
		internal const string AsciiCodePage = "ASCII";
		internal const string Latin1CodePage = "ISO8859_1";
		/// <summary>
		/// Each code page comes as a pair: the Code string holds the digits and the Name string is
		/// CP followed by the same digits, for example 1252 and CP1252, so adding a code page means
		/// adding both.
		/// </summary>
		internal const string Cp437Code = "437";
		internal const string Cp437Name = "CP437";
		internal const string Cp1252Code = "1252";
		internal const string Cp1252Name = "CP1252";
		internal const string Cp1251Code = "1251";
		internal const string Cp1251Name = "CP1251";
		internal const string Cp1253Code = "1253";
		internal const string Cp1253Name = "CP1253";
		internal const string Cp1254Code = "1254";
		internal const string Cp1254Name = "CP1254";
		internal const string Cp1255Code = "1255";
		internal const string Cp1255Name = "CP1255";
		internal const string Cp1256Code = "1256";
		internal const string Cp1256Name = "CP1256";
		internal const string Cp1257Code = "1257";
		internal const string Cp1257Name = "CP1257";
		internal const string Cp1258Code = "1258";
		internal const string Cp1258Name = "CP1258";
		internal const string Cp737Code = "737";
		internal const string Cp737Name = "CP737";
		internal const string Cp775Code = "775";
		internal const string Cp775Name = "CP775";
		internal const string Cp850Code = "850";
		internal const string Cp850Name = "CP850";
		internal const string Cp852Code = "852";
		internal const string Cp852Name = "CP852";
		internal const string Cp855Code = "855";
		internal const string Cp855Name = "CP855";
		internal const string Cp857Code = "857";
		internal const string Cp857Name = "CP857";
		internal const string Cp858Code = "858";
		internal const string Cp858Name = "CP858";
		internal const string Cp862Code = "862";
		internal const string Cp862Name = "CP862";
		internal const string Cp932Code = "932";
		internal const string Cp932Name = "CP932";
		/// <summary>
		/// EucJpCodePage has no numeric partner, unlike the CP pairs, and CodePageKey is an
		/// upper-case key string of its own.
		/// </summary>
		internal const string EucJpCodePage = "EUCJP";
		internal const string CodePageKey = "CODEPAGE";

		/// <summary>
		/// 1048576 is 2^20 bytes, one mebibyte; as an int, up to 2047 such sizes can be added
		/// before the sum passes int.MaxValue.
		/// </summary>
		internal const int MaxBufferSize = 1048576;

		/// <summary>
		/// The Code run counts from 1 to 79 but has no Code13, Code25 or Code49; Code87 and Code84
		/// stand after Code12, Code85 after Code24 and Code86 after Code48, so the names are not an
		/// unbroken sequence.
		/// </summary>
		internal const int Code1 = 1;
		internal const int Code2 = 2;
		internal const int Code3 = 3;
		internal const int Code4 = 4;
		internal const int Code5 = 5;
		internal const int Code6 = 6;
		internal const int Code7 = 7;
		internal const int Code8 = 8;
		internal const int Code9 = 9;
		internal const int Code10 = 10;
		internal const int Code11 = 11;
		internal const int Code12 = 12;
		internal const int Code87 = 87;
		internal const int Code84 = 84;
		internal const int Code14 = 14;
		internal const int Code15 = 15;
		internal const int Code16 = 16;
		internal const int Code17 = 17;
		internal const int Code18 = 18;
		internal const int Code19 = 19;
		internal const int Code20 = 20;
		internal const int Code21 = 21;
		internal const int Code22 = 22;
		internal const int Code23 = 23;
		internal const int Code24 = 24;
		internal const int Code85 = 85;
		internal const int Code26 = 26;
		internal const int Code27 = 27;
		internal const int Code28 = 28;
		internal const int Code29 = 29;
		internal const int Code30 = 30;
		internal const int Code31 = 31;
		internal const int Code32 = 32;
		internal const int Code33 = 33;
		internal const int Code34 = 34;
		internal const int Code35 = 35;
		internal const int Code36 = 36;
		internal const int Code37 = 37;
		internal const int Code38 = 38;
		internal const int Code39 = 39;
		internal const int Code40 = 40;
		internal const int Code41 = 41;
		internal const int Code42 = 42;
		internal const int Code43 = 43;
		internal const int Code44 = 44;
		internal const int Code45 = 45;
		internal const int Code46 = 46;
		internal const int Code47 = 47;
		internal const int Code48 = 48;
		internal const int Code86 = 86;
		internal const int Code50 = 50;
		internal const int Code51 = 51;
		internal const int Code52 = 52;
		internal const int Code53 = 53;
		internal const int Code54 = 54;
		internal const int Code55 = 55;
		internal const int Code56 = 56;
		internal const int Code57 = 57;
		internal const int Code58 = 58;
		internal const int Code59 = 59;
		internal const int Code60 = 60;
		internal const int Code61 = 61;
		internal const int Code62 = 62;
		internal const int Code63 = 63;
		internal const int Code64 = 64;
		internal const int Code65 = 65;
		internal const int Code66 = 66;
		internal const int Code67 = 67;
		internal const int Code68 = 68;
		internal const int Code69 = 69;
		internal const int Code70 = 70;
		internal const int Code71 = 71;
		internal const int Code72 = 72;
		internal const int Code73 = 73;
		internal const int Code74 = 74;
		internal const int Code75 = 75;
		internal const int Code76 = 76;
		internal const int Code77 = 77;
		internal const int Code78 = 78;
		internal const int Code79 = 79;

		/// <summary>
		/// Option0–2 are consecutive shorts starting at 0.
		/// </summary>
		internal const short Option0 = 0;
		internal const short Option1 = 1;
		internal const short Option2 = 2;

		/// <summary>
		/// Indicator1–8 are consecutive from -20 to -13, so IndicatorN equals N − 21 (Indicator3 is
		/// 3 − 21 = -18); as static fields rather than const they cannot be used as switch case
		/// labels or default parameter values.
		/// </summary>
		internal static short Indicator1 = -20;
		internal static short Indicator2 = -19;
		internal static short Indicator3 = -18;
		internal static short Indicator4 = -17;
		internal static short Indicator5 = -16;
		internal static short Indicator6 = -15;
		internal static short Indicator7 = -14;
		internal static short Indicator8 = -13;
		/// <summary>
		/// The markers mix const and static: Marker3 (-1) and Marker5 (-95) are const, the rest are
		/// static fields; Marker1 is -5 and Marker2 is -6, so the numbers in the names run opposite
		/// to the values.
		/// </summary>
		internal static int Marker1 = -5;
		internal static int Marker2 = -6;
		internal const int Marker3 = -1;
		internal static int Marker4 = -2;
		internal const int Marker5 = -95;
		/// <summary>
		/// State values jump from 2 straight to 99 and 100.
		/// </summary>
		internal const short State0 = 0;
		internal const short State1 = 1;
		internal const short State2 = 2;
		internal const short State99 = 99;
		internal const short State100 = 100;
		/// <summary>
		/// Sentinel3 and Sentinel4 both hold -3, the same value as UnknownLength, so a check
		/// against any one of them also matches the other two.
		/// </summary>
		internal static short Sentinel1 = -1;
		internal static short Sentinel2 = -2;
		internal static short Sentinel3 = -3;
		internal static short Sentinel4 = -3;
		/// <summary>
		/// Length of a value sent null-terminated (SQL_NTS).
		/// </summary>
		internal const int UnknownLength = -3;
		/// <summary>
		/// The sizes are shorts well under the 32767 maximum, but arithmetic on them is done in
		/// int: Size512 * Size300 gives 153600, which no longer fits a short.
		/// </summary>
		internal const short Size300 = 300;
		internal const short Size512 = 512;
		internal const short Size10 = 10;
		internal const short Size8 = 8;
		internal const short Size19 = 19;
		internal const short Step1 = 1;
		internal const short Step2 = 2;
		internal const short Step3 = 3;
		internal const short Step4 = 4;

		/// <summary>
		/// RangeStart1 and RangeStart2 are both 10001 and RangeEnd is 10014, so an inclusive range
		/// from either start holds 14 values; Extended10010–10013 lie inside it and Special10000
		/// lies one below.
		/// </summary>
		internal const short RangeStart1 = 10001;
		/// <summary>
		/// Fallback1 and Fallback2 are static fields, not const, so their -1 and -2 can be
		/// reassigned at run time.
		/// </summary>
		internal static short Fallback1 = -1;
		internal static short Fallback2 = -2;
		internal const short RangeStart2 = 10001;
		internal const short RangeEnd = 10014;

		/// <summary>
		/// Index0 to Index14 are 15 consecutive values, enough to address every slot of a
		/// 15-element array.
		/// </summary>
		internal const short Index0 = 0;
		internal const short Index1 = 1;
		internal const short Index2 = 2;
		internal const short Index3 = 3;
		internal const short Index4 = 4;
		internal const short Index5 = 5;
		internal const short Index6 = 6;
		internal const short Index7 = 7;
		internal const short Index8 = 8;
		internal const short Index9 = 9;
		internal const short Index10 = 10;
		internal const short Index11 = 11;
		internal const short Index12 = 12;
		internal const short Index13 = 13;
		internal const short Index14 = 14;

		/// <summary>
		/// Switch, Choice and Unset share the values 0 and 1 with many other groups, so only the
		/// constant's name, not the stored number, shows which meaning a value has.
		/// </summary>
		internal const short Switch0 = 0;
		internal const short Switch1 = 1;

		internal const short Choice0 = 0;
		internal const short Choice1 = 1;

		internal const short Unset = 0;

		/// <summary>
		/// Phase0–3 and Rank1–4 are consecutive; Rank starts at 1, not 0.
		/// </summary>
		internal const short Phase0 = 0;
		internal const short Phase1 = 1;
		internal const short Phase2 = 2;
		internal const short Phase3 = 3;

		internal const short Rank1 = 1;
		internal const short Rank2 = 2;
		internal const short Rank3 = 3;
		internal const short Rank4 = 4;

		/// <summary>
		/// Mode0–2, SelectorA0–1 and SelectorB0–1 all start at 0 and overlap one another.
		/// </summary>
		internal const short Mode0 = 0;
		internal const short Mode1 = 1;
		internal const short Mode2 = 2;
		internal const short SelectorA0 = 0;
		internal const short SelectorA1 = 1;
		internal const short SelectorB0 = 0;
		internal const short SelectorB1 = 1;

		internal const short Order1 = 1;
		internal const short Order2 = 2;

		internal const short Extended10010 = 10010;
		internal const short Extended10011 = 10011;
		internal const short Extended10012 = 10012;
		internal const short Extended10013 = 10013;

		/// <summary>
		/// Undefined is a static field, so unlike the const codes around it its -99 is read at run
		/// time.
		/// </summary>
		internal static short Undefined = -99;

		/// <summary>
		/// Result0 and Result1 stand apart from the unbroken 1001–1013 run, and Result1099 stands
		/// alone above it.
		/// </summary>
		internal const short Result0 = 0;
		internal const short Result1 = 1;
		internal const short Result1001 = 1001;
		internal const short Result1002 = 1002;
		internal const short Result1003 = 1003;
		internal const short Result1004 = 1004;
		internal const short Result1005 = 1005;
		internal const short Result1006 = 1006;
		internal const short Result1007 = 1007;
		internal const short Result1008 = 1008;
		internal const short Result1009 = 1009;
		internal const short Result1010 = 1010;
		internal const short Result1011 = 1011;
		internal const short Result1012 = 1012;
		internal const short Result1013 = 1013;
		internal const short Result1099 = 1099;

		/// <summary>
		/// Slot1–12 are consecutive and start at 1.
		/// </summary>
		internal const short Slot1 = 1;
		internal const short Slot2 = 2;
		internal const short Slot3 = 3;
		internal const short Slot4 = 4;
		internal const short Slot5 = 5;
		internal const short Slot6 = 6;
		internal const short Slot7 = 7;
		internal const short Slot8 = 8;
		internal const short Slot9 = 9;
		internal const short Slot10 = 10;
		internal const short Slot11 = 11;
		internal const short Slot12 = 12;

		/// <summary>
		/// The Item values are listed out of order (7 before 6) and are sparse; only 3, 4, 6, 7, 8,
		/// 10 and 23 are declared.
		/// </summary>
		internal const short Item3 = 3;
		internal const short Item4 = 4;
		internal const short Item7 = 7;
		internal const short Item6 = 6;
		internal const short Item8 = 8;
		internal const short Item10 = 10;
		internal const short Item23 = 23;

		/// <summary>
		/// The Entry values are sparse and include two negatives, -1 and -2; Entry0 and Entry82
		/// come last, so declaration order does not follow value.
		/// </summary>
		internal const short EntryMinus1 = -1;
		internal const short Entry64 = 64;
		internal const short Entry77 = 77;
		internal const short Entry79 = 79;
		internal const short Entry84 = 84;
		internal const short Entry19 = 19;
		internal const short Entry24 = 24;
		internal const short Entry25 = 25;
		internal const short Entry26 = 26;
		internal const short Entry27 = 27;
		internal const short EntryMinus2 = -2;

		internal const short Entry31 = 31;
		internal const short Entry32 = 32;
		internal const short Entry33 = 33;

		internal const short Entry36 = 36;

		internal const short Entry38 = 38;
		internal const short Entry81 = 81;

		internal const short Entry48 = 48;
		internal const short Entry50 = 50;

		internal const short Entry59 = 59;
		internal const short Entry85 = 85;

		internal const short Entry0 = 0;
		internal const short Entry82 = 82;

		/// <summary>
		/// DataType covers every value from 0 to 14 and from -1 to -11, plus -20 and -22, declared
		/// in interleaved order, so scan the whole block before adding a value.
		/// </summary>
		internal const short DataType0 = 0;
		internal const short DataType1 = 1;
		internal const short DataTypeMinus8 = -8;
		internal const short DataType2 = 2;
		internal const short DataType3 = 3;
		internal const short DataType4 = 4;
		internal const short DataType5 = 5;
		internal const short DataType6 = 6;
		internal const short DataType7 = 7;
		internal const short DataType8 = 8;
		internal const short DataType9 = 9;
		internal const short DataType10 = 10;
		internal const short DataType11 = 11;
		internal const short DataType12 = 12;
		internal const short DataTypeMinus9 = -9;
		internal const short DataType13 = 13;
		internal const short DataType14 = 14;
		internal const short DataTypeMinus1 = -1;
		internal const short DataTypeMinus10 = -10;
		internal const short DataTypeMinus2 = -2;
		internal const short DataTypeMinus3 = -3;
		internal const short DataTypeMinus4 = -4;
		internal const short DataTypeMinus5 = -5;
		internal const short DataTypeMinus6 = -6;
		internal const short DataTypeMinus7 = -7;
		internal const short DataTypeMinus11 = -11;
		internal const short DataTypeMinus20 = -20;
		internal const short DataTypeMinus22 = -22;

		/// <summary>
		/// BindType values are sparse and mix signs; those that share a number with a DataType,
		/// such as 1 or -8, are still separate constants.
		/// </summary>
		internal const short BindType1 = 1;
		internal const short BindTypeMinus8 = -8;
		internal const short BindType4 = 4;
		internal const short BindType5 = 5;
		internal const short BindType7 = 7;
		internal const short BindType8 = 8;
		internal const short BindType9 = 9;
		internal const short BindType10 = 10;
		internal const short BindType11 = 11;
		internal const short BindTypeMinus2 = -2;
		internal const short BindTypeMinus7 = -7;
		internal const short BindTypeMinus6 = -6;
		internal const short BindTypeMinus16 = -16;
		internal const short BindTypeMinus15 = -15;
		internal const short BindTypeMinus26 = -26;
		internal const short BindTypeMinus18 = -18;
		internal const short BindTypeMinus17 = -17;
		internal const short BindTypeMinus28 = -28;

		/// <summary>
		/// AuxType6A and AuxType6B are both 6, so a stored value cannot show which one was used.
		/// </summary>
		internal const short AuxType6A = 6;
		internal const short AuxType6B = 6;
		internal const short AuxTypeMinus18 = -18;

		internal const short AuxType16 = 16;

		/// <summary>
		/// DateType91–93 are three consecutive values.
		/// </summary>
		internal const short DateType91 = 91;
		internal const short DateType92 = 92;
		internal const short DateType93 = 93;

		internal const short Category0 = 0;
		internal const short Category1 = 1;
		internal const short Category2 = 2;

		/// <summary>
		/// Scope has only the two values 0 and 99.
		/// </summary>
		internal const short Scope0 = 0;
		internal const short Scope99 = 99;

		internal const short Grade1 = 1;
		internal const short Grade2 = 2;
		internal const short Grade3 = 3;

		internal const short Answer0 = 0;
		internal const short Answer1 = 1;

		internal const short Degree0 = 0;
		internal const short Degree1 = 1;
		internal const short Degree2 = 2;

		internal const short Layer0 = 0;
		internal const short Layer1 = 1;
		internal const short Layer2 = 2;

		internal const short Pick0 = 0;
		internal const short Pick1 = 1;

		internal const short Variant1 = 1;
		internal const short Variant2 = 2;

		internal const short Tier0 = 0;
		internal const short Tier1 = 1;
		internal const short Tier2 = 2;
		internal const short Tier3 = 3;

		/// <summary>
		/// Section has no 7; it jumps from 6 to 8.
		/// </summary>
		internal const short Section1 = 1;
		internal const short Section2 = 2;
		internal const short Section3 = 3;
		internal const short Section4 = 4;
		internal const short Section5 = 5;
		internal const short Section6 = 6;
		internal const short Section8 = 8;

		internal const short Side0 = 0;
		internal const short Side1 = 1;

	    /// <summary>
	    /// Empty1–4 are all 0, and Position0A and Position0B are both 0, so each name in those sets
	    /// yields the same stored number.
	    /// </summary>
	    internal const int Empty1 = 0;
	    internal const int Empty2 = 0;
	    internal const int Empty3 = 0;
	    internal const int Empty4 = 0;

	    internal const short Position0A = 0;
	    internal const short Position0B = 0;
		internal const short Position1 = 1;
		internal const short Position2 = 2;

		internal const short Part0 = 0;
		internal const short Part1 = 1;
		internal const short Part2 = 2;

		internal const short Unit1 = 1;

		internal const short Branch0 = 0;
		internal const short Branch1 = 1;

		internal const short Segment0 = 0;
		internal const short Segment1 = 1;
		internal const short Segment2 = 2;
		internal const short Segment3 = 3;

		internal const short Track1 = 1;
		internal const short Track2 = 2;

		/// <summary>
		/// The Function constants interleave two ranges, values from 3 to 57 and values from 1001
		/// to 1021; the high range has no 1013 or 1015, and Function1021 is declared between 1005
		/// and 1006.
		/// </summary>
		internal const short Function1001 = 1001;
		internal const short Function3 = 3;
		internal const short Function4 = 4;

		internal const short Function1002 = 1002;
		internal const short Function5 = 5;

		internal const short Function1003 = 1003;
		internal const short Function6 = 6;

		internal const short Function40 = 40;

		internal const short Function7 = 7;

		internal const short Function1004 = 1004;
		internal const short Function57 = 57;
		internal const short Function8 = 8;
		internal const short Function9 = 9;

		internal const short Function1005 = 1005;

		internal const short Function10 = 10;
		internal const short Function11 = 11;
		internal const short Function12 = 12;
		internal const short Function13 = 13;

		internal const short Function1021 = 1021;
		internal const short Function14 = 14;
		internal const short Function15 = 15;

		internal const short Function1006 = 1006;
		internal const short Function16 = 16;
		internal const short Function1007 = 1007;
		internal const short Function42 = 42;
		internal const short Function17 = 17;
		internal const short Function43 = 43;
		internal const short Function1008 = 1008;
		internal const short Function1009 = 1009;
		internal const short Function1010 = 1010;
		internal const short Function1011 = 1011;
		internal const short Function1012 = 1012;
		internal const short Function44 = 44;
		internal const short Function45 = 45;

		internal const short Function1014 = 1014;
		internal const short Function46 = 46;
		internal const short Function47 = 47;
		internal const short Function18 = 18;

		internal const short Function48 = 48;
		internal const short Function19 = 19;
		internal const short Function49 = 49;
		internal const short Function20 = 20;

		internal const short Function1016 = 1016;
		internal const short Function50 = 50;
		internal const short Function21 = 21;

		internal const short Function1017 = 1017;
		internal const short Function1018 = 1018;
		internal const short Function1019 = 1019;

		internal const short Function22 = 22;
		internal const short Function1020 = 1020;
		internal const short Function51 = 51;
		internal const short Function52 = 52;
		internal const short Function53 = 53;
		internal const short Function54 = 54;

		internal const short Function23 = 23;

		/// <summary>
		/// Operation runs from 0 to 115 without a gap, with 73 named twice (Operation73A and
		/// Operation73B), giving 117 names for 116 values.
		/// </summary>
		internal const short Operation0 = 0;
		internal const short Operation1 = 1;
		internal const short Operation2 = 2;
		internal const short Operation3 = 3;
		internal const short Operation4 = 4;
		internal const short Operation5 = 5;
		internal const short Operation6 = 6;
		internal const short Operation7 = 7;
		internal const short Operation8 = 8;
		internal const short Operation9 = 9;
		internal const short Operation10 = 10;
		internal const short Operation11 = 11;
		internal const short Operation12 = 12;
		internal const short Operation13 = 13;
		internal const short Operation14 = 14;
		internal const short Operation15 = 15;
		internal const short Operation16 = 16;
		internal const short Operation17 = 17;
		internal const short Operation18 = 18;
		internal const short Operation19 = 19;
		internal const short Operation20 = 20;
		internal const short Operation21 = 21;
		internal const short Operation22 = 22;
		internal const short Operation23 = 23;
		internal const short Operation24 = 24;
		internal const short Operation25 = 25;
		internal const short Operation26 = 26;
		internal const short Operation27 = 27;
		internal const short Operation28 = 28;
		internal const short Operation29 = 29;
		internal const short Operation30 = 30;
		internal const short Operation31 = 31;
		internal const short Operation32 = 32;
		internal const short Operation33 = 33;
		internal const short Operation34 = 34;
		internal const short Operation35 = 35;
		internal const short Operation36 = 36;
		internal const short Operation37 = 37;
		internal const short Operation38 = 38;
		internal const short Operation39 = 39;
		internal const short Operation40 = 40;
		internal const short Operation41 = 41;
		internal const short Operation42 = 42;
		internal const short Operation43 = 43;
		internal const short Operation44 = 44;
		internal const short Operation45 = 45;
		internal const short Operation46 = 46;
		internal const short Operation47 = 47;
		internal const short Operation48 = 48;
		internal const short Operation49 = 49;
		internal const short Operation50 = 50;
		internal const short Operation51 = 51;
		internal const short Operation52 = 52;
		internal const short Operation53 = 53;
		internal const short Operation54 = 54;
		internal const short Operation55 = 55;
		internal const short Operation56 = 56;
		internal const short Operation57 = 57;
		internal const short Operation58 = 58;
		internal const short Operation59 = 59;
		internal const short Operation60 = 60;
		internal const short Operation61 = 61;
		internal const short Operation62 = 62;
		internal const short Operation63 = 63;
		internal const short Operation64 = 64;
		internal const short Operation65 = 65;
		internal const short Operation66 = 66;
		internal const short Operation67 = 67;
		internal const short Operation68 = 68;
		internal const short Operation69 = 69;
		internal const short Operation70 = 70;
		internal const short Operation71 = 71;
		internal const short Operation72 = 72;
		internal const short Operation73A = 73;
		internal const short Operation73B = 73;
		internal const short Operation74 = 74;
		internal const short Operation75 = 75;
		internal const short Operation76 = 76;
		internal const short Operation77 = 77;
		internal const short Operation78 = 78;
		internal const short Operation79 = 79;
		internal const short Operation80 = 80;
		internal const short Operation81 = 81;
		internal const short Operation82 = 82;
		internal const short Operation83 = 83;
		internal const short Operation84 = 84;
		internal const short Operation85 = 85;
		internal const short Operation86 = 86;
		internal const short Operation87 = 87;
		internal const short Operation88 = 88;
		internal const short Operation89 = 89;
		internal const short Operation90 = 90;
		internal const short Operation91 = 91;
		internal const short Operation92 = 92;
		internal const short Operation93 = 93;
		internal const short Operation94 = 94;
		internal const short Operation95 = 95;
		internal const short Operation96 = 96;
		internal const short Operation97 = 97;
		internal const short Operation98 = 98;
		internal const short Operation99 = 99;
		internal const short Operation100 = 100;
		internal const short Operation101 = 101;
		internal const short Operation102 = 102;
		internal const short Operation103 = 103;
		internal const short Operation104 = 104;
		internal const short Operation105 = 105;
		internal const short Operation106 = 106;
		internal const short Operation107 = 107;
		internal const short Operation108 = 108;
		internal const short Operation109 = 109;
		internal const short Operation110 = 110;
		internal const short Operation111 = 111;
		internal const short Operation112 = 112;
		internal const short Operation113 = 113;
		internal const short Operation114 = 114;
		internal const short Operation115 = 115;

		/// <summary>
		/// Special10000–10005 are consecutive and all fit in a short.
		/// </summary>
		internal const short Special10000 = 10000;
		internal const short Special10001 = 10001;
		internal const short Special10002 = 10002;
		internal const short Special10003 = 10003;
		internal const short Special10004 = 10004;
		internal const short Special10005 = 10005;

		internal const short Direction0 = 0;
		internal const short Direction1 = 1;
		internal const short Direction2 = 2;
		/// <summary>
		/// Each Flags group holds single-bit values, so members can be combined with | without
		/// collision and tested with &amp;: FlagsA1 | FlagsA8 is 9, and (9 &amp; FlagsA8) != 0
		/// finds the second bit. FlagsA spans bits 0–7, so all eight together give 255.
		/// </summary>
		internal const int FlagsA1 = 1;
		internal const int FlagsA2 = 2;
		internal const int FlagsA4 = 4;
		internal const int FlagsA8 = 8;
		internal const int FlagsA16 = 16;
		internal const int FlagsA32 = 32;
		internal const int FlagsA64 = 64;
		internal const int FlagsA128 = 128;

		internal const short Condition0 = 0;
		internal const short Condition1 = 1;
		internal const short Condition2 = 2;

		internal const short Logic0 = 0;
		internal const short Logic1 = 1;

		internal const short Method0 = 0;
		internal const short Method1 = 1;
		internal const short Method2 = 2;

		internal const short Polarity0 = 0;
		internal const short Polarity1 = 1;

		internal const short Strategy0 = 0;
		internal const short Strategy1 = 1;
		internal const short Strategy2 = 2;

		/// <summary>
		/// FlagsB1 equals FlagsA1, and every group restarts at 1, so flags from different groups
		/// cannot share one int without colliding; FlagsB together give 31.
		/// </summary>
		internal const int FlagsB1 = 1;
		internal const int FlagsB2 = 2;
		internal const int FlagsB4 = 4;
		internal const int FlagsB8 = 8;
		internal const int FlagsB16 = 16;

		internal const short Priority1 = 1;
		internal const short Priority2 = 2;
		internal const short Priority3 = 3;
		internal const short Priority4 = 4;

		/// <summary>
		/// FlagsC together give 15 and FlagsD together give 31.
		/// </summary>
		internal const int FlagsC1 = 1;
		internal const int FlagsC2 = 2;
		internal const int FlagsC4 = 4;
		internal const int FlagsC8 = 8;

		internal const int FlagsD1 = 1;
		internal const int FlagsD2 = 2;
		internal const int FlagsD4 = 4;
		internal const int FlagsD8 = 8;
		internal const int FlagsD16 = 16;


		internal const short Style0 = 0;
		internal const short Style1 = 1;
		internal const short Style2 = 2;
		internal const short Style3 = 3;
		internal const short Style4 = 4;

		internal const int SingleFlag = 1;

		/// <summary>
		/// FlagsE covers bits 0 to 18, so a value with every flag set is 524287, which is 2^19 − 1.
		/// </summary>
		internal const int FlagsE1 = 1;
		internal const int FlagsE2 = 2;
		internal const int FlagsE4 = 4;
		internal const int FlagsE8 = 8;
		internal const int FlagsE16 = 16;
		internal const int FlagsE32 = 32;
		internal const int FlagsE64 = 64;
		internal const int FlagsE128 = 128;
		internal const int FlagsE256 = 256;
		internal const int FlagsE512 = 512;
		internal const int FlagsE1024 = 1024;
		internal const int FlagsE2048 = 2048;
		internal const int FlagsE4096 = 4096;
		internal const int FlagsE8192 = 8192;
		internal const int FlagsE16384 = 16384;
		internal const int FlagsE32768 = 32768;
		internal const int FlagsE65536 = 65536;
		internal const int FlagsE131072 = 131072;
		internal const int FlagsE262144 = 262144;

		/// <summary>
		/// FlagsF covers bits 0 to 23, so every flag set gives 16777215, which is 2^24 − 1 and
		/// still well inside an int.
		/// </summary>
		internal const int FlagsF1 = 1;
		internal const int FlagsF2 = 2;
		internal const int FlagsF4 = 4;
		internal const int FlagsF8 = 8;
		internal const int FlagsF16 = 16;
		internal const int FlagsF32 = 32;
		internal const int FlagsF64 = 64;
		internal const int FlagsF128 = 128;
		internal const int FlagsF256 = 256;
		internal const int FlagsF512 = 512;
		internal const int FlagsF1024 = 1024;
		internal const int FlagsF2048 = 2048;
		internal const int FlagsF4096 = 4096;
		internal const int FlagsF8192 = 8192;
		internal const int FlagsF16384 = 16384;
		internal const int FlagsF32768 = 32768;
		internal const int FlagsF65536 = 65536;
		internal const int FlagsF131072 = 131072;
		internal const int FlagsF262144 = 262144;
		internal const int FlagsF524288 = 524288;
		internal const int FlagsF1048576 = 1048576;
		internal const int FlagsF2097152 = 2097152;
		internal const int FlagsF4194304 = 4194304;
		internal const int FlagsF8388608 = 8388608;

		/// <summary>
		/// FlagsG spans the same bits 0–18 as FlagsE and is equally wide, all set being 524287.
		/// </summary>
		internal const int FlagsG1 = 1;
		internal const int FlagsG2 = 2;
		internal const int FlagsG4 = 4;
		internal const int FlagsG8 = 8;
		internal const int FlagsG16 = 16;
		internal const int FlagsG32 = 32;
		internal const int FlagsG64 = 64;
		internal const int FlagsG128 = 128;
		internal const int FlagsG256 = 256;
		internal const int FlagsG512 = 512;
		internal const int FlagsG1024 = 1024;
		internal const int FlagsG2048 = 2048;
		internal const int FlagsG4096 = 4096;
		internal const int FlagsG8192 = 8192;
		internal const int FlagsG16384 = 16384;
		internal const int FlagsG32768 = 32768;
		internal const int FlagsG65536 = 65536;
		internal const int FlagsG131072 = 131072;
		internal const int FlagsG262144 = 262144;

		/// <summary>
		/// FlagsH uses bits 0–2, all set being 7.
		/// </summary>
		internal const int FlagsH1 = 1;
		internal const int FlagsH2 = 2;
		internal const int FlagsH4 = 4;

		/// <summary>
		/// FlagsI covers bits 0 to 16, all set being 131071.
		/// </summary>
		internal const int FlagsI1 = 1;
		internal const int FlagsI2 = 2;
		internal const int FlagsI4 = 4;
		internal const int FlagsI8 = 8;
		internal const int FlagsI16 = 16;
		internal const int FlagsI32 = 32;
		internal const int FlagsI64 = 64;
		internal const int FlagsI128 = 128;
		internal const int FlagsI256 = 256;
		internal const int FlagsI512 = 512;
		internal const int FlagsI1024 = 1024;
		internal const int FlagsI2048 = 2048;
		internal const int FlagsI4096 = 4096;
		internal const int FlagsI8192 = 8192;
		internal const int FlagsI16384 = 16384;
		internal const int FlagsI32768 = 32768;
		internal const int FlagsI65536 = 65536;

		internal const short Level0 = 0;
		internal const short Level1 = 1;
		internal const short Level2 = 2;

		internal const short Sense0 = 0;
		internal const short Sense1 = 1;

		/// <summary>
		/// FlagsJ, FlagsL and FlagsO each use bits 0–2 (all set 7), FlagsK bits 0–4 (31), FlagsM
		/// bits 0–3 (15) and FlagsN bits 0–6 (127).
		/// </summary>
		internal const int FlagsJ1 = 1;
		internal const int FlagsJ2 = 2;
		internal const int FlagsJ4 = 4;

		internal const int FlagsK1 = 1;
		internal const int FlagsK2 = 2;
		internal const int FlagsK4 = 4;
		internal const int FlagsK8 = 8;
		internal const int FlagsK16 = 16;

		internal const int FlagsL1 = 1;
		internal const int FlagsL2 = 2;
		internal const int FlagsL4 = 4;

		internal const int FlagsM1 = 1;
		internal const int FlagsM2 = 2;
		internal const int FlagsM4 = 4;
		internal const int FlagsM8 = 8;

		internal const int FlagsN1 = 1;
		internal const int FlagsN2 = 2;
		internal const int FlagsN4 = 4;
		internal const int FlagsN8 = 8;
		internal const int FlagsN16 = 16;
		internal const int FlagsN32 = 32;
		internal const int FlagsN64 = 64;

		internal const int FlagsO1 = 1;
		internal const int FlagsO2 = 2;
		internal const int FlagsO4 = 4;

		internal const short Shape0 = 0;
		internal const short Shape1 = 1;
		internal const short Shape2 = 2;

		/// <summary>
		/// Form has no 3; it jumps from 2 to 4.
		/// </summary>
		internal const short Form0 = 0;
		internal const short Form1 = 1;
		internal const short Form2 = 2;
		internal const short Form4 = 4;

		/// <summary>
		/// FlagsP has no 4 or 16 bit; its members span bits 0–19, so all of them together give
		/// 1048575 − 4 − 16 = 1048555.
		/// </summary>
		internal const int FlagsP1 = 1;

		internal const int FlagsP2 = 2;
		internal const int FlagsP8 = 8;

		internal const int FlagsP32 = 32;
		internal const int FlagsP64 = 64;
		internal const int FlagsP128 = 128;
		internal const int FlagsP256 = 256;
		internal const int FlagsP512 = 512;
		internal const int FlagsP1024 = 1024;
		internal const int FlagsP2048 = 2048;
		internal const int FlagsP4096 = 4096;
		internal const int FlagsP8192 = 8192;
		internal const int FlagsP16384 = 16384;
		internal const int FlagsP32768 = 32768;
		internal const int FlagsP65536 = 65536;
		internal const int FlagsP131072 = 131072;
		internal const int FlagsP262144 = 262144;
		internal const int FlagsP524288 = 524288;

		/// <summary>
		/// Stage0–3 are consecutive; FlagsQ and FlagsR each use bits 0–4, all set being 31.
		/// </summary>
		internal const short Stage0 = 0;
		internal const short Stage1 = 1;
		internal const short Stage2 = 2;
		internal const short Stage3 = 3;

		internal const int FlagsQ1 = 1;
		internal const int FlagsQ2 = 2;
		internal const int FlagsQ4 = 4;
		internal const int FlagsQ8 = 8;
		internal const int FlagsQ16 = 16;

		internal const int FlagsR1 = 1;
		internal const int FlagsR2 = 2;
		internal const int FlagsR4 = 4;
		internal const int FlagsR8 = 8;
		internal const int FlagsR16 = 16;

		/// <summary>
		/// FlagsS4 is declared before FlagsS2, but the values are still the distinct bits 1, 2, 4,
		/// 8 and 16.
		/// </summary>
		internal const int FlagsS1 = 1;
		internal const int FlagsS4 = 4;
		internal const int FlagsS2 = 2;
		internal const int FlagsS8 = 8;
		internal const int FlagsS16 = 16;

		/// <summary>
		/// FlagsT uses bits 0–1 (all set 3), and FlagsU uses bits 0–8 (all set 511).
		/// </summary>
		internal const int FlagsT1 = 1;
		internal const int FlagsT2 = 2;

		internal const int FlagsU1 = 1;
		internal const int FlagsU2 = 2;
		internal const int FlagsU4 = 4;
		internal const int FlagsU8 = 8;
		internal const int FlagsU16 = 16;
		internal const int FlagsU32 = 32;
		internal const int FlagsU64 = 64;
		internal const int FlagsU128 = 128;
		internal const int FlagsU256 = 256;

		internal const short Route1 = 1;
		internal const short Route2 = 2;

		/// <summary>
		/// FlagsV uses bits 0–6, all set being 127.
		/// </summary>
		internal const int FlagsV1 = 1;
		internal const int FlagsV2 = 2;
		internal const int FlagsV4 = 4;
		internal const int FlagsV8 = 8;
		internal const int FlagsV16 = 16;
		internal const int FlagsV32 = 32;
		internal const int FlagsV64 = 64;

		/// <summary>
		/// Request101–112 are consecutive, with Request0 and Request1 kept apart at the bottom.
		/// </summary>
		internal const short Request101 = 101;
		internal const short Request102 = 102;
		internal const short Request103 = 103;
		internal const short Request104 = 104;
		internal const short Request105 = 105;
		internal const short Request106 = 106;
		internal const short Request107 = 107;
		internal const short Request108 = 108;
		internal const short Request109 = 109;
		internal const short Request110 = 110;
		internal const short Request111 = 111;
		internal const short Request112 = 112;
		internal const short Request0 = 0;
		internal const short Request1 = 1;

		/// <summary>
		/// Sign1 is declared before Sign0; Ordinal0–2 are consecutive from 0.
		/// </summary>
		internal const short Sign1 = 1;
		internal const short Sign0 = 0;
		internal const short Ordinal0 = 0;
		internal const short Ordinal1 = 1;
		internal const short Ordinal2 = 2;

		/// <summary>
		/// Format runs 0–5 and Layout runs 0–4, overlapping on 0–4.
		/// </summary>
		internal const short Format0 = 0;
		internal const short Format1 = 1;
		internal const short Format2 = 2;
		internal const short Format3 = 3;
		internal const short Format4 = 4;
		internal const short Format5 = 5;
		internal const short Layout0 = 0;
		internal const short Layout1 = 1;
		internal const short Layout2 = 2;
		internal const short Layout3 = 3;
		internal const short Layout4 = 4;

		internal const short Access0 = 0;
		internal const short Access1 = 1;
		internal const short Access2 = 2;

		internal const short Origin1 = 1;
		internal const short Origin2 = 2;

		/// <summary>
		/// Target0–3 are consecutive; Target3 stands a blank line apart but continues the run.
		/// </summary>
		internal const short Target0 = 0;
		internal const short Target1 = 1;
		internal const short Target2 = 2;

		internal const short Target3 = 3;

		internal const short Gate0 = 0;
		internal const short Gate1 = 1;

		internal const short Rule0 = 0;
		internal const short Rule1 = 1;
		internal const short Rule2 = 2;
		internal const short Rule3 = 3;
		internal const short Rule4 = 4;

		/// <summary>
		/// Sort runs 0–2 and Scale runs 0–6.
		/// </summary>
		internal const short Sort0 = 0;
		internal const short Sort1 = 1;
		internal const short Sort2 = 2;

		internal const short Scale0 = 0;
		internal const short Scale1 = 1;
		internal const short Scale2 = 2;
		internal const short Scale3 = 3;
		internal const short Scale4 = 4;
		internal const short Scale5 = 5;
		internal const short Scale6 = 6;

		/// <summary>
		/// FlagsW starts at 4 and skips 16, 32 and 2048; its eight members together give 4 + 8 + 64
		/// + 128 + 256 + 512 + 1024 + 4096 = 6092.
		/// </summary>
		internal const int FlagsW4 = 4;
		internal const int FlagsW8 = 8;
		internal const int FlagsW64 = 64;
		internal const int FlagsW128 = 128;
		internal const int FlagsW256 = 256;
		internal const int FlagsW512 = 512;
		internal const int FlagsW1024 = 1024;
		internal const int FlagsW4096 = 4096;

		/// <summary>
		/// Turns an offset into a code at or below -100 by subtraction: 5 gives -105 and 0 gives
		/// -100, while a negative offset such as -3 gives -97. An offset near int.MaxValue wraps
		/// around in the default unchecked context.
		/// </summary>
		internal static int ToErrorCode(int add) {
			return -100 - add;
		}

		/// <summary>
		/// The encodings are static fields set by the type initializer; if GetEncoding cannot
		/// resolve a name or code page, the first access to a static field here throws a
		/// TypeInitializationException, and later accesses throw again. Encoding.ASCII turns
		/// characters above 127 into question marks when encoding.
		/// </summary>
		internal static System.Text.Encoding AsciiEncoding = System.Text.Encoding.ASCII;
		internal static System.Text.Encoding Ucs2Encoding = System.Text.Encoding.GetEncoding("UCS-2");
		internal static System.Text.Encoding Utf8Encoding = System.Text.Encoding.UTF8;
		/// <summary>
		/// Code page 1252 matches Cp1252Code; on .NET Core and later it is only available once a
		/// code-pages encoding provider has been registered, otherwise GetEncoding throws.
		/// </summary>
		internal static System.Text.Encoding Cp1252Encoding =
		    System.Text.Encoding.GetEncoding(1252);
	}
}
