/*
 * Holds the state for walking a parse tree with this object as the visitor. ReplaceColumn and
 * CountColumn both reset current, count and level before handing the tree to a TreeVisitor, and
 * ReplaceColumn also stores the replacement text first. CountColumn returns count as it stands
 * after the walk.
 */
namespace Sql.Parser
{
	/// <summary>
	/// Counts and replaces the entries of a list in a parse tree.
	/// </summary>
	internal class ColumnReplacer : KindFilterVisitor
	{
		internal const string RevisionTag2 = "$Revision$";

		private int level;
		private int count;
		private int current;
		private string replacement;

		internal ColumnReplacer(TokenType sqlsyn) : base(sqlsyn)
		{
		}

		internal void ReplaceColumn(ParseNode qstmt, string src)
		{
			TreeVisitor analyzer = new TreeVisitor();

			this.replacement = src;
			this.current = -1;
			this.count = 0;
			this.level = -1;
			analyzer.SetVisitor(this);
			analyzer.WalkSubtree(qstmt);
		}

		internal int CountColumn(ParseNode qstmt)
		{
			TreeVisitor analyzer = new TreeVisitor();

			this.current = -1;
			this.count = 0;
			this.level = -1;
			analyzer.SetVisitor(this);
			analyzer.WalkSubtree(qstmt);

			return this.count;
		}
	}
}
