/*
 * Gathers parameter tokens from a parse tree for SqlStatement.CountMatchingTokens. The dialect
 * picks the token code sought: 1049 where '@' parameters apply, 1050 where ':' parameters apply,
 * and 1018 otherwise.
 */
using System.Collections;

namespace MiviTra.Parser 
{
	internal sealed partial class TokenCollector : NodeVisitor
	{
		/// <summary>
		/// Versioning revision control for the local repository. 
		/// </summary>
		internal const string TokenCollectorRevision = "$Revision$";
		
		private int tokenCode;
		
		private System.Collections.ArrayList tokens = new System.Collections.ArrayList();

		internal TokenCollector( TokenKind kind ) 
		{
			// The '@' check comes first, so EndOfInput, which both checks accept, gets 1049.
			if( SqlStatement.UsesAtParameters( kind ) )
			{ 
				tokenCode = 1049;
			} 
			else if( SqlStatement.UsesColonParameters( kind ) ) 
			{
				tokenCode = 1050;
			} 
			else 
			{
				tokenCode = 1018;
			}
		}

		internal System.Collections.ArrayList Collect( ParseNode tree ) 
		{
			TreeVisitor walker = new TreeVisitor();
			walker.SetVisitor( this );
			walker.WalkSubtree( tree );
			// Returns the same list instance that the field holds.
			return this.tokens;
		}
	}
}
