/*
 * Callback base for tree walks; Visit receives each node with its depth.
 */
namespace MiviTra.Parser
{
	internal abstract class NodeVisitor
	{
		internal const string NodeVisitorRevision = "$Revision$";

		internal abstract bool Visit(ParseNode node, int depth);
	}
}
