/*
 * Reports whether a given node is reachable from a root: ContainsNode stores the target, clears
 * found and walks the tree, and Visit sets found when it meets the target.
 */
namespace Sql.Parser
{
	/// <summary>
	/// Checks whether a node occurs in a tree.
	/// </summary>
	internal class NodeFinder : NodeVisitor
	{
		internal const string RevisionTag = "$Revision$";

		private ParseNode beginNode;
		private bool found;

		internal bool ContainsNode(ParseNode qstmt, ParseNode beginNode)
		{
			TreeVisitor analyzer = new TreeVisitor();

			this.beginNode = beginNode;
			this.found = false;
			analyzer.SetVisitor(this);
			analyzer.WalkSubtree(qstmt);
			return this.found;
		}

		internal override bool Visit(ParseNode qstmt, int token)
		{
			bool returnValue = true;
			// Nodes are compared with ==; on a match Visit returns false instead of true.
			if (qstmt == this.beginNode)
			{
				this.found = true;
				returnValue = false;
			}
			return returnValue;
		}
	}
}
