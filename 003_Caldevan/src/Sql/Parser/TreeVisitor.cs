namespace Sql.Parser
{
	/// <summary>
	///  Traverse a parse tree.
	/// </summary>
	internal class TreeVisitor : TraversalBase
	{
		internal const string TreeVisitorRevision = "$Revision$";
		private bool stopped;
		public TreeVisitor()
		{
		}
	}
}
