/*
 * Counts nodes of a tree during one walk, resetting its counters first and reading the pairs list
 * it inherits from NodeCollector.
 */
namespace MiviTra.Parser 
{
	internal partial class NodeCounter : NodeCollector 
	{
		/// <summary>
		/// Versioning revision control for the local repository. 
		/// </summary>
		internal const string NodeCounterRevision = "$Revision$";
		
		private int lastKind;

		private int count;

		internal NodeCounter( TokenKind kind ) : base( kind ) 
		{
			
		}

		internal int Count( ParseNode tree ) 
		{
			TreeVisitor walker = new TreeVisitor();
			this.lastKind = -1;
			this.count = 0;
			
			walker.SetVisitor( this );
			walker.WalkSubtree( tree );
			
			// A count of exactly one with no recorded pairs is reported as zero.
			if( this.count == 1 && pairs.Count == 0 ) 
			{
				this.count = 0;
			}
			
			return this.count;
		}
	}
}
