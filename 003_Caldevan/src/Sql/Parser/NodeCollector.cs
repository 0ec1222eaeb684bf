/*
 * Walks a tree to gather parameter nodes into a list, which Collect returns; the constructor fixes
 * the node kind from the syntax.
 */
namespace Sql.Parser
{
	using System.Collections;

	/// <summary>
	/// Collects the parameter nodes of a statement.
	/// </summary>
	internal sealed class NodeCollector : NodeVisitor
	{
		internal const string RevisionTag = "$Revision$" ;

		private int kind;
		private ArrayList nodes;

		internal NodeCollector(TokenType sqlsyn)
		{
			// At-marker syntax is tested first, so Keyword syntax, which passes both tests, gets
			// 1049; syntaxes passing neither test get 1018.
			if (SqlStatement.UsesAtMarkers(sqlsyn))
				this.kind = 1049;
			else if (SqlStatement.UsesColonMarkers(sqlsyn))
				this.kind = 1050;
			else
				this.kind = 1018;
			this.nodes = new ArrayList();
		}

		internal ArrayList Collect(ParseNode qstmt)
		{
			TreeVisitor analyzer = new TreeVisitor();
			analyzer.SetVisitor(this);
			analyzer.WalkSubtree(qstmt);
			return nodes;
		}
	}
}
