using System.Collections;

namespace MiviTra.Parser
{
	internal partial class TokenClassifier
	{
		/// <summary>
		/// Texts of the parameter marker nodes of the dialect's kind, in statement order.
		/// </summary>
		internal ArrayList CollectNames(ParseNode tree)
		{
			TreeVisitor walker = new TreeVisitor();
			items = new ArrayList();
			walker.SetVisitor(this);
			walker.WalkSubtree(tree);
			return items;
		}

		internal override bool Visit(ParseNode node, int depth)
		{
			if (node.Kind == kind)
			{
				items.Add(node.Text);
			}
			return true;
		}
	}
}
