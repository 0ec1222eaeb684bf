/*
 * ParserBase subclass that calls the overridable Initialize hook during construction and can
 * render a node as text, giving null when rendering throws.
 */
namespace Core.Common {
	using System;
	internal class GuardedParser : ParserBase {
		internal const string RevisionTag = "$Revision$";

		internal MiviTra.Parser.ParseNode OwnContext;

		internal virtual void Initialize() {}

		internal GuardedParser(MiviTra.Parser.ParseNode ba) : base(ba) {
			this.Initialize();
		}

		private string TryTokenize(MiviTra.Parser.ParseNode ba) {
			try {
				return this.Tokenizer.GenerateTextMode(ba, false);
			} catch (System.Exception) {
				return null;
			}
		}

	}

}
