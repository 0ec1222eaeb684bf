/*
 * Holds the protocol's numeric and string constants, a small offset helper, and a few shared
 * static values. Many names share one value (several zeros and ones, the 1001 to 1012 status
 * codes, and others), so a comparison against them cannot tell those names apart, and a switch
 * cannot list two of them as separate cases. The const values are compiled into each place that
 * uses them. The static fields near the end are ordinary fields read at run time. The encodings
 * are built once, when the class is first used.
 */
namespace Caldevan.Data.SqlClient.Protocol
{
	internal class Constants
	{
		public const int MagicCookie = 666000666;

		/// <summary>
		/// ModeNone, ModeDefault and ModeLegacy are all 0, and ModeSingle and ModeFirst are both 1.
		/// A value read back therefore matches more than one name, and choosing among them only
		/// changes how the code reads.
		/// </summary>
		public const short
    ModeNone = 0,
    ModeDefault = 0,
    ModeLegacy = 0,
    ModeSingle = 1,
    ModeFirst = 1;

		/// <summary>
		/// These are ints. MaxByteValue, 255, is the largest value an unsigned byte holds.
		/// FieldLengthShort and FieldLengthLong are both 14, so choosing one or the other makes no
		/// difference at run time.
		/// </summary>
		public const int
    MaxByteValue = 255,
    HeaderSizeShort = 16,
    FieldLengthShort = 14,
    FieldLengthLong = 14,
    TimeoutSeconds = 30;

		/// <summary>
		/// The charset names are plain strings compared as text. Each CodePageNNNId holds the
		/// digits alone, and the matching CodePageNNNName holds the same digits after a CP prefix.
		/// For example, CodePage1252Id is "1252" and CodePage1252Name is "CP1252". Editing one of a
		/// pair without the other breaks that match.
		/// </summary>
		public const string AsciiCharsetName = "ASCII";

		public const string Latin1CharsetName = "ISO8859_1";

		public const string CodePage437Id = "437";

		public const string CodePage437Name = "CP437";

		public const string CodePage1252Id = "1252";

		public const string CodePage1252Name = "CP1252";

		public const string CodePage1251Id = "1251";

		public const string CodePage1251Name = "CP1251";

		public const string CodePage1253Id = "1253";

		public const string CodePage1253Name = "CP1253";

		public const string CodePage1254Id = "1254";

		public const string CodePage1254Name = "CP1254";

		public const string CodePage1255Id = "1255";

		public const string CodePage1255Name = "CP1255";

		public const string CodePage1256Id = "1256";

		public const string CodePage1256Name = "CP1256";

		public const string CodePage1257Id = "1257";

		public const string CodePage1257Name = "CP1257";

		public const string CodePage1258Id = "1258";

		public const string CodePage1258Name = "CP1258";

		public const string CodePage737Id = "737";

		public const string CodePage737Name = "CP737";

		public const string CodePage775Id = "775";

		public const string CodePage775Name = "CP775";

		public const string CodePage850Id = "850";

		public const string CodePage850Name = "CP850";

		public const string CodePage852Id = "852";

		public const string CodePage852Name = "CP852";

		public const string CodePage855Id = "855";

		public const string CodePage855Name = "CP855";

		public const string CodePage857Id = "857";

		public const string CodePage857Name = "CP857";

		public const string CodePage858Id = "858";

		public const string CodePage858Name = "CP858";

		public const string CodePage862Id = "862";

		public const string CodePage862Name = "CP862";

		public const string CodePage932Id = "932";

		public const string CodePage932Name = "CP932";

		public const string EucJpCharsetName = "EUCJP";

		public const string CodePageKeyword = "CODEPAGE";

