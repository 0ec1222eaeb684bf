/*
 * Reports whether a given node instance occurs inside a tree, by walking the tree with this
 * visitor and recording a match.
 */
namespace MiviTra.Parser 
{
	/// <summary>
	/// Search class
	/// </summary>
	internal class NodeLocator : NodeVisitor
	{
		/// <summary>
		/// Versioning revision control for the local repository. 
		/// </summary>
		internal const string NodeLocatorRevision = "$Revision$";
		
		private ParseNode target;

		private bool found;

		internal bool ContainsNode( ParseNode tree, ParseNode node ) 
		{
			TreeVisitor walker = new TreeVisitor();
			this.target = node;
			this.found = false;
			walker.SetVisitor( this );
			walker.WalkSubtree( tree );
			
			return this.found;
		}

		internal override bool Visit( ParseNode node, int level ) 
		{
			bool goOn = true;
			// The casts to object force a reference comparison. Any equality operator ParseNode
			// defines is therefore bypassed, and only the very same instance matches.
			if( (object) node == (object) this.target ) 
			{
				this.found = true;
				// Once the target is seen, Visit returns false to the walker.
				goOn = false;
			}
			return goOn;
		}
	}
}
