using System;

namespace Caldevan.Data.SqlClient
{
	/// Splits a dotted name, whose parts may be enclosed in double quotes,
	/// and keeps its last part and the part before it
	internal class QualifiedNameParser
	{
		//Revision tag
		internal const string SourceRevision = "$Revision$";

		// returns true if a given character is one that signifies the end of a word
		internal static bool IsSpace(char ch)
		{
			// Only the plain space counts as a word end; tabs and line breaks stay part of an
			// unquoted name.
			return ch is ' ';
		}

		/// given a token, strip enclosing quotes or else make it uppercase
		internal static string Unquote(string token)
		{
			string rtok;
			// if longer than 2 characters and 
			// starts with & ends with "

			if(token.StartsWith("\"") && token.EndsWith("\"") && token.Length > 2)
			{
				// take out the enclosing quotes, keep contents as is
				rtok = token.Substring(1, token.Length - 2);
			}
			else
			{
				// Unquoted names, and a bare pair of quotes or a single quote character, are
				// folded to upper case; only quoted text longer than the quotes keeps its case.
				rtok = token.ToUpper();
			}
			return rtok;
		}

		/// make a given token (or its upper case equivalent) the current one,
		/// keeping the former current token as the previous one
		private void AddToken(string origtok)
		{
			// The token is unquoted or upper cased before being stored, so Name and Qualifier
			// never hold the enclosing quotes.
			var tok = Unquote(origtok);
			// if a token already exists, keep it as the previous one
			if(currentToken != null) 
			{
				// Only the last two parts are kept; for "A.B.C" the qualifier ends as "B" and the
				// name as "C", and "A" is dropped.
				previousToken = currentToken;
			}
			currentToken = tok;
		}

		private string previousToken;
		private string currentToken;

		/// <summary>
		/// Stored but not read by the parsing shown here.
		/// </summary>
		private ServerConnection m_connManager;

		internal QualifiedNameParser(ServerConnection connManager)
		{
			m_connManager = connManager;
		}

		/// Tokenizes and parses input value, keeping track of '.' while 
		/// doing so.  It recognizes double quotes to denote tokens 
		/// that must be treated as identifiers (and not keywords)
		internal bool Parse(string expr)
		{
			// Parse assumes a non-null string; an empty string leaves both Name and Qualifier null
			// and still returns true.
			var currentState = HdvState.START;
			var expressionLength = expr.Length;
			var curpos = 0;
			var startpos = 0; 
			var currentWordLength = 0;

			// loop to tokenize one character at a time
			for(curpos = 0; curpos < expressionLength; curpos++)
			{
				var ch = expr[curpos];

				switch(currentState)
				{
					case (HdvState.START):
					case (HdvState.AFTERDOT):						
						// The first character of each part decides whether it is quoted; a quote
						// later in an unquoted part is kept as an ordinary character.
						if(ch is '"') currentState = HdvState.INQUOTEDIDENTIFIER;
						else currentState = HdvState.INIDENTIFIER;
						startpos = curpos;
						currentWordLength = 1;
						break;

					case (HdvState.INQUOTEDIDENTIFIER):
						// Any quote ends a quoted part, so doubled quotes inside it are not
						// treated as an escape.
						if(ch is '"') currentState = HdvState.ENDQUOTEDIDENTIFIER;
						currentWordLength++;
						break;

					case (HdvState.ENDQUOTEDIDENTIFIER):
						// add the quoted word, then look for a dot
						AddToken(expr.Substring(startpos, currentWordLength));
						// The token is added when the character after the closing quote is seen,
						// so that character is checked for a dot here instead of being part of the
						// word.
						if(ch is '.') currentState = HdvState.AFTERDOT;
						else currentState = HdvState.BEFOREWORD;
						break;

					case (HdvState.INIDENTIFIER):
						//check for dot or delimiter and act appropriately
						if(ch is '.') 
						{
							AddToken(expr.Substring(startpos, currentWordLength));
							currentState = HdvState.AFTERDOT;
						}
						else if (IsSpace(ch))
						{
							// add the word
							AddToken(expr.Substring(startpos, currentWordLength));
							currentState = HdvState.BEFOREWORD;
						}
                        else
						{
							currentWordLength++;
						}
						break;
				} // switch

				// stop once the name has ended
				if(currentState is HdvState.BEFOREWORD) break;
			}  // for

			// if within identifier at end of loop, save the last token
			if(currentState is HdvState.ENDQUOTEDIDENTIFIER || currentState is HdvState.INIDENTIFIER)
				AddToken(expr.Substring(startpos, currentWordLength));

			// Always true; malformed input is not reported, only parsed as far as it goes.
			return true;

		}// Parse

		#region Properties
		internal string Name
		{
			get { return currentToken; }
		}

		internal string Qualifier
		{
			get { return previousToken; }
		}

		#endregion Properties

		private enum HdvState
		{
			START = 0,
			BEFOREWORD = 1,
			AFTERDOT = 2,
			INIDENTIFIER = 3,
			INQUOTEDIDENTIFIER = 4,
			ENDQUOTEDIDENTIFIER = 5
		}
	}

} // namespace