		/// <summary>
		/// MaxPacketSize is 1048576, which is 2 to the 20th. The RequestKind names cover 1 to 79
		/// except 13, 25 and 49, and 84 to 87 are declared in among them, out of order. Every name
		/// still equals the number in its name, so look entries up by value, not by position in the
		/// list.
		/// </summary>
		public const int
    MaxPacketSize = 1048576,
    RequestKind1 = 1,
    RequestKind2 = 2,
    RequestKind3 = 3,
    RequestKind4 = 4,
    RequestKind5 = 5,
    RequestKind6 = 6,
    RequestKind7 = 7,
    RequestKind8 = 8,
    RequestKind9 = 9,
    RequestKind10 = 10,
    RequestKind11 = 11,
    RequestKind12 = 12,
    RequestKind87 = 87,
    RequestKind84 = 84,
    RequestKind14 = 14,
    RequestKind15 = 15,
    RequestKind16 = 16,
    RequestKind17 = 17,
    RequestKind18 = 18,
    RequestKind19 = 19,
    RequestKind20 = 20,
    RequestKind21 = 21,
    RequestKind22 = 22,
    RequestKind23 = 23,
    RequestKind24 = 24,
    RequestKind85 = 85,
    RequestKind26 = 26,
    RequestKind27 = 27,
    RequestKind28 = 28,
    RequestKind29 = 29,
    RequestKind30 = 30,
    RequestKind31 = 31,
    RequestKind32 = 32,
    RequestKind33 = 33,
    RequestKind34 = 34,
    RequestKind35 = 35,
    RequestKind36 = 36,
    RequestKind37 = 37,
    RequestKind38 = 38,
    RequestKind39 = 39,
    RequestKind40 = 40,
    RequestKind41 = 41,
    RequestKind42 = 42,
    RequestKind43 = 43,
    RequestKind44 = 44,
    RequestKind45 = 45,
    RequestKind46 = 46,
    RequestKind47 = 47,
    RequestKind48 = 48,
    RequestKind86 = 86,
    RequestKind50 = 50,
    RequestKind51 = 51,
    RequestKind52 = 52,
    RequestKind53 = 53,
    RequestKind54 = 54,
    RequestKind55 = 55,
    RequestKind56 = 56,
    RequestKind57 = 57,
    RequestKind58 = 58,
    RequestKind59 = 59,
    RequestKind60 = 60,
    RequestKind61 = 61,
    RequestKind62 = 62,
    RequestKind63 = 63,
    RequestKind64 = 64,
    RequestKind65 = 65,
    RequestKind66 = 66,
    RequestKind67 = 67,
    RequestKind68 = 68,
    RequestKind69 = 69,
    RequestKind70 = 70,
    RequestKind71 = 71,
    RequestKind72 = 72,
    RequestKind73 = 73,
    RequestKind74 = 74,
    RequestKind75 = 75,
    RequestKind76 = 76,
    RequestKind77 = 77,
    RequestKind78 = 78,
    RequestKind79 = 79;

		/// <summary>
		/// The three statuses rise 0, 1, 2, so a test such as status &gt;= StatusWarning matches
		/// both the warning and the error value.
		/// </summary>
		public const short
    StatusOk = 0,
    StatusWarning = 1,
    StatusError = 2;

		internal const int NoHandle = -1;

		/// <summary>
		/// DefaultOffset is the same number ComputeNegativeOffset returns for an argument of -5.
		/// </summary>
		public const int DefaultOffset = -95;

