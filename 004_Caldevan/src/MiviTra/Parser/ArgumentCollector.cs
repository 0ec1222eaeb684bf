namespace MiviTra.Parser 
{
	internal class ArgumentCollector : v 
	{
		/// <summary>
		/// Versioning revision control for the local repository. 
		/// </summary>
		internal const string ArgumentCollectorRevision = "$Revision$";
		
		private int index;
		
		/// <summary>
		/// Collected token texts.
		/// </summary>
		private System.Collections.ArrayList items;
		
		/// <summary>
		/// Resets the index so the same collector can walk another tree.
		/// </summary>
		internal void Collect( r tree ) 
		{
			u walker = new u();
			this.index = 0;
			walker.a( this );
			walker.a( tree );
		}

		/// <summary>
		/// Returns 0 when nothing has been collected yet.
		/// </summary>
		internal int GetCount() 
		{
			int count = 0;
			if( this.items != null ) 
			{
				count = this.items.Count;
			}
			return count;
		}

		internal string GetItem( int position ) 
		{
			return (string) this.items[ position ];
		}
	}
}
