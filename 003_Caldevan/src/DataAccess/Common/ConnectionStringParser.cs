/*
 * Reads one keyword=value pair per Parse call from a connection string, starting at a given
 * position and returning how many characters it consumed, so the caller can advance and call again
 * for the next pair. Each parser state is a singleton with no data of its own; all progress lives
 * in the parser's fields, which the states change through the private helpers. A key name is
 * sliced from the original string, trimmed at its end and lowered, while the value is built one
 * character at a time. Quoted values keep ';' and '=' as ordinary characters; unquoted values end
 * at ';' or at the end of the string.
 */
using System.Text;
using System.Globalization;
using System;

namespace DataAccess.Common 
{
  /// <exclude/>
  internal sealed partial class ConnectionStringParser
  {
    internal const string SourceRevision = "$Revision$";

  	private readonly string _value;
		private string _keyname;
		private StringBuilder _keyvalue;
		private int _valuestart;
		private ParserState _parserstate;
		private int _currentposition;

		internal ConnectionStringParser(String connectionString)
		{
			_value = connectionString;
			_keyvalue = new StringBuilder();
		}

		/// <summary>
		/// Resets the key, value and state first, so one parser can be reused for each pair. Each
		/// step either feeds one character to the current state or, at the end of the string, calls
		/// ProcessEnd, until a state sets TerminalState. When an unquoted value ends at ';', the
		/// position still advances past it, so the returned count includes the semicolon.
		/// </summary>
		internal int Parse(int startposition)
		{
			_keyname = "";
			_keyvalue.Length = 0;
			_currentposition = startposition;
			_parserstate = StartState.Instance;

			do
			{
				if (_currentposition == _value.Length)
				{
					_parserstate.ProcessEnd(this);
				}
				else
				{
					_parserstate.ProcessChar(_value[_currentposition], this);
					++_currentposition;
				}
			} while (_parserstate != TerminalState.Instance);

			return (_currentposition - startposition);
		}

		/// <summary>
		/// Called when '=' is read; the key runs from ValueStart up to the '=' position, trailing
		/// whitespace is trimmed and the result is lowered under the invariant culture. For
		/// example, "User ID  =" becomes "user id".
		/// </summary>
		private void SetKeyName()
		{
			int length = _currentposition - _valuestart;

			while (Char.IsWhiteSpace(_value[(_valuestart + length) - 1]))
			{
				--length;
			}

			_keyname = _value.Substring(_valuestart, length).ToLower(CultureInfo.InvariantCulture);
		}

		private void AppendKeyValue(char ch)
		{
			_keyvalue.Append(ch);
		}

		/// <summary>
		/// Removes trailing whitespace only; whitespace inside the value is kept, so "a b  "
		/// becomes "a b".
		/// </summary>
		private void RemoveKeyValueWhiteSpace()
		{
			while ((_keyvalue.Length > 0) && Char.IsWhiteSpace(_keyvalue[_keyvalue.Length - 1]))
			{
				_keyvalue.Length = _keyvalue.Length - 1;
			}
		}

		internal String KeyName 
		{                           
			get {return _keyname;}
		}

		internal String KeyValue 
		{                          
			get {return _keyvalue.ToString();}
		}

		// Properties
		private int ValueStart
		{     
			get {return _valuestart;}
			set {_valuestart = value;}
		}

		private ParserState State
		{  
			get {return _parserstate;}
			set {_parserstate = value;}
		}

		// Types
    abstract private class ParserState
		{
			internal abstract void ProcessChar(char ch, ConnectionStringParser parser);  

			/// <summary>
			/// By default the end of the string simply finishes the pair, so a state without its
			/// own override keeps whatever value has been collected.
			/// </summary>
			internal virtual	void ProcessEnd(ConnectionStringParser parser)
			{
				parser.State = TerminalState.Instance;
			}
		}
		
    sealed private partial class StartState : ParserState
		{
			/// <summary>
			/// The instances are static and shared by every parser, which works only because the
			/// states keep no data of their own.
			/// </summary>
			internal static ParserState Instance = new StartState();
		}
			
    sealed private class KeywordState : ParserState
		{														  		
			/// <summary>
			/// Characters before '=' are not copied; SetKeyName later slices the key from the
			/// original string using the positions.
			/// </summary>
			internal override void ProcessChar(char ch, ConnectionStringParser parser)
			{
				if (ch == '=')
				{
					parser.SetKeyName();
					parser.State = ValueStartState.Instance;
				}
			}
			internal static ParserState Instance = new KeywordState();
		}

    sealed private partial class ValueStartState : ParserState
		{
			internal static ParserState Instance = new ValueStartState();
		}

    sealed private class UnquotedValueState : ParserState
		{														   			
			/// <summary>
			/// "bob  ;" ends the pair with value "bob" after trimming, while '=' switches to
			/// ValueEndState without being appended.
			/// </summary>
			internal override void ProcessChar(char ch, ConnectionStringParser parser)
			{
				if (ch == '=')
				{
					parser.State = ValueEndState.Instance;
				}
				else if (ch == ';')
				{
					parser.RemoveKeyValueWhiteSpace();
					parser.State = TerminalState.Instance;
				}
				else
          parser.AppendKeyValue(ch);
			}

			/// <summary>
			/// A value that runs to the end of the string is trimmed just like one ended by ';'.
			/// </summary>
			internal override void ProcessEnd(ConnectionStringParser parser)
			{
        parser.RemoveKeyValueWhiteSpace();
        parser.State = TerminalState.Instance;
			}
			internal static ParserState Instance = new UnquotedValueState();
		}
		 
    sealed private partial class ValueEndState : ParserState
		{
			internal static ParserState Instance = new ValueEndState();
		}

    sealed private class SingleQuotedState : ParserState
		{														
			/// <summary>
			/// Everything up to the closing quote is appended, including ';' and '=', so 'a;b'
			/// yields a;b.
			/// </summary>
			internal override void ProcessChar(char ch, ConnectionStringParser parser)
			{
				if (ch == '\'')
				{
					parser.State = SingleQuoteEndState.Instance;
				}
				else
					parser.AppendKeyValue(ch);
			}
			internal static ParserState Instance = new SingleQuotedState();
		}

		sealed private partial class SingleQuoteEndState : ParserState
		{
			internal static ParserState Instance = new SingleQuoteEndState();
		}
		
		sealed private class DoubleQuotedState : ParserState
		{							
			/// <summary>
			/// Works like the single-quoted state but closes on '"', so "x=y" yields x=y.
			/// </summary>
			internal override void ProcessChar(char ch, ConnectionStringParser parser)
			{
				if (ch == '"')
				{
					parser.State = DoubleQuoteEndState.Instance;
				}
				else
					parser.AppendKeyValue(ch);
			}
			internal static ParserState Instance = new DoubleQuotedState();
		}

		sealed private partial class DoubleQuoteEndState : ParserState
		{
			internal static ParserState Instance = new DoubleQuoteEndState();
		}

		sealed private partial class IdleState : ParserState
		{												  	
			private int _values = 1;
		}

		sealed private partial class EmptyState : ParserState
		{
		}

		sealed private partial class BlankState : ParserState
		{
			internal static ParserState Instance = new BlankState();
		}

	  sealed private class TerminalState : ParserState
	  {
			/// <summary>
			/// Ignores input; reaching this state is what stops the loop in Parse.
			/// </summary>
			internal override void ProcessChar(char value, ConnectionStringParser parser) {}
			internal static ParserState Instance = new TerminalState();
	  } 
}
}
