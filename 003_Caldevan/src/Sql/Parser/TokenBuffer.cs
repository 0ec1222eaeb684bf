/*
 * Accumulates tokens in order and answers positional queries whose results depend on the exact
 * token count.
 */
using System;
using System.Collections;
using System.Text;

namespace Sql.Parser
{
	internal sealed class TokenBuffer
	{
		internal const string TokenBufferRevision = "$Revision$";
		
		internal System.Collections.ArrayList Tokens = new System.Collections.ArrayList();
		private int dotCount = 0;
		
		internal string ParsedText = "";
		/// <summary>
		/// Tokens equal to '.' are also counted in dotCount before being stored.
		/// </summary>
		internal  void  AddToken(System.String token)
		{
			if (String.Compare(token, ".", true) == 0)
			{
				dotCount++;
			}
			Tokens.Add(token);
		}
		
		
		internal  void  SetText(String text)
		{
			ParsedText = text;
		}
		
		internal  String GetText()
		{
			return ParsedText;
		}
		
		
		/// <summary>
		/// Returns the first token only when there are at least four tokens; fewer gives ''.
		/// </summary>
		internal  String GetLeadingToken()
		{
			if (!(Tokens.Count < 4))
			{
				return (String) Tokens[0];
			}
			else
				return "";
		}
		
		
		/// <summary>
		/// Five tokens give the third, three give the first, and any other count gives ''; for
		/// example, a . b . c yields b.
		/// </summary>
		internal  String GetKeywordToken()
		{
			int count = Tokens.Count;
			if (count == 5)
			{
				return (String) Tokens[2];
			}
			else if (count == 3)
			{
				return (string) Tokens[0];
			}
			else
				return "";
		}
		
		
		/// <summary>
		/// Tokens must not be empty, or the index -1 throws.
		/// </summary>
		internal  String GetLastToken()
		{
			return (string) Tokens[Tokens.Count - 1];
		}
		
		
		/// <summary>
		/// Joins the tokens with no separator, so a . b becomes 'a.b'.
		/// </summary>
		internal  String Concatenate()
		{
			int count = Tokens.Count;
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			for (int index = 0; index < count; index++)
			{
				builder.Append((String) Tokens[index]);
			}
			return builder.ToString();
		}
	}
}
