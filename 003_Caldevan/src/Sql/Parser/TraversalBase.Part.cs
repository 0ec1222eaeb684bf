namespace MiviTra.Parser
{
	internal partial class TraversalBase
	{
		/// <summary>
		/// Hands the node to the visitor; false from the visitor asks the walk to stop. Without a
		/// visitor the walk goes on.
		/// </summary>
		internal bool VisitNode(ParseNode node, int depth)
		{
			bool proceed = true;
			if (visitor != null)
			{
				proceed = visitor.Visit(node, depth);
			}
			return proceed;
		}
	}
}
