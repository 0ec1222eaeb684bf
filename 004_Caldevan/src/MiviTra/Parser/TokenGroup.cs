using System.Text;
using System.Collections;
using System.Resources;

namespace MiviTra.Parser 
{
	/// <summary>
	/// Tokens of one column.
	/// </summary>
	internal sealed class TokenGroup 
	{
		/// <summary>
		/// Versioning revision control for the local repository. 
		/// </summary>
		internal const string TokenGroupRevision = "$Revision$";
		#region member vars
		private System.Collections.ArrayList tokens;

		private TokenKind dialect;
		#endregion member vars

		internal TokenGroup( System.Collections.ArrayList columnTokens, TokenKind kind ) 
		{
			tokens = columnTokens;
			dialect = kind;
		}

		internal string GetText() 
		{
			int count = tokens.Count;
			StringBuilder text = new StringBuilder( count );
			
			for( int index = 0; index < count; index++ ) 
			{
				text.Append( (string) tokens[ index ] );
			}
			
			return text.ToString();
		}

		/// <summary>
		/// Every token must start with a non-empty character. The first token not skipped must pass CharClassifier.IsNameStart, and
		/// any '(' or '*' token makes the result false. Tokens for which CharClassifier.IsSpace holds are skipped.
		/// </summary>
		internal bool IsIdentifier() 
		{
			bool first = true;
			for( int index = 0; index < tokens.Count; index++ ) 
			{
				string token = (string) tokens[ index ];
 				if( !CharClassifier.IsSpace( token[ 0 ] ) ) 
				{
					if( first && !CharClassifier.IsNameStart( dialect, token[ 0 ] ) ) 
					{
						return false;
					}
					first = false;
					
					if( token[ 0 ] == '(' ) 
					{
						return false;
					}
					
					if( token[ 0 ] == '*' )
					{ 
						return false;
					}
				}
			}
			
			return true;
		}

		/// <summary>
		/// True only when there is a '*' and every other token passes CharClassifier.IsSpace, with no parentheses.
		/// </summary>
		internal bool IsWildcardOnly() 
		{
			bool wildcard = false;
			
			for( int index = 0; index < tokens.Count; index++ ) 
			{
				string token = (string) tokens[ index ];
				if ( token[ 0 ] == '*' ) 
				{
					wildcard = true;
				}
				else 
				{
					if ( token[ 0 ] == '(' ) 
					{
						return false;
					}
					else if ( !( CharClassifier.IsSpace( token[ 0 ] ) ) ) 
					{
						return false;
					}
				}
			}

			return wildcard;
		}
		
		/// <summary>
		/// True when a '*' and at least one other token failing CharClassifier.IsSpace are both present, as in t.*.
		/// Any '(' gives false.
		/// </summary>
		internal bool HasWildcardAndName() 
		{
			bool wildcard = false;
			bool name = false;
			
			for( int index = 0; index < tokens.Count; index++ ) 
			{
				string token = (string) tokens[ index ];
				if( token[ 0 ] == '*' ) 
				{
					wildcard = true;
				}
				else if ( token[ 0 ] == '(' ) 
				{
					return false;
				}
				else if( !(CharClassifier.IsSpace( token[ 0 ] ) ) ) 
				{
					name = true;
				}
			}
			return ( wildcard && name );
		}
	}
	
}
