using System;
using System.Collections;
using System.Text;

namespace MiviTra.Parser
{
	/// <summary>
	/// Lexer of the statement parser. It splits the statement text into tokens once; the parser
	/// walks them by Position and rewinds by setting Position back. Whitespace and comments after a
	/// token travel with it as its trailing text, and whitespace before the first token is put in
	/// front of that token's text, so the tokens together give back the whole text.
	/// Token types: 1 comma, 3 comparison, 4 string literal, 5 period, 6 number, 7 equals,
	/// 8 '?', 9 word, 10 '{', 11 '(', 12 '}', 13 ')', 14 other operator, 15 ';',
	/// 16 quoted identifier, 18 '@name', 19 ':name'. Type 0 is the end of the input.
	/// </summary>
	internal sealed class CharClassifier
	{
		/// <summary>
		/// Index of the next token to be read.
		/// </summary>
		internal int Position;

		private string text;

		private ArrayList tokens = new ArrayList();

		internal sealed class Token
		{
			internal int Type;
			/// <summary>The token itself, compared by keyword matches.</summary>
			internal string Word;
			/// <summary>Text of the token's node: the word, after any leading whitespace of the statement.</summary>
			internal string Text;
			internal string Trailing;
		}

		/// <summary>
		/// Whitespace test used to skip the spacing tokens of a column.
		/// </summary>
		internal static bool IsSpace( char ch )
		{
			return Char.IsWhiteSpace( ch );
		}

		/// <summary>
		/// True when ch can start a plain or quoted name. A marker character of the dialect is not a
		/// name start.
		/// </summary>
		internal static bool IsNameStart( TokenKind dialect, int ch )
		{
			char value = (char) ch;
			if( value == '@' )
			{
				return !SqlStatement.UsesAtParameters( dialect );
			}
			return Char.IsLetter( value ) || value == '_' || value == '"' || value == '[' || value == '`' || value == '#' || value == '$';
		}

		/// <summary>
		/// Loads the text and splits it into tokens. literalQuote encloses string literals and
		/// identifierQuote quoted names.
		/// </summary>
		internal void Tokenize( string sql, char literalQuote, char identifierQuote, TokenKind dialect )
		{
			text = sql == null ? "" : sql;
			tokens = new ArrayList();
			Position = 0;
			int position = 0;
			int length = text.Length;
			int start = SkipSpace( 0 );
			string leading = text.Substring( 0, start );
			position = start;

			while( position < length )
			{
				Token token = new Token();
				int end = ReadToken( position, literalQuote, identifierQuote, out token.Type );
				token.Word = text.Substring( position, end - position );
				token.Text = token.Word;
				int next = SkipSpace( end );
				token.Trailing = text.Substring( end, next - end );
				tokens.Add( token );
				position = next;
			}

			if( tokens.Count > 0 && leading.Length > 0 )
			{
				Token first = (Token) tokens[ 0 ];
				first.Text = leading + first.Text;
			}
			else if( leading.Length > 0 )
			{
				// Text of only whitespace and comments stays as one token, so it is not lost.
				Token only = new Token();
				only.Type = 14;
				only.Word = leading;
				only.Text = leading;
				only.Trailing = "";
				tokens.Add( only );
			}
		}

		/// <summary>
		/// The whole text that was loaded.
		/// </summary>
		internal string GetText()
		{
			return text;
		}

		internal int Count
		{
			get { return tokens.Count; }
		}

		/// <summary>
		/// Token at the current position, or null at the end.
		/// </summary>
		internal Token Current
		{
			get { return Position < tokens.Count ? (Token) tokens[ Position ] : null; }
		}

		internal Token TokenAt( int index )
		{
			return (index >= 0 && index < tokens.Count) ? (Token) tokens[ index ] : null;
		}

		internal int CurrentType
		{
			get { return Position < tokens.Count ? ((Token) tokens[ Position ]).Type : 0; }
		}

