namespace MiviTra.Parser 
{
	/// <summary>
	/// Search class
	/// </summary>
	internal class NodeLocator : v 
	{
		/// <summary>
		/// Versioning revision control for the local repository. 
		/// </summary>
		internal const string NodeLocatorRevision = "$Revision$";
		
		private r target;

		private bool found;

		internal bool ContainsNode( r tree, r node ) 
		{
			u walker = new u();
			this.target = node;
			this.found = false;
			walker.a( this );
			walker.a( tree );
			
			return this.found;
		}

		/// <summary>
		/// The match is by reference, and the walk stops at the first hit.
		/// </summary>
		internal override bool Visit( r node, int level ) 
		{
			bool goOn = true;
			if( (object) node == (object) this.target ) 
			{
				this.found = true;
				goOn = false;
			}
			return goOn;
		}
	}
}
