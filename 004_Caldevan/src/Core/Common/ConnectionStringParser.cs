/*
 * Reads one key/value pair at a time from a connection string with a state machine. ParsePair
 * resets the key, the value buffer and the position, then feeds characters to the current state
 * until that state becomes DoneState, calling ProcessEnd instead once the input runs out. The
 * states are shared singletons with no fields, so all progress lives in the parser, and each state
 * moves the parser on by assigning _parseState. The returned count lets a caller step to the next
 * pair.
 */
namespace Core.Common {
	using System;
	using System.Data.Common;
	using System.Globalization;
	using System.Text;

	sealed internal partial class ConnectionStringParser {
		internal const string RevisionMarker = "$Revision$";

		private readonly string _usersConnectionString;
		private string _parseKey;
		private StringBuilder _parseValue;
		private int _currentPosition;
		private ParserState _parseState;
		private int _usersPosition;

		internal ConnectionStringParser(string connectionString) {
			_usersConnectionString = connectionString;
			_parseValue = new StringBuilder();
		}

		/// <summary>
		/// The count includes the character that ended the pair: the position advances after
		/// ProcessChar even when that character moves the state to DoneState, so for a pair ending
		/// in ';' the count covers the ';'. At the end of input the position does not advance, and
		/// the base ProcessEnd moves to DoneState, so the loop stops.
		/// </summary>
		internal int ParsePair(int startPosition) {
			_parseKey = "";
			_parseValue.Length = 0;
			_usersPosition = startPosition;
			_parseState = StartState.Instance;

			do {
				if (_usersPosition == _usersConnectionString.Length) {
					_parseState.ProcessEnd(this);
				}
				else {
					_parseState.ProcessChar(_usersConnectionString[_usersPosition], this);
					_usersPosition++;
				}
			} while (_parseState != DoneState.Instance);

			int charactersConsumed = _usersPosition - startPosition;

			return charactersConsumed;
		}

		internal string Key {
			get { return _parseKey; }
		}

		internal string Value {
			get { return _parseValue.ToString(); }
		}

		private int CurrentPosition {
			get { return _currentPosition; }
			set { _currentPosition = value; }
		}

		private ParserState State {
			get { return _parseState; }
			set { _parseState = value; }
		}

		/// <summary>
		/// The key runs from _currentPosition up to, but not including, the '=' that triggered the
		/// call, because the position advances only after ProcessChar returns; trailing whitespace
		/// is dropped and the rest is lowercased invariantly, so "User ID =" gives "user id".
		/// </summary>
		private void SaveKey() {
			int newLength = _usersPosition - _currentPosition;
			while (Char.IsWhiteSpace(_usersConnectionString[_currentPosition + newLength - 1])) {
				newLength--;
			}
			_parseKey = _usersConnectionString.Substring(_currentPosition, newLength).ToLower(CultureInfo.InvariantCulture);
		}

		private void SaveChar(char ch) {
			_parseValue.Append(ch);
		}

		/// <summary>
		/// Only trailing whitespace goes; spaces inside the value stay, so "a b  " becomes "a b".
		/// </summary>
		private void TrimTrailingWhitespaceFromValue() {
			while (_parseValue.Length > 0 && Char.IsWhiteSpace(_parseValue[_parseValue.Length - 1])) {
				_parseValue.Length--;
			}
		}

		/// <summary>
		/// The base ProcessEnd ends the pair, so a state without its own override finishes with
		/// whatever it holds: an unclosed quoted value keeps the text read so far, and a key with
		/// no '=' leaves Key empty.
		/// </summary>
		private abstract class ParserState {
			internal abstract void ProcessChar(char ch, ConnectionStringParser parser);

			internal virtual void ProcessEnd(ConnectionStringParser parser) {
				parser._parseState = DoneState.Instance;
			}
		}

		private sealed partial class StartState : ParserState {
			internal static ParserState Instance = new StartState();
		}

		/// <summary>
		/// Skips characters until '='; SaveKey then takes the key text from the input instead of
		/// collecting it character by character.
		/// </summary>
		private sealed class KeyState : ParserState {
			internal override void ProcessChar(char ch, ConnectionStringParser parser) {
				if (ch == '=') {
					parser.SaveKey();
					parser._parseState = ValueStartState.Instance;
				}
			}

			internal static ParserState Instance = new KeyState();
		}

		private sealed partial class ValueStartState : ParserState {
			internal static ParserState Instance = new ValueStartState();
		}

		private sealed class UnquotedValueState : ParserState {
			internal override void ProcessChar(char ch, ConnectionStringParser parser) {
				// An '=' in an unquoted value switches to KeyStartState, which puts the '=' back
				// into the value ("==" stands for one '=').
				if (ch == '=') {
					parser._parseState = KeyStartState.Instance;
				}
				else if (ch == ';') {
					// The ';' ends the pair and is not added; trailing spaces before it are
					// trimmed.
					parser.TrimTrailingWhitespaceFromValue();
					parser._parseState = DoneState.Instance;
				}
				else {
					parser.SaveChar(ch);
				}
			}

			/// <summary>
			/// End of input ends an unquoted value the same way ';' does.
			/// </summary>
			internal override void ProcessEnd(ConnectionStringParser parser) {
				parser.TrimTrailingWhitespaceFromValue();
				parser._parseState = DoneState.Instance;
			}

			internal static ParserState Instance = new UnquotedValueState();
		}

		private sealed partial class KeyStartState : ParserState {
			internal static ParserState Instance = new KeyStartState();
		}

		private sealed class SingleQuotedValueState : ParserState {
			/// <summary>
			/// Everything up to the next single quote is kept, including ';' and '='; the quote
			/// itself is not saved.
			/// </summary>
			internal override void ProcessChar(char ch, ConnectionStringParser parser) {
				if (ch == '\'') {
					parser._parseState = SingleQuoteClosedState.Instance;
				}
				else {
					parser.SaveChar(ch);
				}
			}

			internal static ParserState Instance = new SingleQuotedValueState();
		}

		private sealed partial class SingleQuoteClosedState : ParserState {
			internal static ParserState Instance = new SingleQuoteClosedState();
		}

		private sealed class DoubleQuotedValueState : ParserState {
			/// <summary>
			/// Works like the single-quoted state but closes on '"', so a single quote inside the
			/// value is kept as text.
			/// </summary>
			internal override void ProcessChar(char ch, ConnectionStringParser parser) {
				if (ch == '"') {
					parser._parseState = DoubleQuoteClosedState.Instance;
				}
				else {
					parser.SaveChar(ch);
				}
			}

			internal static ParserState Instance = new DoubleQuotedValueState();
		}

		private sealed partial class DoubleQuoteClosedState : ParserState {
			internal static ParserState Instance = new DoubleQuoteClosedState();
		}

		private sealed partial class EndOfInputState : ParserState {
			internal static ParserState Instance = new EndOfInputState();
		}

		/// <summary>
		/// Ignores characters; ParsePair stops as soon as this state is reached.
		/// </summary>
		private sealed class DoneState : ParserState {
			internal override void ProcessChar(char ch, ConnectionStringParser parser) {
			}
			internal static ParserState Instance = new DoneState();
		}
	}
}
