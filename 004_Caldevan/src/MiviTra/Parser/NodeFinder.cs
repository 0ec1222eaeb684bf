/*
 * Walks a tree either to search for a given text or to count nodes. Both entry points reset the
 * same three counters before walking, so one instance can be reused across calls. It inherits the
 * kind-filtered pair list from NodeCollector.
 */
namespace MiviTra.Parser 
{
	internal partial class NodeFinder : NodeCollector 
	{
		/// <summary>
		/// Versioning revision control for the local repository. 
		/// </summary>
		internal const string NodeFinderRevision = "$Revision$";
		
		private int count;

		private int current;

		private int last;
		
		private string text;

		internal NodeFinder( TokenKind kind ) : base( kind ) 
		{
		}

		internal void FindText( ParseNode tree, string value ) 
		{
			// The text is stored before the walk, so the visitor can read it during the walk.
			this.text = value;
			TreeVisitor walker = new TreeVisitor();
			this.current = -1;
			this.count = 0;
			this.last = -1;
			walker.SetVisitor( this );
			walker.WalkSubtree( tree );
		}

		internal int CountNodes( ParseNode tree ) 
		{
			TreeVisitor walker = new TreeVisitor();
			this.current = -1;
			this.count = 0;
			this.last = -1;
			walker.SetVisitor( this );
			walker.WalkSubtree( tree );
			return this.count;
		}
	}
}
