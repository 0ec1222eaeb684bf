using System.Collections;

namespace MiviTra.Parser 
{
	/// <summary>
	/// Entries of a comma-separated list. The entries lie at entryLevel; a comma at that level
	/// starts the next entry and is not recorded, nor is anything under it. Every node with text
	/// inside an entry is recorded as a pair (entry index, node).
	/// </summary>
	internal partial class NodeCollector 
	{
		protected int entryLevel = -1;

		protected int entryCount;

		private int skipLevel = -1;

		protected void StartEntries( int level ) 
		{
			entryLevel = level;
			entryCount = 1;
			skipLevel = -1;
			pairs.Clear();
		}

		/// <summary>
		/// Records the node in the current entry. Returns false once the walk has left the list.
		/// </summary>
		protected bool RecordEntryNode( ParseNode node, int level ) 
		{
			if( level < entryLevel ) 
			{
				return false;
			}
			if( skipLevel != -1 ) 
			{
				if( level > skipLevel ) 
				{
					return true;
				}
				skipLevel = -1;
			}
			if( level == entryLevel && node.Kind == 1019 && node.Text != null && node.Text.Trim() == "," ) 
			{
				entryCount++;
				skipLevel = level;
				return true;
			}
			if( node.Text != null ) 
			{
				pairs.Add( entryCount - 1 );
				pairs.Add( node );
			}
			return true;
		}

		/// <summary>
		/// True for the opening parenthesis of a parenthesized group (1007).
		/// </summary>
		protected static bool IsOpenParenthesis( ParseNode node ) 
		{
			return node.Kind == 1016 && node.Text != null && node.Text.Trim() == "(" &&
				node.GetParent() != null && node.GetParent().Kind == 1007;
		}

		/// <summary>
		/// Texts of the nodes of entry index, or null when it has none.
		/// </summary>
		internal System.Collections.ArrayList GetGroup( int index ) 
		{
			System.Collections.ArrayList nodes = this.GetNodesByKind( index );
			if( nodes == null ) 
			{
				return null;
			}
			System.Collections.ArrayList texts = new System.Collections.ArrayList( nodes.Count );
			foreach( ParseNode node in nodes ) 
			{
				texts.Add( node.Text );
			}
			return texts;
		}

		/// <summary>
		/// Replaces the text of entry index: its first node takes text, the others are emptied.
		/// </summary>
		internal void SetGroup( int index, string text ) 
		{
			System.Collections.ArrayList nodes = this.GetNodesByKind( index );
			if( nodes == null ) 
			{
				return;
			}
			for( int position = 0; position < nodes.Count; position++ ) 
			{
				((ParseNode) nodes[ position ]).Text = (position == 0) ? text : null;
			}
		}
	}
}
