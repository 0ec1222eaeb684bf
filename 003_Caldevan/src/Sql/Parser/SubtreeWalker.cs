/*
 * Walks a node's descendants depth-first, visiting each child after its own subtree.
 */
namespace MiviTra.Parser
{
	internal class SubtreeWalker : TraversalBase
	{
		internal const string SubtreeWalkerRevision = "$Revision$";
		internal SubtreeWalker()
		{
		}
		
		/// <summary>
		/// The given node itself is not visited. Starting from Depth -1, its children are visited
		/// at depth 0 and its grandchildren at 1; the loop stops once VisitNode returns false.
		/// </summary>
		internal bool WalkSubtree(ParseNode node)
		{
			bool proceed = true;
			++Depth;
			if (node != null)
			{
				if (proceed)
				{
					node = node.GetFirstChild();
					for (; node != null & proceed; node = node.GetNextSibling())
					{
						proceed = WalkSubtree(node);
						proceed = VisitNode(node, Depth);
					}
				}
			}
			--Depth;
			return proceed;
		}
	}
}
