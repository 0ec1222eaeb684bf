/*
 * Substitutes values into a parse tree. SqlStatement.Analyze runs it only when the text holds '{'
 * and a QueryBuilder is present. ApplyReplacement swaps the children of the target node, and
 * optionally of a paired node, for a node built from the replacement text. targetNode must be set
 * before ApplyReplacement runs.
 */
using System;
using Core.Common;

namespace MiviTra.Parser 
{
	internal partial class ValueReplacer : NodeVisitor
	{
		/// <summary>
		/// Versioning revision control for the local repository. 
		/// </summary>
		internal const string ValueReplacerRevision = "$Revision$";
		#region member_Variables

		private QueryBuilder builder;
		private ParseNode targetNode;
		private TokenKind dialect;
		private ParseNode pairedNode;
		#endregion member_Variables

		internal ValueReplacer( TokenKind kind ) 
		{
			dialect = kind;
		}

		internal void Replace( ParseNode tree, QueryBuilder queryBuilder ) 
		{
			SubtreeWalker walker = new MiviTra.Parser.SubtreeWalker();
			builder = queryBuilder;
			walker.SetVisitor( this );
			walker.WalkSubtree( tree );
		}
		 
		private void ApplyReplacement( string text, string pairedText )
		{ 
			if( text != null )
			{
				ParseNode node = null;
				QueryParser scanner = null;
				bool textHasMarker = true;
				bool pairedHasMarker = true;
				bool textHasParenthesis = true;

				if( !(SqlStatement.ContainsParameterMarker( text, dialect )) ) 	
				{
					textHasMarker = false;
				}

				if( text.IndexOf( '(' ) == -1 ) 
				{
					textHasParenthesis = false;
				}

				if( (pairedText == null) || !(SqlStatement.ContainsParameterMarker( pairedText, dialect )) ) 
				{
					pairedHasMarker = false;
				}

				// A parser is created only if some text needs parsing. It uses flag 1 and no
				// wildcard expansion, with no statement linked.
				if( textHasMarker | textHasParenthesis | pairedHasMarker ) 
				{
					scanner = new QueryParser( builder, 1, false, dialect );
					scanner.SetBuilder( null );
				}

				bool isEmpty;

				// Empty text is left unpadded and becomes a leaf of kind 1020. Other text is
				// padded with spaces, so "5" becomes " 5 ".
				if( text == string.Empty ) 
				{
					isEmpty = true;
				}
				else 
				{
					text = " " + text + " ";
					isEmpty = false;
				}

				// Text with a marker or '(' is parsed into a subtree. Plain text becomes a single
				// leaf of kind 1016.
				if( textHasMarker | textHasParenthesis ) 
				{
					node = scanner.Parse( text, '"' );
				}
				else if( isEmpty ) 
				{
					node = new ParseNode( 1020, text );
				}
				else 
				{
					node = new ParseNode( 1016, text );
				}
				
				this.targetNode.ClearChildren();
				this.targetNode.AddChild( node );
				
				// The paired node is replaced only when both it and its text are present. Its text
				// is parsed only when it holds a marker.
				if( (this.pairedNode != null) && (pairedText != null) ) 
				{
					pairedText = " " + pairedText + " ";
					if( pairedHasMarker ) 
					{
						node = scanner.Parse( pairedText, '"' );
					} 
					else 
					{
						node = new ParseNode( 1016, pairedText );
					}
					this.pairedNode.ClearChildren();
					this.pairedNode.AddChild( node );
				}
			}
		}
	}
}