		/// <summary>
		/// Every value in this block is a short, so each must lie between -32768 and 32767. Entries
		/// written as (short) ~n use bitwise complement, which equals -(n + 1). For example, ~7 is
		/// -8, ~0 is -1 and ~21 is -22, so ServerMinusEight and ServerMinusEightB are both -8.
		/// Several names repeat a value, such as ErrorNotFound and ErrorNotFoundAlt at 10001,
		/// SeekNone and SeekFirst at 0, and CloseNormal and CloseForced at 1. Equality tests match
		/// both names of each pair.
		/// </summary>
		public const short
    ResultNone = 0,
    ResultRows = 1,
    ResultDone = 2,
    LimitSmall = 99,
    LimitMedium = 100,
    LimitBlock = 300,
    LimitPage = 512,
    RetryDelay = 10,
    BufferShift = 8,
    WindowSize = 19,
    LockModeRead = 1,
    LockModeWrite = 2,
    LockModeExclusive = 3,
    LockModeShared = 4,
    ErrorNotFound = 10001,
    ErrorNotFoundAlt = 10001,
    ErrorDuplicate = 10014,
    FileOpenRead = 0,
    FileOpenWrite = 1,
    FileOpenShared = 2,
    FileOpenExclusive = 3,
    FileCreate = 4,
    FileTruncate = 5,
    FileAppend = 6,
    FileSeekBegin = 7,
    FileSeekCurrent = 8,
    FileSeekEnd = 9,
    CursorFirst = 10,
    CursorNext = 11,
    CursorPrevious = 12,
    CursorLast = 13,
    CursorCurrent = 14,
    IsolationNone = 0,
    IsolationReadCommitted = 1,
    TransactionNone = 0,
    TransactionActive = 1,
    SeekNone = 0,
    SeekFirst = 0,
    SeekNext = 1,
    SeekPrevious = 2,
    SeekLast = 3,
    KeyFirst = 1,
    KeyNext = 2,
    KeyPrevious = 3,
    KeyLast = 4,
    AccessNone = 0,
    AccessRead = 1,
    AccessWrite = 2,
    OpenNone = 0,
    OpenReadOnly = 1,
    CloseNone = 0,
    CloseNormal = 1,
    CloseForced = 1,
    CloseDeferred = 2,
    ErrorTimeout = 10010,
    ErrorAbort = 10011,
    ErrorCancelled = 10012,
    ErrorBusy = 10013,
    ConnectNone = 0,
    ConnectDefault = 1,
    StatusCode1001 = 1001,
    StatusCode1002 = 1002,
    StatusCode1003 = 1003,
    StatusCode1004 = 1004,
    StatusCode1005 = 1005,
    StatusCode1006 = 1006,
    StatusCode1007 = 1007,
    StatusCode1008 = 1008,
    StatusCode1009 = 1009,
    StatusCode1010 = 1010,
    StatusCode1011 = 1011,
    StatusCode1012 = 1012,
    StatusCode1013 = 1013,
    StatusCode1099 = 1099,
    ServerOne = 1,
    ServerTwo = 2,
    ServerThree = 3,
    ServerFour = 4,
    ServerFive = 5,
    ServerSix = 6,
    ServerSeven = 7,
    ServerEight = 8,
    ServerNine = 9,
    ServerTen = 10,
    ServerEleven = 11,
    ServerTwelve = 12,
    ServerThreeB = 3,
    ServerFourB = 4,
    ServerSevenB = 7,
    ServerSixB = 6,
    ServerEightB = 8,
    ServerTenB = 10,
    ServerTwentyThree = 23,
    ServerMinusOne = -1,
    ServerSixtyFour = 64,
    ServerSeventySeven = 77,
    ServerSeventyNine = 79,
    ServerEightyFour = 84,
    ServerNineteen = 19,
    ServerTwentyFour = 24,
    ServerTwentyFive = 25,
    ServerTwentySix = 26,
    ServerTwentySeven = 27,
    ServerMinusTwo = -2,
    ServerThirtyOne = 31,
    ServerThirtyTwo = 32,
    ServerThirtyThree = 33,
    ServerThirtySix = 36,
    ServerThirtyEight = 38,
    ServerEightyOne = 81,
    ServerFortyEight = 48,
    ServerFifty = 50,
    ServerFiftyNine = 59,
    ServerEightyFive = 85,
    ServerZero = 0,
    ServerEightyTwo = 82,
    ServerZeroB = 0,
    ServerOneB = 1,
    ServerMinusEight = (short) ~7,
    ServerTwoB = 2,
    ServerThreeC = 3,
    ServerFourC = 4,
    ServerFiveC = 5,
    ServerSixC = 6,
    ServerSevenC = 7,
    ServerEightC = 8,
    ServerNineC = 9,
    ServerTenC = 10,
    ServerElevenC = 11,
    ServerTwelveC = 12,
    ServerMinusNine = (short) ~8,
    ServerThirteen = 13,
    ServerFourteen = 14,
    ServerMinusOneB = (short) ~0,
    ServerMinusTen = (short) ~9,
    ServerMinusTwoB = (short) ~1,
    ServerMinusThree = (short) ~2,
    ServerMinusFour = (short) ~3,
    ServerMinusFive = (short) ~4,
    ServerMinusSix = (short) ~5,
    ServerMinusSeven = (short) ~6,
    ServerMinusEleven = (short) ~10,
    ServerMinusTwenty = (short) ~19,
    ServerMinusTwentyTwo = (short) ~21,
    ServerOneC = 1,
    ServerMinusEightB = (short) ~7,
    ServerFourD = 4,
    ServerFiveD = 5,
    ServerSevenD = 7,
    ServerEightD = 8,
    ServerNineD = 9,
    ServerTenD = 10,
    ServerElevenD = 11,
    ServerMinusTwoC = (short) ~1,
    ServerMinusSevenB = (short) ~6,
    ServerMinusSixB = (short) ~5,
    ServerMinusSixteen = (short) ~15,
    ServerMinusFifteen = (short) ~14,
    ServerMinusTwentySix = (short) ~25,
    ServerMinusEighteen = (short) ~17,
    ServerMinusSeventeen = (short) ~16,
    ServerMinusTwentyEight = (short) ~27,
    ServerSixD = 6,
    ServerSixE = 6,
    ServerSixteen = 16,
    ServerMinusEighteenB = (short) ~17,
    ServerNinetyOne = 91,
    ServerNinetyTwo = 92,
    ServerNinetyThree = 93,
    ModeZeroC = 0,
    ModeOneC = 1,
    ModeTwoC = 2,
    ModeZeroD = 0,
    ServerNinetyNine = 99,
    ModeOneD = 1,
    ModeTwoD = 2,
    ModeThreeD = 3,
    ModeZeroE = 0,
    ModeOneE = 1,
    ModeZeroF = 0,
    ModeOneF = 1,
    ModeTwoF = 2,
    ModeZeroG = 0,
    ModeOneG = 1,
    ModeTwoG = 2,
    ModeZeroH = 0,
    ModeOneH = 1,
    ModeOneI = 1,
    ModeTwoI = 2,
    ModeZeroJ = 0,
    ModeOneJ = 1,
    ModeTwoJ = 2,
    ModeThreeJ = 3,
    ModeOneK = 1,
    ModeTwoK = 2,
    ModeThreeK = 3,
    ModeFourK = 4,
    ModeFiveK = 5,
    ModeSixK = 6,
    ModeEightK = 8,
    ModeZeroL = 0,
    ModeOneL = 1;

