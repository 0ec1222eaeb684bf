/*
 * Shared state for tree walkers: the visitor to call and the current depth, which starts at -1.
 */
namespace MiviTra.Parser
{
	internal partial class TraversalBase
	{
		internal const string TraversalBaseRevision = "$Revision$";
		private NodeVisitor visitor;
		internal  void  SetVisitor(NodeVisitor nodeVisitor)
		{
			this.visitor = nodeVisitor;
		}
		protected int Depth = -1;
		internal TraversalBase()
		{
		}
	}
}
