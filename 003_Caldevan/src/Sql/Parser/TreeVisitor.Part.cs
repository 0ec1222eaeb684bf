namespace MiviTra.Parser
{
	internal partial class TreeVisitor
	{
		/// <summary>
		/// Iterative pre-order walk: a node is seen before its children. The start node is at
		/// depth 0 and its own siblings are not visited. It always returns false; it ends on the
		/// visitor's request or after climbing back to the start node.
		/// </summary>
		internal bool Traverse(ParseNode node)
		{
			if (node == null)
			{
				return false;
			}
			Depth = 0;
			do
			{
				// Go down the first children as far as they reach.
				stopped = false;
				do
				{
					if (!VisitNode(node, Depth))
					{
						return false;
					}
					if (node.GetFirstChild() == null)
					{
						stopped = true;
					}
					else
					{
						node = node.GetFirstChild();
						++Depth;
					}
				} while (!stopped);

				// Climb up as far as needed to find the next sibling.
				while (node.GetNextSibling() == null && Depth != 0)
				{
					node = node.GetParent();
					--Depth;
				}
				node = node.GetNextSibling();
			} while (Depth != 0);
			return false;
		}

		/// <summary>
		/// Pre-order walk of the subtree under node, node included.
		/// </summary>
		internal bool WalkSubtree(ParseNode node)
		{
			return Traverse(node);
		}
	}
}
