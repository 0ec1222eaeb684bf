namespace Sql.Parser
{
	/// <summary>
	/// Counts the entries of a list in a parse tree.
	/// </summary>
	internal class NodeCounter : KindFilterVisitor
	{
		internal const string RevisionTag3 = "$Revision$" ;

		int column;
		int count;

		internal NodeCounter(TokenType sqlsyn) : base(sqlsyn)
		{
		}

		internal int CountNodes(ParseNode commonQspec)
		{
			TreeVisitor analyzer = new TreeVisitor();

			column = -1;
			count = 0;
			analyzer.SetVisitor(this);
			analyzer.WalkSubtree(commonQspec);

			// A single counted entry with no recorded nodes is reported as an empty list, so the
			// result is 0.
			if (this.count == 1 && this.nodes.Count == 0) 
				this.count = 0;

			return this.count;
		}
	}
}