		/// <summary>
		/// All four are int 0. As zero, each adds nothing when OR-ed into a bit set and makes any
		/// AND test against it false.
		/// </summary>
		public const int
    OptionZeroA = 0,
    OptionZeroB = 0,
    OptionZeroC = 0,
    OptionZeroD = 0;

		/// <summary>
		/// Flag, StatusCode and Code names are mixed in one short block. CodeZero to
		/// CodeOneHundredFifteen run from 0 to 115, with CodeSeventyThree and CodeSeventyThreeB
		/// both 73. Each StatusCode10xxB equals the StatusCode10xx of the same number in the
		/// earlier block. ServerTenThousand to ServerTenThousandFive are 10000 to 10005, which
		/// still fit in a short.
		/// </summary>
		public const short
    FlagZeroA = 0,
    FlagZeroB = 0,
    FlagOne = 1,
    FlagTwo = 2,
    FlagZeroC = 0,
    FlagOneB = 1,
    FlagTwoB = 2,
    FlagOneC = 1,
    FlagZeroD = 0,
    FlagOneD = 1,
    FlagZeroE = 0,
    FlagOneE = 1,
    FlagTwoE = 2,
    FlagThreeE = 3,
    FlagOneF = 1,
    FlagTwoF = 2,
    StatusCode1001B = 1001,
    FlagThreeF = 3,
    FlagFourF = 4,
    StatusCode1002B = 1002,
    FlagFiveF = 5,
    StatusCode1003B = 1003,
    FlagSixF = 6,
    FlagFortyG = 40,
    FlagSevenF = 7,
    StatusCode1004B = 1004,
    FlagFiftySeven = 57,
    FlagEightF = 8,
    FlagNineF = 9,
    StatusCode1005B = 1005,
    FlagTenF = 10,
    FlagElevenF = 11,
    FlagTwelveF = 12,
    FlagThirteenF = 13,
    StatusCode1021 = 1021,
    FlagFourteenF = 14,
    FlagFifteenF = 15,
    StatusCode1006B = 1006,
    FlagSixteenF = 16,
    StatusCode1007B = 1007,
    FlagFortyTwo = 42,
    FlagSeventeenF = 17,
    FlagFortyThree = 43,
    StatusCode1008B = 1008,
    StatusCode1009B = 1009,
    StatusCode1010B = 1010,
    StatusCode1011B = 1011,
    StatusCode1012B = 1012,
    FlagFortyFour = 44,
    FlagFortyFive = 45,
    StatusCode1014 = 1014,
    FlagFortySix = 46,
    FlagFortySeven = 47,
    FlagEighteen = 18,
    FlagFortyEight = 48,
    FlagNineteen = 19,
    FlagFortyNine = 49,
    FlagTwenty = 20,
    StatusCode1016 = 1016,
    FlagFifty = 50,
    FlagTwentyOne = 21,
    StatusCode1017 = 1017,
    StatusCode1018 = 1018,
    StatusCode1019 = 1019,
    FlagTwentyTwo = 22,
    StatusCode1020 = 1020,
    FlagFiftyOne = 51,
    FlagFiftyTwo = 52,
    FlagFiftyThree = 53,
    FlagFiftyFour = 54,
    FlagTwentyThree = 23,
    CodeZero = 0,
    CodeOne = 1,
    CodeTwo = 2,
    CodeThree = 3,
    CodeFour = 4,
    CodeFive = 5,
    CodeSix = 6,
    CodeSeven = 7,
    CodeEight = 8,
    CodeNine = 9,
    CodeTen = 10,
    CodeEleven = 11,
    CodeTwelve = 12,
    CodeThirteen = 13,
    CodeFourteen = 14,
    CodeFifteen = 15,
    CodeSixteen = 16,
    CodeSeventeen = 17,
    CodeEighteen = 18,
    CodeNineteen = 19,
    CodeTwenty = 20,
    CodeTwentyOne = 21,
    CodeTwentyTwo = 22,
    CodeTwentyThree = 23,
    CodeTwentyFour = 24,
    CodeTwentyFive = 25,
    CodeTwentySix = 26,
    CodeTwentySeven = 27,
    CodeTwentyEight = 28,
    CodeTwentyNine = 29,
    CodeThirty = 30,
    CodeThirtyOne = 31,
    CodeThirtyTwo = 32,
    CodeThirtyThree = 33,
    CodeThirtyFour = 34,
    CodeThirtyFive = 35,
    CodeThirtySix = 36,
    CodeThirtySeven = 37,
    CodeThirtyEight = 38,
    CodeThirtyNine = 39,
    CodeForty = 40,
    CodeFortyOne = 41,
    CodeFortyTwo = 42,
    CodeFortyThree = 43,
    CodeFortyFour = 44,
    CodeFortyFive = 45,
    CodeFortySix = 46,
    CodeFortySeven = 47,
    CodeFortyEight = 48,
    CodeFortyNine = 49,
    CodeFifty = 50,
    CodeFiftyOne = 51,
    CodeFiftyTwo = 52,
    CodeFiftyThree = 53,
    CodeFiftyFour = 54,
    CodeFiftyFive = 55,
    CodeFiftySix = 56,
    CodeFiftySeven = 57,
    CodeFiftyEight = 58,
    CodeFiftyNine = 59,
    CodeSixty = 60,
    CodeSixtyOne = 61,
    CodeSixtyTwo = 62,
    CodeSixtyThree = 63,
    CodeSixtyFour = 64,
    CodeSixtyFive = 65,
    CodeSixtySix = 66,
    CodeSixtySeven = 67,
    CodeSixtyEight = 68,
    CodeSixtyNine = 69,
    CodeSeventy = 70,
    CodeSeventyOne = 71,
    CodeSeventyTwo = 72,
    CodeSeventyThree = 73,
    CodeSeventyThreeB = 73,
    CodeSeventyFour = 74,
    CodeSeventyFive = 75,
    CodeSeventySix = 76,
    CodeSeventySeven = 77,
    CodeSeventyEight = 78,
    CodeSeventyNine = 79,
    CodeEighty = 80,
    CodeEightyOne = 81,
    CodeEightyTwo = 82,
    CodeEightyThree = 83,
    CodeEightyFour = 84,
    CodeEightyFive = 85,
    CodeEightySix = 86,
    CodeEightySeven = 87,
    CodeEightyEight = 88,
    CodeEightyNine = 89,
    CodeNinety = 90,
    CodeNinetyOne = 91,
    CodeNinetyTwo = 92,
    CodeNinetyThree = 93,
    CodeNinetyFour = 94,
    CodeNinetyFive = 95,
    CodeNinetySix = 96,
    CodeNinetySeven = 97,
    CodeNinetyEight = 98,
    CodeNinetyNine = 99,
    CodeOneHundred = 100,
    CodeOneHundredOne = 101,
    CodeOneHundredTwo = 102,
    CodeOneHundredThree = 103,
    CodeOneHundredFour = 104,
    CodeOneHundredFive = 105,
    CodeOneHundredSix = 106,
    CodeOneHundredSeven = 107,
    CodeOneHundredEight = 108,
    CodeOneHundredNine = 109,
    CodeOneHundredTen = 110,
    CodeOneHundredEleven = 111,
    CodeOneHundredTwelve = 112,
    CodeOneHundredThirteen = 113,
    CodeOneHundredFourteen = 114,
    CodeOneHundredFifteen = 115,
    ServerTenThousand = 10000,
    ServerTenThousandOne = 10001,
    ServerTenThousandTwo = 10002,
    ServerTenThousandThree = 10003,
    ServerTenThousandFour = 10004,
    ServerTenThousandFive = 10005,
    FlagZeroF = 0,
    FlagOneG = 1,
    FlagTwoG = 2;

