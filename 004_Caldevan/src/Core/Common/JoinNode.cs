namespace Core.Common {
	/// <summary>
	/// Outer join escape ({oj ...}) handed to QueryBuilder.RenderJoin; Context is its parse node.
	/// </summary>
	internal class JoinNode : ParserBase {
		internal const string RevisionTag = "$Revision$";

		internal JoinNode(MiviTra.Parser.ParseNode ba) : base(ba) {
		}
	}
}
