namespace Core.Common {
	using System;

	sealed internal partial class ConnectionStringParser {
		/// <summary>
		/// Skips whitespace and empty pairs; the first other character starts the key.
		/// </summary>
		private sealed partial class StartState {
			internal override void ProcessChar(char ch, ConnectionStringParser parser) {
				if (!Char.IsWhiteSpace(ch) && ch != ';') {
					parser._currentPosition = parser._usersPosition;
					parser._parseState = KeyState.Instance;
				}
			}
		}

		/// <summary>
		/// After the '=': skips leading whitespace, then opens a quoted or an unquoted value. A ';'
		/// here ends the pair with an empty value.
		/// </summary>
		private sealed partial class ValueStartState {
			internal override void ProcessChar(char ch, ConnectionStringParser parser) {
				if (ch == '\'') {
					parser._parseState = SingleQuotedValueState.Instance;
				}
				else if (ch == '"') {
					parser._parseState = DoubleQuotedValueState.Instance;
				}
				else if (ch == ';') {
					parser._parseState = DoneState.Instance;
				}
				else if (!Char.IsWhiteSpace(ch)) {
					parser.SaveChar(ch);
					parser._parseState = UnquotedValueState.Instance;
				}
			}
		}

		/// <summary>
		/// Follows an '=' inside an unquoted value: "==" stands for one '='; any other character
		/// keeps the '=' and goes on with the value.
		/// </summary>
		private sealed partial class KeyStartState {
			internal override void ProcessChar(char ch, ConnectionStringParser parser) {
				parser.SaveChar('=');
				parser._parseState = UnquotedValueState.Instance;
				if (ch != '=') {
					parser._parseState.ProcessChar(ch, parser);
				}
			}

			internal override void ProcessEnd(ConnectionStringParser parser) {
				parser.SaveChar('=');
				parser.TrimTrailingWhitespaceFromValue();
				parser._parseState = DoneState.Instance;
			}
		}

		/// <summary>
		/// After a closing single quote: a second quote is a quote inside the value; a ';' ends the
		/// pair; anything else up to the ';' is ignored.
		/// </summary>
		private sealed partial class SingleQuoteClosedState {
			internal override void ProcessChar(char ch, ConnectionStringParser parser) {
				AfterClosingQuote(ch, '\'', SingleQuotedValueState.Instance, parser);
			}
		}

		/// <summary>
		/// After a closing double quote; the same rules as SingleQuoteClosedState.
		/// </summary>
		private sealed partial class DoubleQuoteClosedState {
			internal override void ProcessChar(char ch, ConnectionStringParser parser) {
				AfterClosingQuote(ch, '"', DoubleQuotedValueState.Instance, parser);
			}
		}

		private static void AfterClosingQuote(char ch, char quote, ParserState quotedValue, ConnectionStringParser parser) {
			if (ch == quote) {
				parser.SaveChar(ch);
				parser._parseState = quotedValue;
			}
			else if (ch == ';') {
				parser._parseState = DoneState.Instance;
			}
			else if (!Char.IsWhiteSpace(ch)) {
				parser._parseState = EndOfInputState.Instance;
			}
		}

		/// <summary>
		/// The value is complete; the rest of the pair up to the ';' is skipped.
		/// </summary>
		private sealed partial class EndOfInputState {
			internal override void ProcessChar(char ch, ConnectionStringParser parser) {
				if (ch == ';') {
					parser._parseState = DoneState.Instance;
				}
			}
		}
	}
}