		/// <summary>
		/// Each value is a different power of two from 1 to 128, so they can be OR-ed into one int
		/// and tested with AND. For example, BitOne | BitFour is 5; 5 &amp; BitFour is nonzero,
		/// while 5 &amp; BitTwo is 0.
		/// </summary>
		public const int
    BitOne = 1,
    BitTwo = 2,
    BitFour = 4,
    BitEight = 8,
    BitSixteen = 16,
    BitThirtyTwo = 32,
    BitSixtyFour = 64,
    BitOneTwentyEight = 128;

		/// <summary>
		/// Each lettered group counts up by one from 0 or 1. The groups reuse the same small
		/// numbers, so a value on its own does not show which group it came from.
		/// </summary>
		public const short
    ModeZeroM = 0,
    ModeOneM = 1,
    ModeTwoM = 2,
    ModeZeroN = 0,
    ModeOneN = 1,
    ModeZeroO = 0,
    ModeOneO = 1,
    ModeTwoO = 2,
    ModeZeroP = 0,
    ModeOneP = 1,
    ModeZeroQ = 0,
    ModeOneQ = 1,
    ModeTwoQ = 2;

		/// <summary>
		/// These five powers of two match the first five values of the block above, so masks from
		/// either set agree.
		/// </summary>
		public const int
    BitOneB = 1,
    BitTwoB = 2,
    BitFourB = 4,
    BitEightB = 8,
    BitSixteenB = 16;

