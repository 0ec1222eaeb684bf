namespace MiviTra.Parser 
{
	internal class NodeCounter : NodeCollector 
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

		internal int Count( r tree ) 
		{
			u walker = new u();
			this.lastKind = -1;
			this.count = 0;
			
			walker.a( this );
			walker.a( tree );
			
			// A count of 1 with no recorded pairs is treated as nothing found.
			if( this.count == 1 && pairs.Count == 0 ) 
			{
				this.count = 0;
			}
			
			return this.count;
		}
	}
}
