/*
 * Walks a parse tree with this object as the visitor to gather token texts. Callers then read the
 * texts by count and position, as SqlStatement.GetTableName does for select statements.
 */
namespace MiviTra.Parser 
{
	internal partial class ArgumentCollector : NodeVisitor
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
		
		internal void Collect( ParseNode tree ) 
		{
			TreeVisitor walker = new TreeVisitor();
			// Resets the position before each walk, so repeated Collect calls start again from
			// zero.
			this.index = 0;
			walker.SetVisitor( this );
			walker.WalkSubtree( tree );
		}

		/// <summary>
		/// Reports 0 while no item list exists, so callers can test the count before calling
		/// GetItem.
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
