namespace Core.Common {
	/// <summary>
	/// Common base for the parsers. Each instance gets its own new tokenizer and keeps the
	/// ParseContext it was given.
	/// </summary>
	internal class ParserBase {
		internal MiviTra.Parser.SqlTokenizer Tokenizer;

		internal MiviTra.Parser.ParseContext Context;

		internal const string RevisionTag = "$Revision$";

		internal const int ParseState1 = 8193;

		internal const int ParseState2 = 8194;

		internal const int ParseState3 = 8196;

		internal const int ParseState4 = 8200;

		internal const int ParseState5 = 8208;

		internal const int ParseState6 = 8209;

		internal const int ParseState7 = 8210;

		internal const int ParseState8 = 8212;

		internal const int ParseState9 = 8214;

		internal ParserBase(MiviTra.Parser.ParseContext ba) {
			this.Context = ba;
			this.Tokenizer = new MiviTra.Parser.SqlTokenizer();
		}
	}
}
