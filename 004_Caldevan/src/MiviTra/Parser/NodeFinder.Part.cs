namespace MiviTra.Parser 
{
	internal partial class NodeFinder 
	{
		/// <summary>
		/// Works on a list: the given 1014 node itself (such as the SET list of an update), or else
		/// the select list (the 1014 node of the first query specification). With a text
		/// set, the whole list is replaced by that text; otherwise its columns are recorded and
		/// counted. last holds the level of the columns.
		/// </summary>
		internal override bool Visit( ParseNode node, int level ) 
		{
			if( this.last == -1 ) 
			{
				if( node.Kind == 1014 && (level == 0 || (node.GetParent() != null && node.GetParent().Kind == 1022)) ) 
				{
					if( this.text != null ) 
					{
						ParseNode replacement = new ParseNode( 1016, this.text );
						replacement.AddChild( new ParseNode( 1020, " " ) );
						node.ClearChildren();
						node.AddChild( replacement );
						return false;
					}
					this.last = level + 1;
					StartEntries( this.last );
					this.count = entryCount;
					this.current = 0;
				}
				return true;
			}
			bool goOn = RecordEntryNode( node, level );
			this.count = entryCount;
			this.current = entryCount - 1;
			return goOn;
		}
	}
}
