namespace MiviTra.Parser
{
    using System;
    using System.Collections;
    using System.Text;

    /// <summary>
    /// Token-level matches of the parser. Each match that succeeds leaves its node in currentNode
    /// and moves Lexer.Position past the token; a token's trailing whitespace becomes a 1020 child of its
    /// node, so writing the tree in pre-order gives the text back. A match with peek set only
    /// tests the next token.
    /// </summary>
    internal sealed partial class QueryParser
    {
        /// <summary>
        /// Words that end a clause; MatchName(false) does not take them as names. LEFT and RIGHT followed
        /// by '(' are the functions of those names and are taken.
        /// </summary>
        private static readonly string[] ClauseWords = new string[]
        {
            "select", "from", "where", "group", "order", "having", "union", "intersect", "except",
            "for", "on", "join", "inner", "left", "right", "full", "cross", "outer", "using",
            "into", "values", "set"
        };

        /// <summary>
        /// Puts the lexer back to the first token.
        /// </summary>
        private void Rewind()
        {
            Lexer.Position = 0;
        }

        /// <summary>
        /// Node of the current token; the lexer moves on.
        /// </summary>
        private ParseNode TakeToken(int kind)
        {
            CharClassifier.Token token = Lexer.Current;
            Lexer.Position++;
            ParseNode node = new ParseNode(kind, token.Text);
            if (token.Trailing.Length > 0)
            {
                node.AddChild(new ParseNode(1020, token.Trailing));
            }
            return node;
        }

        /// <summary>
        /// True at the end of the input.
        /// </summary>
        private bool AtEnd()
        {
            currentNode = null;
            return Lexer.Position >= Lexer.Count;
        }

        /// <summary>
        /// Takes any one token as an unknown (1016) node.
        /// </summary>
        private bool MatchAnyToken()
        {
            currentNode = null;
            if (Lexer.Position >= Lexer.Count)
            {
                return false;
            }
            currentNode = TakeToken(1016);
            return true;
        }

        /// <summary>
        /// Matches a token of the given type and makes a node of the given kind.
        /// </summary>
        private bool MatchToken(int type, int kind, bool peek)
        {
            currentNode = null;
            if (Lexer.CurrentType != type)
            {
                return false;
            }
            if (!peek)
            {
                currentNode = TakeToken(kind);
            }
            return true;
        }

        /// <summary>
        /// Matches the keyword, in any case.
        /// </summary>
        private bool MatchKeyword(string keyword, bool peek)
        {
            currentNode = null;
            CharClassifier.Token token = Lexer.Current;
            if (token == null || token.Type != 9 || String.Compare(token.Word, keyword, true) != 0)
            {
                return false;
            }
            if (!peek)
            {
                currentNode = TakeToken(1016);
            }
            return true;
        }

        /// <summary>
        /// Matches a name: a word or a quoted identifier. Without allowKeywords a word that ends a
        /// clause is not taken.
        /// </summary>
        private bool MatchName(bool allowKeywords)
        {
            currentNode = null;
            CharClassifier.Token token = Lexer.Current;
            if (token == null || (token.Type != 9 && token.Type != 16))
            {
                return false;
            }
            if (!allowKeywords && token.Type == 9 && IsClauseWord(token.Word))
            {
                CharClassifier.Token following = Lexer.TokenAt(Lexer.Position + 1);
                bool function = following != null && following.Type == 11 &&
                    (String.Compare(token.Word, "left", true) == 0 || String.Compare(token.Word, "right", true) == 0);
                if (!function)
                {
                    return false;
                }
            }
            currentNode = TakeToken(1016);
            return true;
        }