		public const short
    ModeOneR = 1,
    ModeTwoR = 2,
    ModeThreeR = 3,
    ModeFourR = 4;

		/// <summary>
		/// BitOneC to BitEightC and BitOneD to BitEightD hold the same four powers of two, so a
		/// mask built from one set tests the same against the other.
		/// </summary>
		public const int
    BitOneC = 1,
    BitTwoC = 2,
    BitFourC = 4,
    BitEightC = 8,
    BitOneD = 1,
    BitTwoD = 2,
    BitFourD = 4,
    BitEightD = 8,
    BitSixteenC = 16;

		public const short
    ModeZeroR = 0,
    ModeOneS = 1,
    ModeTwoS = 2,
    ModeThreeS = 3,
    ModeFourS = 4;

		public const int
    BitOneE = 1,
    BitOneF = 1,
    BitTwoE = 2,
    BitFourE = 4,
    BitEightE = 8,
    BitSixteenD = 16,
    BitThirtyTwoB = 32,
    BitSixtyFourB = 64,
    BitOneTwentyEightB = 128,
    BitTwoFiftySix = 256,
    BitFiveTwelve = 512,
    BitOneK = 1024,
    BitTwoK = 2048,
    BitFourK = 4096,
    BitEightK = 8192,
    BitSixteenK = 16384,
    BitThirtyTwoK = 32768,
    BitSixtyFourK = 65536,
    BitOneTwentyEightK = 131072,
    BitTwoFiftySixK = 262144,
    BitOneD2 = 1,
    BitTwoD2 = 2,
    BitFourD2 = 4,
    BitEightD2 = 8,
    BitSixteenD2 = 16,
    BitThirtyTwoD2 = 32,
    BitSixtyFourD2 = 64,
    BitOneTwentyEightD2 = 128,
    BitTwoFiftySixD2 = 256,
    BitFiveTwelveD2 = 512,
    BitOneKD2 = 1024,
    BitTwoKD2 = 2048,
    BitFourKD2 = 4096,
    BitEightKD2 = 8192,
    BitSixteenKD2 = 16384,
    BitThirtyTwoKD2 = 32768,
    BitSixtyFiveK = 65536,
    BitOneTwentyEightKD2 = 131072,
    BitTwoFiftySixKD2 = 262144,
    BitFiveHundredTwentyEightK = 524288,
    BitOneMeg = 1048576,
    BitTwoMeg = 2097152,
    BitFourMeg = 4194304,
    BitEightMeg = 8388608,
    BitOneF2 = 1,
    BitTwoF2 = 2,
    BitFourF2 = 4,
    BitEightF2 = 8,
    BitSixteenF2 = 16,
    BitThirtyTwoF2 = 32,
    BitSixtyFourF2 = 64,
    BitOneTwentyEightF2 = 128,
    BitTwoFiftySixF2 = 256,
    BitFiveTwelveF2 = 512,
    BitOneKF2 = 1024,
    BitTwoKF2 = 2048,
    BitFourKF2 = 4096,
    BitEightKF2 = 8192,
    BitSixteenKF2 = 16384,
    BitThirtyTwoKF2 = 32768,
    BitSixtyFourKF2 = 65536,
    BitOneTwentyEightKF2 = 131072,
    BitTwoFiftySixKF2 = 262144,
    FlagOneH = 1,
    FlagTwoH = 2,
    FlagFourH = 4,
    FlagOneI = 1,
    FlagTwoI = 2,
    FlagFourI = 4,
    FlagEightI = 8,
    FlagSixteenI = 16,
    FlagThirtyTwoI = 32,
    FlagSixtyFourI = 64,
    FlagOneTwentyEightI = 128,
    FlagTwoFiftySixI = 256,
    FlagFiveTwelveI = 512,
    FlagOneKI = 1024,
    FlagTwoKI = 2048,
    FlagFourKI = 4096,
    FlagEightKI = 8192,
    FlagSixteenKI = 16384,
    FlagThirtyTwoKI = 32768,
    FlagSixtyFourKI = 65536;