		private int SkipSpace( int position )
		{
			int length = text.Length;
			while( position < length )
			{
				char ch = text[ position ];
				if( Char.IsWhiteSpace( ch ) )
				{
					position++;
				}
				else if( ch == '-' && position + 1 < length && text[ position + 1 ] == '-' )
				{
					while( position < length && text[ position ] != '\n' )
					{
						position++;
					}
				}
				else if( ch == '/' && position + 1 < length && text[ position + 1 ] == '*' )
				{
					int close = text.IndexOf( "*/", position + 2 );
					position = (close == -1) ? length : close + 2;
				}
				else
				{
					break;
				}
			}
			return position;
		}

		private static bool IsNameChar( char ch )
		{
			return Char.IsLetterOrDigit( ch ) || ch == '_' || ch == '$' || ch == '#' || ch == '@';
		}

		/// <summary>
		/// Reads one token starting at position and returns the position after it.
		/// </summary>
		private int ReadToken( int position, char literalQuote, char identifierQuote, out int type )
		{
			int length = text.Length;
			char ch = text[ position ];
			char next = position + 1 < length ? text[ position + 1 ] : '\0';

			if( ch == literalQuote )
			{
				type = 4;
				return ReadQuoted( position, literalQuote );
			}
			if( ch == identifierQuote || ch == '`' )
			{
				type = 16;
				return ReadQuoted( position, ch );
			}
			if( ch == '[' )
			{
				type = 16;
				int close = text.IndexOf( ']', position + 1 );
				return (close == -1) ? length : close + 1;
			}
			if( Char.IsDigit( ch ) || (ch == '.' && Char.IsDigit( next ) && !AfterName()) )
			{
				type = 6;
				int end = position + 1;
				while( end < length && (Char.IsLetterOrDigit( text[ end ] ) || text[ end ] == '.') )
				{
					// An exponent sign belongs to the number: 1e-5.
					end++;
					if( end < length && (text[ end - 1 ] == 'e' || text[ end - 1 ] == 'E') && (text[ end ] == '+' || text[ end ] == '-') )
					{
						end++;
					}
				}
				return end;
			}
			if( Char.IsLetter( ch ) || ch == '_' || ch == '#' || ch == '$' )
			{
				type = 9;
				int end = position + 1;
				while( end < length && IsNameChar( text[ end ] ) )
				{
					end++;
				}
				return end;
			}
			if( (ch == '@' || ch == ':') && next != '\0' && (IsNameChar( next ) ) )
			{
				type = (ch == '@') ? 18 : 19;
				int end = position + 1;
				while( end < length && IsNameChar( text[ end ] ) )
				{
					end++;
				}
				return end;
			}
			switch( ch )
			{
				case ',': type = 1; return position + 1;
				case '.': type = 5; return position + 1;
				case '=': type = 7; return position + 1;
				case '?': type = 8; return position + 1;
				case '{': type = 10; return position + 1;
				case '(': type = 11; return position + 1;
				case '}': type = 12; return position + 1;
				case ')': type = 13; return position + 1;
				case ';': type = 15; return position + 1;
				case '<':
					type = 3;
					return (next == '=' || next == '>') ? position + 2 : position + 1;
				case '>':
					type = 3;
					return (next == '=') ? position + 2 : position + 1;
				case '!':
					if( next == '=' )
					{
						type = 3;
						return position + 2;
					}
					break;
				case '|':
					if( next == '|' )
					{
						type = 14;
						return position + 2;
					}
					break;
			}
			type = 14;
			return position + 1;
		}

		/// <summary>
		/// True when the token before the current end of the list is a name or a closing
		/// parenthesis, so a following '.' qualifies it instead of starting a number.
		/// </summary>
		private bool AfterName()
		{
			if( tokens.Count == 0 )
			{
				return false;
			}
			Token last = (Token) tokens[ tokens.Count - 1 ];
			return last.Trailing.Length == 0 && (last.Type == 9 || last.Type == 16 || last.Type == 13);
		}

		/// <summary>
		/// Reads a quoted run; a doubled quote stands for one quote inside it. An unclosed run takes
		/// the rest of the text.
		/// </summary>
		private int ReadQuoted( int position, char quote )
		{
			int length = text.Length;
			int end = position + 1;
			while( end < length )
			{
				if( text[ end ] == quote )
				{
					if( end + 1 < length && text[ end + 1 ] == quote )
					{
						end += 2;
						continue;
					}
					return end + 1;
				}
				end++;
			}
			return length;
		}
	}
}
