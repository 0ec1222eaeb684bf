/*
 * ParserBase subclass that adds nothing: construction only stores the node and creates a
 * tokenizer.
 */
namespace Core.Common {
	internal class SchemaParser : ParserBase {
		internal const string RevisionTag = "$Revision$";

		internal SchemaParser(MiviTra.Parser.ParseNode ba) : base(ba) {
		}

	}
}
