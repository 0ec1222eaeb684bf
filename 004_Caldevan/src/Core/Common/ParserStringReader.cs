using System;
using System.Text;
using MiviTra.Parser;

namespace Core.Common {
	/// <summary> Reads text from positions of the underlying parser. </summary>
	class ParserStringReader : GuardedParser {
		internal const string RevisionTag2 = "$Revision$";

		ParseNode mark;

		internal ParserStringReader(ParseNode context) : base(context) {}

		/// <summary> The text at the marked position. </summary>
		internal string Text {
			get {
				return Tokenizer.GenerateTextMode(mark, false);
			}
		}

		/// <summary> The text at a position relative to the current context, or null if it can't be read. </summary>
		internal StringBuilder TextBuilder {
			get {
				ParseNode context = Context.GetFirstChild();
				// Which state the parser is in sets how far the context is moved before its text
				// is read.
				if (State == ParserBase.ParseState6) {
					context = context.GetNextSibling();
					context = context.GetNextSibling();
				} else {
					context = context.GetNextSibling();
					context = context.GetNextSibling();
					context = context.GetNextSibling();
					context = context.GetNextSibling();
				}
				// Any failure to read the text yields null rather than an exception.
				try {
					return new StringBuilder(Tokenizer.GenerateTextMode(context, false));
				}
				catch (Exception) {
					return null;
				}
			}
		}

		internal override void Initialize() {
			// In ParseState7 the position passed first is kept as the mark that Text reads from.
			OwnContext = Context.GetFirstChild();
			if (State == ParserBase.ParseState7) {
				mark = OwnContext = OwnContext.GetNextSibling();
				OwnContext = OwnContext.GetNextSibling();
			}
			OwnContext = OwnContext.GetNextSibling();
			OwnContext = OwnContext.GetNextSibling();
			OwnContext = OwnContext.GetNextSibling();
			OwnContext = OwnContext.GetFirstChild();
		}
	}
}
