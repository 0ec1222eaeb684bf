namespace Core.Common {
	/// <summary>
	/// Common base for the parsers. Each instance gets its own new tokenizer and keeps the
	/// ParseNode it was given.
	/// </summary>
	internal class ParserBase {
		internal MiviTra.Parser.SqlTextGenerator Tokenizer;

		internal MiviTra.Parser.ParseNode Context;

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

		/// <summary>
		/// Kind of the escape node being read: one of the ParseState constants.
		/// </summary>
		internal int State {
			get { return this.Context.Kind; }
		}

		internal ParserBase(MiviTra.Parser.ParseNode context) {
			this.Context = context;
			this.Tokenizer = new MiviTra.Parser.SqlTextGenerator();
		}
	}
}
