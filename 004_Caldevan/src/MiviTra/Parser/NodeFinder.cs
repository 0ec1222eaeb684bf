namespace MiviTra.Parser 
{
	internal class NodeFinder : NodeCollector 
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

		/// <summary>
		/// Resets the walk state so one finder can walk several trees.
		/// </summary>
		internal void FindText( r tree, string value ) 
		{
			this.text = value;
			u walker = new u();
			this.current = -1;
			this.count = 0;
			this.last = -1;
			walker.a( this );
			walker.a( tree );
		}

		/// <summary>
		/// Resets count before walking, so reusing a finder gives a fresh total.
		/// </summary>
		internal int CountNodes( r tree ) 
		{
			u walker = new u();
			this.current = -1;
			this.count = 0;
			this.last = -1;
			walker.a( this );
			walker.a( tree );
			return this.count;
		}
	}
}
