/*
 * Wraps the token strings of one select-list entry and classifies the entry by each token's first
 * character, with CharClassifier deciding spaces and name starts for the stored syntax. JoinTokens
 * rebuilds the text, while IsSimpleName, IsStarList and HasStarAndName test its shape. Every test
 * reads buf[0], so tokens must be non-empty strings.
 */
namespace Sql.Parser
{
	using System;
	using System.Collections;
	using System.Text;

	/// <summary>
	/// Holds the tokens of one select list entry.
	/// </summary>
	internal sealed class TokenSequence
	{
		internal const string RevisionTag = "$Revision$" ;

		private ArrayList tokens;
		private TokenType syntax = TokenType.EndOfInput;
      
		internal TokenSequence(ArrayList rowType, TokenType sqlsyn)
		{
			this.tokens = rowType;
			this.syntax = sqlsyn;
		}

		internal string JoinTokens()
		{
			int size = this.tokens.Count;
			// The capacity is the token count, only a starting size that grows as needed.
			StringBuilder word = new StringBuilder(size);
         
			for (int i = 0; i < size ; i++)
			{
				word.Append((string)this.tokens[i]);
			}

			return word.ToString();
		}

		/// <summary>
		/// The first non-space token must be a name start and no token may start with '(' or '*';
		/// an empty or all-space entry is true. Example: ["t", ".", "*"] is false.
		/// </summary>
		internal bool IsSimpleName()
		{
			int i = 0;
			bool first = true;
			while (i < tokens.Count)
			{
				string buf = (string)this.tokens[i];

                // Tokens that CharClassifier.IsSpace accepts are skipped before any other test.
                if (CharClassifier.IsSpace(buf[0]))
                {
                    i++;
                    continue;
                }
				
				if (first)
				{
					first = false;
					if (!CharClassifier.IsNameStart(syntax, (int)buf[0]))
						return false;
				}

				if (buf[0] == '(')
					return false;
				if (buf[0] == '*')
					return false;
				
				i++;
			}
			return true;
		}

		internal bool IsStarList()
		{
			bool returnValue = false;
         
			for (int i=0; i<this.tokens.Count; i++)
			{
				string buf = (string)this.tokens[i];
				if (buf[0] == '*')
				{
					returnValue = true;
					continue;
				}
				if (buf[0] == '(')
				{
					return false;
				}
				if (!CharClassifier.IsSpace(buf[0]))
				{
					return false ;
				}
			}
			// True only when '*' occurs and every other token is one that CharClassifier.IsSpace
			// accepts; a '(' rejects the entry.
			return returnValue;
		}

		/// <summary>
		/// Example: ["t", ".", "*"] is true, ["*"] alone is false, and any '(' token gives false.
		/// </summary>
		internal bool HasStarAndName()
		{
			bool haveStar = false;
			bool haveNonStar = false;
			for (int i=0; i<this.tokens.Count; i++)
			{
				string buf = (string)this.tokens[i];
				if (buf[0] == '*')
				{
					haveStar = true;
					continue;
				}
				if (buf[0] == '(')
				{
					return false;
				}
				if (!CharClassifier.IsSpace(buf[0]))
				{
					haveNonStar = true;
					continue;
				}
			}
			return haveStar && haveNonStar;
		}
	}
}
