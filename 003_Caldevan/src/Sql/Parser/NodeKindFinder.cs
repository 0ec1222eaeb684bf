/*
 * Searches a subtree for a node of a given kind, using this object as the TreeVisitor's visitor.
 */
namespace MiviTra.Parser
{
	internal partial class NodeKindFinder : NodeVisitor
	{
		internal const string NodeFinderRevision = "$Revision$";
		internal ParseNode FoundNode;
		internal int SearchKind;
		internal ParseNode FindNode(ParseNode node, int kind)
		{
			TreeVisitor walker = new TreeVisitor();
			// Reset before each walk, so the result is null unless Visit stores a node during this
			// walk.
			FoundNode = null;
			SearchKind = kind;
			walker.SetVisitor(this);
			walker.Traverse(node);
			return FoundNode;
		}
	}
}