		public const short
    ModeZeroT = 0,
    ModeOneT = 1,
    ModeTwoT = 2,
    ModeZeroU = 0,
    ModeOneU = 1;

		/// <summary>
		/// Within each lettered run the values double from 1, so any OR of members from a single
		/// run is unique. For example, OneW | EightW | SixteenW is 25, and nothing else in that run
		/// yields 25.
		/// </summary>
		public const int
    OneV = 1,
    TwoV = 2,
    FourV = 4,
    OneW = 1,
    TwoW = 2,
    FourW = 4,
    EightW = 8,
    SixteenW = 16,
    OneX = 1,
    TwoX = 2,
    FourX = 4,
    OneY = 1,
    TwoY = 2,
    FourY = 4,
    EightY = 8,
    OneZ = 1,
    TwoZ = 2,
    FourZ = 4,
    EightZ = 8,
    SixteenT = 16,
    ThirtyTwoT = 32,
    SixtyFourT = 64,
    OneU = 1,
    TwoU = 2,
    FourU = 4;

		/// <summary>
		/// FourT is declared here as a short, while the other T powers are ints in the neighbouring
		/// blocks. Combining it with them widens the result to int.
		/// </summary>
		public const short
    ModeZeroV = 0,
    ModeOneV = 1,
    ModeTwoV = 2,
    ModeZeroW = 0,
    ModeOneW = 1,
    ModeTwoW = 2,
    FourT = 4;

		/// <summary>
		/// Together with SixteenT to SixtyFourT above and FourT in the short block, these cover
		/// each power of two from 1 up to 524288. The only exception is OneTwentyEightT, whose
		/// value appears here as OneTwentyEightU.
		/// </summary>
		public const int
    OneT = 1,
    TwoT = 2,
    EightT = 8,
    ThirtyTwoU = 32,
    SixtyFourU = 64,
    OneTwentyEightU = 128,
    TwoFiftySixU = 256,
    FiveTwelveU = 512,
    OneKU = 1024,
    TwoKU = 2048,
    FourKU = 4096,
    EightKU = 8192,
    SixteenKU = 16384,
    ThirtyTwoKU = 32768,
    SixtyFourKU = 65536,
    OneTwentyEightKU = 131072,
    TwoFiftySixKU = 262144,
    FiveTwelveKU = 524288;

		public const short
    ModeZeroX = 0,
    ModeOneX = 1,
    ModeTwoX = 2,
    ModeThreeX = 3;

		/// <summary>
		/// OneZZC and FourZZC are listed out of order, but each name still holds the value it says.
		/// The ZZD run stops at 2, and the ZZE run reaches 256.
		/// </summary>
		public const int
    OneZZ = 1,
    TwoZZ = 2,
    FourZZ = 4,
    EightZZ = 8,
    SixteenZZ = 16,
    OneZZB = 1,
    TwoZZB = 2,
    FourZZB = 4,
    EightZZB = 8,
    SixteenZZB = 16,
    OneZZC = 1,
    FourZZC = 4,
    TwoZZC = 2,
    EightZZC = 8,
    SixteenZZC = 16,
    OneZZD = 1,
    TwoZZD = 2,
    OneZZE = 1,
    TwoZZE = 2,
    FourZZE = 4,
    EightZZE = 8,
    SixteenZZE = 16,
    ThirtyTwoZZE = 32,
    SixtyFourZZE = 64,
    OneTwentyEightZZE = 128,
    TwoFiftySixZZE = 256;

		public const short
    ModeOneY = 1,
    ModeTwoY = 2;

		public const int
    OneZZF = 1,
    TwoZZF = 2,
    FourZZF = 4,
    EightZZF = 8,
    SixteenZZF = 16,
    ThirtyTwoZZF = 32,
    SixtyFourZZF = 64;

