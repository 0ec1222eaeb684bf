/*
 * Keeps a flat list of pairs, each an int kind followed by its ParseNode, and filters it by kind.
 * NodeCounter and NodeFinder extend it and walk a tree with it as the visitor.
 */
using System.Collections;

namespace MiviTra.Parser 
{
	internal partial class NodeCollector : NodeVisitor
	{
		/// <summary>
		/// Versioning revision control for the local repository. 
		/// </summary>
		internal const string NodeCollectorRevision = "$Revision$";
		protected System.Collections.ArrayList pairs;
		private TokenKind dialect;

		internal NodeCollector( TokenKind kind ) 
		{
			this.dialect = kind;
			pairs    = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Reads the list two entries at a time. For example, [3, A, 5, B, 3, C] with wanted 3
		/// gives [A, C]. When nothing matches it returns null, not an empty list.
		/// </summary>
		internal System.Collections.ArrayList GetNodesByKind( int wanted ) 
		{
			System.Collections.ArrayList result = null;
			int count = pairs.Count;

			result = new System.Collections.ArrayList();
			{
				ParseNode node;
				int position = 0;
				for( ; position < count; position++ ) 
				{
					int kind = (int) pairs[ position ];
					// The extra increment, together with the loop's own step, moves to the next
					// pair, so the list must hold an even number of entries.
					position++;
					node = (ParseNode) pairs[ position ];
					
					if( kind == wanted ) 
					{
						result.Add( node );
					}
				}
			}

			if( result.Count == 0 )
			{ 
				result = null;
			}
			
			return result;
		}
		internal override bool Visit( ParseNode node, int level ) 
		{
			return true;
		}
	}
}
