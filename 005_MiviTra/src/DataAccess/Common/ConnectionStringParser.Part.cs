using System;
using MiviTra.Common;

namespace DataAccess.Common
{
  /// <summary>
  /// The states of the parser (003_Caldevan/src/DataAccess/Common/ConnectionStringParser.cs,
  /// compiled in) whose other half is missing there.
  /// </summary>
  internal sealed partial class ConnectionStringParser
  {
    /// <summary>
    /// Skips whitespace and empty pairs; the first other character starts the key.
    /// </summary>
    sealed private partial class StartState
    {
      internal override void ProcessChar(char ch, ConnectionStringParser parser)
      {
        if (ch == ';' || Char.IsWhiteSpace(ch))
          return;
        parser.ValueStart = parser._currentposition;
        parser.State = KeywordState.Instance;
      }
    }

    /// <summary>
    /// Skips whitespace after '='; a quote starts a quoted value, ';' ends an empty value.
    /// </summary>
    sealed private partial class ValueStartState
    {
      internal override void ProcessChar(char ch, ConnectionStringParser parser)
      {
        if (Char.IsWhiteSpace(ch))
          return;
        if (ch == '\'')
          parser.State = SingleQuotedState.Instance;
        else if (ch == '"')
          parser.State = DoubleQuotedState.Instance;
        else if (ch == ';')
          parser.State = TerminalState.Instance;
        else
        {
          parser.AppendKeyValue(ch);
          parser.State = UnquotedValueState.Instance;
        }
      }
    }

    /// <summary>
    /// After the end of a value only whitespace may follow before the ';' that ends the pair.
    /// </summary>
    sealed private partial class ValueEndState
    {
      internal override void ProcessChar(char ch, ConnectionStringParser parser)
      {
        EndOfValue(ch, parser);
      }
    }

    sealed private partial class SingleQuoteEndState
    {
      internal override void ProcessChar(char ch, ConnectionStringParser parser)
      {
        EndOfValue(ch, parser);
      }
    }

    sealed private partial class DoubleQuoteEndState
    {
      internal override void ProcessChar(char ch, ConnectionStringParser parser)
      {
        EndOfValue(ch, parser);
      }
    }

    sealed private partial class IdleState
    {
      internal override void ProcessChar(char ch, ConnectionStringParser parser)
      {
        parser.State = TerminalState.Instance;
      }
    }

    sealed private partial class EmptyState
    {
      internal override void ProcessChar(char ch, ConnectionStringParser parser)
      {
        parser.State = TerminalState.Instance;
      }
    }

    sealed private partial class BlankState
    {
      internal override void ProcessChar(char ch, ConnectionStringParser parser)
      {
        parser.State = TerminalState.Instance;
      }
    }

    private static void EndOfValue(char ch, ConnectionStringParser parser)
    {
      if (ch == ';')
        parser.State = TerminalState.Instance;
      else if (!Char.IsWhiteSpace(ch))
        throw CEM.ConnectionStringSyntax(parser._currentposition);
    }
  }
}