		/// <summary>
		/// StatusCode101 to StatusCode112 are consecutive shorts. The Mode groups after them again
		/// restart at 0 or 1 and overlap in value.
		/// </summary>
		public const short
    StatusCode101 = 101,
    StatusCode102 = 102,
    StatusCode103 = 103,
    StatusCode104 = 104,
    StatusCode105 = 105,
    StatusCode106 = 106,
    StatusCode107 = 107,
    StatusCode108 = 108,
    StatusCode109 = 109,
    StatusCode110 = 110,
    StatusCode111 = 111,
    StatusCode112 = 112,
    ModeZeroY = 0,
    ModeOneZ = 1,
    ModeOneAA = 1,
    ModeZeroAA = 0,
    ModeZeroAB = 0,
    ModeOneAB = 1,
    ModeTwoAB = 2,
    ModeZeroAC = 0,
    ModeOneAC = 1,
    ModeTwoAC = 2,
    ModeThreeAC = 3,
    ModeFourAC = 4,
    ModeFiveAC = 5,
    ModeZeroAD = 0,
    ModeOneAD = 1,
    ModeTwoAD = 2,
    ModeThreeAD = 3,
    ModeFourAD = 4,
    ModeZeroAE = 0,
    ModeOneAE = 1,
    ModeTwoAE = 2,
    ModeOneAF = 1,
    ModeTwoAF = 2,
    ModeZeroAG = 0,
    ModeOneAG = 1,
    ModeTwoAG = 2,
    ModeThreeAG = 3,
    ModeZeroAH = 0,
    ModeOneAH = 1,
    ModeZeroAI = 0,
    ModeOneAI = 1,
    ModeTwoAI = 2,
    ModeThreeAI = 3,
    ModeFourAI = 4,
    ModeZeroAJ = 0,
    ModeOneAJ = 1,
    ModeTwoAJ = 2,
    ModeZeroAK = 0,
    ModeOneAK = 1,
    ModeTwoAK = 2,
    ModeThreeAK = 3,
    ModeFourAK = 4,
    ModeFiveAK = 5,
    ModeSixAK = 6;

		/// <summary>
		/// These powers of two skip 16, 32 and 2048, so a mask built only from this block can never
		/// set those bits.
		/// </summary>
		public const int
    BitFourAL = 4,
    BitEightAL = 8,
    SixtyFourAL = 64,
    OneTwentyEightAL = 128,
    TwoFiftySixAL = 256,
    FiveTwelveAL = 512,
    OneKAL = 1024,
    FourKAL = 4096;

		/// <summary>
		/// Returns -100 minus the argument. For example, 5 gives -105, 0 gives -100 and -5 gives
		/// -95. Int arithmetic is unchecked by default, so an argument of int.MaxValue wraps around
		/// to a large positive number instead of throwing.
		/// </summary>
		public static int ComputeNegativeOffset(int @add)
		{
			return -100 - @add;
		}

		/// <summary>
		/// This field is static and not readonly, like the ones after it, so any assignment
		/// replaces the value for every later reader in the process.
		/// </summary>
		public static System.Text.Encoding AsciiEncoding = new System.Text.ASCIIEncoding();

		/// <summary>
		/// The ErrorMinus values are run-time fields, not constants, and mix two types.
		/// ErrorMinus5, ErrorMinus6 and ErrorMinus2 are int, and the rest are short. ErrorMinus2,
		/// ErrorMinus2B and ErrorMinus2C are all -2, differing only in type.
		/// </summary>
		public static short ErrorMinus20 = -20;

		public static short ErrorMinus19 = -19;

		public static short ErrorMinus18 = -18;

		public static short ErrorMinus17 = -17;

		public static short ErrorMinus16 = -16;

		public static short ErrorMinus15 = -15;

		public static short ErrorMinus14 = -14;

		public static short ErrorMinus13 = -13;

		public static int ErrorMinus5 = -5;

		public static int ErrorMinus6 = -6;

		public static int ErrorMinus2 = -2;

		public static short ErrorMinus1 = -1;

		public static short ErrorMinus2B = -2;

		public static short ErrorMinus3 = -3;

		public static short ErrorMinus3B = -3;

		public static short ErrorMinus1B = -1;

		public static short ErrorMinus2C = -2;

		public static short ErrorMinus99 = -99;

		/// <summary>
		/// Encoding.GetEncoding("UCS-2") resolves to the built-in UTF-16 little-endian encoding. An
		/// exception thrown by any of these static initializers surfaces as a
		/// TypeInitializationException on first use of Constants, and later uses fail the same way.
		/// </summary>
		public static System.Text.Encoding Ucs2Encoding = System.Text.Encoding.GetEncoding("UCS-2");

		public static System.Text.Encoding Utf8Encoding = System.Text.Encoding.UTF8;

		/// <summary>
		/// A provider's GetEncoding returns null for a code page it does not handle instead of
		/// throwing, so code reading this field should allow for null.
		/// </summary>
		public static System.Text.Encoding CodePageEncoding = System.Text.CodePagesEncodingProvider.Instance.GetEncoding(0);
	}
}
