namespace MiviTra.Parser
{
	internal partial class NodeKindFinder
	{
		/// <summary>
		/// Keeps the first node of SearchKind in pre-order and stops the walk there.
		/// </summary>
		internal override bool Visit(ParseNode node, int depth)
		{
			bool proceed = true;
			if (node.Kind == SearchKind)
			{
				proceed = false;
				FoundNode = node;
			}
			return proceed;
		}
	}
}
