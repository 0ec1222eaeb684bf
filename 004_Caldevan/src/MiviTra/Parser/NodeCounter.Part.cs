namespace MiviTra.Parser 
{
	internal partial class NodeCounter 
	{
		/// <summary>
		/// The list is the given 1014 node's children, or else the content of the first
		/// parenthesized group in the tree. lastKind holds the level of its entries.
		/// </summary>
		internal override bool Visit( ParseNode node, int level ) 
		{
			if( this.lastKind == -1 ) 
			{
				if( level == 0 && node.Kind == 1014 ) 
				{
					this.lastKind = 1;
				}
				else if( IsOpenParenthesis( node ) ) 
				{
					this.lastKind = level + 1;
				}
				else 
				{
					return true;
				}
				StartEntries( this.lastKind );
				this.count = entryCount;
				return true;
			}
			bool goOn = RecordEntryNode( node, level );
			this.count = entryCount;
			return goOn;
		}
	}
}
