/*
 * Parser over a ParseNode that adds one check: whether a word equals ROWSETSIZE, with case ignored
 * under the current culture.
 */
namespace Core.Common {
	internal class RowSetParser : ParserBase {
		internal const string RevisionTag = "$Revision$";

		internal RowSetParser(MiviTra.Parser.ParseNode ba) : base(ba) {
		}

		internal static bool IsRowSetSizeKeyword(string ba) {
			if (0 == string.Compare(ba, "ROWSETSIZE", true)) {
				return true;
			}
			return false;
		}
	}
}
