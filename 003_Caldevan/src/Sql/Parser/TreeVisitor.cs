namespace MiviTra.Parser
{
	/// <summary>
	///  Traverse a parse tree.
	/// </summary>
	internal partial class TreeVisitor : TraversalBase
	{
		internal const string TreeVisitorRevision = "$Revision$";
		private bool stopped;
		public TreeVisitor()
		{
		}
	}
}