        private static bool IsClauseWord(string word)
        {
            for (int index = 0; index < ClauseWords.Length; index++)
            {
                if (String.Compare(word, ClauseWords[index], true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes a run of tokens whose types are not in stopTypes as one unknown (1016) node.
        /// </summary>
        private bool MatchTokenRun(int[] stopTypes)
        {
            currentNode = null;
            StringBuilder run = new StringBuilder();
            int start = Lexer.Position;
            while (Lexer.Position < Lexer.Count && Array.IndexOf(stopTypes, Lexer.CurrentType) < 0)
            {
                CharClassifier.Token token = Lexer.Current;
                run.Append(token.Text).Append(token.Trailing);
                Lexer.Position++;
            }
            if (Lexer.Position == start)
            {
                return false;
            }
            currentNode = new ParseNode(1016, run.ToString());
            return true;
        }

        /// <summary>
        /// A string or number literal.
        /// </summary>
        private bool MatchLiteral()
        {
            return this.MatchToken(4, 1016, false) || this.MatchToken(6, 1016, false);
        }

        /// <summary>
        /// Any other operator sign.
        /// </summary>
        private bool MatchOperator()
        {
            return this.MatchToken(14, 1016, false);
        }

        /// <summary>
        /// Opening brace of an escape.
        /// </summary>
        private bool MatchEscapeOpen(int support)
        {
            return this.MatchToken(10, 1016, false);
        }

        /// <summary>
        /// Closing brace of an escape.
        /// </summary>
        private bool MatchEscapeClose(int support)
        {
            return this.MatchToken(12, 1016, false);
        }

        /// <summary>
        /// Keyword of a timestamp escape.
        /// </summary>
        private bool MatchTimestampKeyword(int support)
        {
            return this.MatchKeyword("ts", false);
        }

        /// <summary>
        /// Keyword of a time escape.
        /// </summary>
        private bool MatchTimeKeyword(int support)
        {
            return this.MatchKeyword("t", false);
        }

        /// <summary>
        /// Keyword of a date escape.
        /// </summary>
        private bool MatchDateKeyword(int support)
        {
            return this.MatchKeyword("d", false);
        }

        /// <summary>
        /// Name after EXT in an extension escape.
        /// </summary>
        private bool MatchExtensionName()
        {
            return this.MatchName(true);
        }

        /// <summary>
        /// Rest of an escape up to and with its closing brace, added to node.
        /// </summary>
        private bool ParseEscapeRest(ParseNode node, int support)
        {
            SkipUntil(support);
            node.AddChild(currentNode);
            CharClassifier.Token last = Lexer.TokenAt(Lexer.Position - 1);
            return last != null && last.Type == 12;
        }

        /// <summary>
        /// Procedure name, optional argument list and closing brace of a call escape, added to node.
        /// </summary>
        private bool ParseCallRest(ParseNode node, int support)
        {
            if (ParseTableName())
            {
                node.AddChild(currentNode);
                if (ParseParenthesizedTokens())
                {
                    node.AddChild(currentNode);
                }
                if (this.MatchEscapeClose(support))
                {
                    node.AddChild(currentNode);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Function escape {fn ...}.
        /// </summary>
        private bool ParseFunctionEscape()
        {
            return ParseKeywordEscape(8200, "fn");
        }

        /// <summary>
        /// Outer join escape {oj ...}.
        /// </summary>
        private bool ParseOuterJoinEscape()
        {
            return ParseKeywordEscape(8208, "oj");
        }

        private bool ParseKeywordEscape(int kind, string keyword)
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            int support = GetSupportLevel(kind);
            if (this.MatchEscapeOpen(support))
            {
                ParseNode node = new ParseNode(kind);
                node.AddChild(currentNode);
                if (this.MatchKeyword(keyword, false))
                {
                    node.AddChild(currentNode);
                    if (this.ParseEscapeRest(node, support))
                    {
                        currentNode = node;
                        flag = true;
                    }
                }
            }
            if (!flag)
            {
                Lexer.Position = position;
                currentNode = null;
            }
            return flag;
        }

        /// <summary>
        /// Join operator of a joined table: [NATURAL] [INNER | LEFT/RIGHT/FULL [OUTER] | CROSS] JOIN.
        /// The words are chained under the first one.
        /// </summary>
        private bool MatchJoinOperator(ParseNode tableNode)
        {
            currentNode = null;
            int position = Lexer.Position;
            ParseNode first = null;
            if (MatchInner() || MatchCross())
            {
                first = currentNode;
            }
            else if (MatchLeft() || MatchRight() || MatchFull())
            {
                first = currentNode;
                if (MatchOuter())
                {
                    first.AddChild(currentNode);
                }
            }
            if (MatchJoin())
            {
                if (first == null)
                {
                    first = currentNode;
                }
                else
                {
                    first.AddChild(currentNode);
                }
                currentNode = first;
                return true;
            }
            Lexer.Position = position;
            currentNode = null;
            return false;
        }
    }
}
