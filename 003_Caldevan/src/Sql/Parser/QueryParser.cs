/*
 * Turns SQL text into a ParseNode tree by recursive descent over the tokens a CharClassifier
 * produces. Parse tokenizes the text, and BuildTree picks a mode from parseFlags: the value 0
 * keeps the text whole, 1 reads it as raw tokens, and any other value parses a list of statements.
 * Each statement is tried as SELECT, INSERT, UPDATE, DELETE and CREATE TABLE, and finally as raw
 * tokens. Individual bits of parseFlags switch features on, and escape sequences ask the
 * QueryBuilder context for a support level through GetSupportLevel. As parts are recognized they
 * are handed to the SqlStatement in Builder when one is set, and FROM tables can be recorded in
 * ScratchList.
 */
namespace MiviTra.Parser
{
    using System.Collections;
    using Core.Common;

    /// <summary>
    /// SQL 文を構文解析し、トークンツリーを生成するパーサー。
    /// </summary>
    internal sealed partial class QueryParser
    {
        #region フィールド

        internal const string RevisionTag = "$Revision$";

        /// <summary>解析結果を受け取る文オブジェクト</summary>
        internal SqlStatement Builder;

        /// <summary>字句解析器</summary>
        internal CharClassifier Lexer;

        /// <summary>現在のトークンツリー</summary>
        private ParseNode currentNode;

        /// <summary>
        /// Table records gathered while parsing a FROM list when bit 16 of parseFlags is set. Each
        /// entry is an object[2]: index 0 holds the table-name node and index 1 the alias node, or
        /// null when none was stored. Methods that may backtrack note Count on entry and call
        /// RemoveRange back to that count on failure, so entries from an abandoned alternative do
        /// not remain. ParseSelect decides whether the list exists at all.
        /// </summary>
        internal ArrayList ScratchList;

        /// <summary>
        /// When true, IsJoinKeywordAhead returns false at once, so ParseTableList records every
        /// table it sees in ScratchList even when a join keyword follows the name or alias.
        /// </summary>
        internal bool SkipJoinCheck;

        /// <summary>
        /// Feature bits tested throughout. Bit 1 enables MatchParameterMarker and bit 2 enables
        /// ParseEscapeSequence and can enable ParseSelect. Bit 4 enables ParseSelect, ParseInsert,
        /// ParseUpdate and ParseDelete, bit 8 enables structured search conditions, and bit 16
        /// enables ScratchList, FROM table lists and comma-separated tables. BuildTree compares the
        /// whole value with 0 and 1, so those two exact values select the raw modes and any other
        /// value, such as 4 or 5, runs the statement parser.
        /// </summary>
        private int parseFlags;

        /// <summary>
        /// Lets ParseInsert accept INSERT followed directly by a table name; when INTO is present
        /// it is still matched and added to the tree.
        /// </summary>
        private bool allowOmittedInto;

        /// <summary>
        /// Source of support levels for escape kinds through GetSupportLevel. It may be null, in
        /// which case every level is 0 except key 8208 under bit 16.
        /// </summary>
        private QueryBuilder context;

        /// <summary>
        /// Passed unchanged to CharClassifier.Tokenize on every Parse call.
        /// </summary>
        private TokenKind tokenType;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// 初期化を行います。
        /// </summary>
        /// <param name="val">SQLバリエーションサポートの機能を提供するオブジェクト</param>
        /// <param name="flag">SQLパーサの構文チェックフラグ</param>
        /// <param name="flag1">INSERT 文で INTO を省略できるかどうか</param>
        /// <param name="m">字句解析器に渡すトークン情報</param>
        internal QueryParser(QueryBuilder val, int flag, bool flag1, TokenKind m)
        {
            context = val;
            parseFlags = flag;
            allowOmittedInto = flag1;
            tokenType = m;
        }

        #endregion

        #region 公開メソッド

        /// <summary>
        /// 解析結果を受け取る文オブジェクトを設定します。
        /// </summary>
        /// <param name="val">文オブジェクト</param>
        internal void SetBuilder(SqlStatement val)
        {
            Builder = val;
        }

        /// <summary>
        /// SQL 文を構文解析し、トークンツリーを返します。
        /// </summary>
        /// <param name="val">SQL文</param>
        /// <returns>解析されたトークンツリー。解析できない場合は SQL 文全体を保持するノード。</returns>
        internal ParseNode Parse(string val, char flag)
        {
            ParseNode tree = null;
            // A fresh CharClassifier is built on each call, so Lexer.Position and the token stream
            // always belong to the text in val. The quote character, flag and tokenType are all
            // handed to Tokenize.
            Lexer = new CharClassifier();
            Lexer.Tokenize(val, '\'', flag, tokenType);
            // The reset runs after tokenizing, so it applies to the new lexer, and currentNode no
            // longer holds a subtree from a previous call.
            ResetState();
            if (BuildTree())
            {
                tree = currentNode;
            }
            else
            {
                // When BuildTree reports failure the caller still gets a tree: a single kind-1016
                // node holding the original SQL text unchanged.
                tree = new ParseNode(1016, val);
            }
            return tree;
        }

        #endregion

        #region プライベートメソッド

        private void ResetState()
        {
            this.Rewind();
            currentNode = null;
        }

        /// <summary>
        /// SQL文の構文解析を行います。
        /// </summary>
        /// <returns>構文エラーがあるときは false 無いときは true を返します。</returns>
        private bool BuildTree()
        {
            bool flag = false;
            currentNode = null;
            // Kind 1001 is the root in every mode; the mode's result is attached as its one child.
            ParseNode root = new ParseNode(1001);
            // Exact comparison: value 0 reads no tokens and stores the whole text from
            // Lexer.GetText() under a kind-1006 node, so this mode always succeeds.
            if (parseFlags == 0)
            {
                ParseNode raw = new ParseNode(1006);
                raw.AddChild(new ParseNode(1016, Lexer.GetText()));
                root.AddChild(raw);
                currentNode = root;
                flag = true;
            }
            else if (parseFlags == 1)
            {
                // Value 1 treats the whole input as a raw token run. ParseRawText always returns
                // true, so this branch also always succeeds.
                if (ParseRawText())
                {
                    root.AddChild(currentNode);
                    currentNode = root;
                    flag = true;
                }
            }
            else
            {
                // Every other value parses statements and their separators. ParseQueryList returns
                // nothing, so the root is built and the mode succeeds whatever chain head it left
                // in currentNode.
                ParseQueryList();
                root.AddChild(currentNode);
                currentNode = root;
                flag = true;
            }
            if (!flag)
            {
                currentNode = null;
            }
            return flag;
        }

        /// <summary>
        /// SQL文の構文解析を行います。
        /// </summary>
        /// <returns>構文エラーがあるときは false 無いときは true を返します。</returns>
        private bool ParseQuery()
        {
            bool flag = false;
            currentNode = null;
            // Alternatives are tried in this order and the first success wins. ParseRawText is
            // last and always succeeds, so input that fits none of the structured forms is still
            // accepted; a statement starting with GRANT, for example, becomes kind 1002 over kind
            // 1006.
            if (ParseSelectStatement() || ParseInsert() || ParseUpdate() || ParseDelete() || ParseCreateTable() || ParseRawText())
            {
                ParseNode node = new ParseNode(1002);
                node.AddChild(currentNode);
                currentNode = node;
                flag = true;
            }
            if (!flag)
            {
                currentNode = null;
            }
            return flag;
        }

        /// <summary>
        /// Links statements and their separators into one sibling chain. The loop ends only when
        /// AtEnd() returns true.
        /// </summary>
        private void ParseQueryList()
        {
            bool flag = false;
            currentNode = null;
            ParseNode list = null;
            bool more = true;
            while (more)
            {
                // ParseQuery ends with ParseRawText, so it succeeds on every pass. The first
                // statement becomes the head of the chain, and later statements and separators are
                // appended to that head.
                if (ParseQuery())
                {
                    if (list == null)
                    {
                        list = currentNode;
                    }
                    else
                    {
                        list.AppendSibling(currentNode);
                    }
                    // ParseSeparator returns true whether or not a type-15 token follows, so this
                    // branch runs after every statement. currentNode is then the kind-1015 wrapper
                    // when a separator was found.
                    if (ParseSeparator())
                    {
                        list.AppendSibling(currentNode);
                        // The list ends once the end of input is reached after a statement and its
                        // separator attempt; otherwise the loop reads the next statement from the
                        // current position.
                        if (this.AtEnd())
                        {
                            list.AppendSibling(currentNode);
                            flag = true;
                            more = false;
                        }
                    }
                }
                else if (this.AtEnd())
                {
                    flag = true;
                    more = false;
                }
            }
            // On success currentNode is the head of the sibling chain, not a wrapper node;
            // BuildTree attaches that head under the root.
            if (flag)
            {
                currentNode = list;
            }
            else
            {
                currentNode = null;
            }
        }

        /// <summary>
        /// Optional separator: it wraps a type-15 token in kind 1015 when one is present and
        /// returns true either way.
        /// </summary>
        private bool ParseSeparator()
        {
            currentNode = null;
            if (MatchSeparator())
            {
                ParseNode node = new ParseNode(1015);
                node.AddChild(currentNode);
                currentNode = node;
            }
            return true;
        }

        private bool ParseCreateTable()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            // CREATE and TABLE must both match. The rest of the statement is then read as a
            // generic token run that needs at least one token, with option true passed through to
            // MatchName.
            if (MatchCreateTable())
            {
                ParseNode node = new ParseNode(1039);
                node.AddChild(currentNode);
                if (ParseTokens(true, true, null))
                {
                    node.AddChild(currentNode);
                    currentNode = node;
                    flag = true;
                }
            }

            if (!flag)
            {
                currentNode = null;
                Lexer.Position = position;
            }

            return flag;
        }

        /// <summary>
        /// Lexer.Position is the only state that backtracking restores. Each parser saves it on entry and
        /// writes it back on failure, so the next alternative starts at the same token. currentNode
        /// acts as a shared out-value: every Match/Parse call overwrites it, so a caller must
        /// attach it before making the next call.
        /// </summary>
        private bool ParseSelectStatement()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            if (ParseSelect())
            {
                ParseNode node = new ParseNode(1003);
                node.AddChild(currentNode);
                // ORDER BY and FOR are optional: each returns true when its keyword is absent, so
                // a plain SELECT still yields a kind-1003 node. A FOR keyword that starts none of
                // the accepted forms fails the whole statement, and the position is rewound.
                if (ParseOrderByClause())
                {
                    node.AddChild(currentNode);
                    if (ParseForClause())
                    {
                        node.AddChild(currentNode);
                        currentNode = node;
                        flag = true;
                    }
                }
            }

            if (!flag)
            {
                currentNode = null;
                Lexer.Position = position;
            }

            return flag;
        }

        private bool ParseSelect()
        {
            // Entry test: SELECT is parsed when bit 4 is set, or when bit 2 is set and
            // GetSupportLevel(8208) is 2. For example, parseFlags 18 (bits 2 and 16) qualifies
            // because bit 16 makes that level 2. parseFlags 2 with a null context gets level 0 and
            // returns false before any token is read.
            if ((parseFlags & 4) == 0 && ((parseFlags & 2) == 0 || !(GetSupportLevel(8208) == 2)))
            {
                return false;
            }
            else
            {
                bool flag = false;
                currentNode = null;
                ArrayList arraylist = null;
                if (MatchSelect())
                {
                    // With bit 16 set, the first SELECT to run finds ScratchList null, so it
                    // creates the list and keeps it in arraylist. A nested SELECT reached through
                    // ParseTokens, ParseSubquery or ParseSetOperand finds the list already present
                    // and sets it to null, so tables inside the nested query are not recorded.
                    if ((parseFlags & 16) != 0)
                    {
                        if (ScratchList == null)
                        {
                            ScratchList = new ArrayList();
                            arraylist = ScratchList;
                        }
                        else
                        {
                            ScratchList = null;
                        }
                    }
                    ParseNode node = new ParseNode(1022);
                    node.AddChild(currentNode);
                    // Clauses must appear in this order. FROM, WHERE, GROUP BY, HAVING and the set
                    // operation each return true when their keyword is absent, so only the select
                    // list is required after SELECT.
                    if (ParseList())
                    {
                        node.AddChild(currentNode);
                        if (ParseFromClause())
                        {
                            node.AddChild(currentNode);
                            if (ParseWhereClause())
                            {
                                node.AddChild(currentNode);
                                if (ParseGroupByClause())
                                {
                                    node.AddChild(currentNode);
                                    if (ParseHavingClause())
                                    {
                                        node.AddChild(currentNode);
                                        if (ParseSetOperation())
                                        {
                                            node.AddChild(currentNode);
                                            currentNode = node;
                                            flag = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // On success ScratchList is set to arraylist. Trace with bit 16: the outer SELECT
                // creates list L, a subquery sets the field to null and on its own success sets it
                // to null again, and the outer success then puts L back. A SELECT without bit 16
                // leaves ScratchList null. On failure the field keeps whatever the inner calls
                // left.
                if (flag)
                {
                    ScratchList = arraylist;
                }
                else
                {
                    currentNode = null;
                }
                return flag;
            }
        }

        private bool ParseDelete()
        {
            if ((parseFlags & 4) == 0)
            {
                return false;
            }
            else
            {
                bool flag = false;
                currentNode = null;
                int position = Lexer.Position;
                if (MatchDelete())
                {
                    ParseNode node = new ParseNode(1048);
                    node.AddChild(currentNode);
                    // FROM after DELETE is optional; when it is present its token is kept as a
                    // child before the table name.
                    if (MatchFrom())
                    {
                        node.AddChild(currentNode);
                    }
                    if (ParseTableName())
                    {
                        node.AddChild(currentNode);
                        // ParseWhereClause succeeds when WHERE is absent, so DELETE with only a
                        // table name succeeds, with an empty kind-1009 node as its last child.
                        // ParseTableName does not rewind, so the rewind below covers its failures
                        // too.
                        if (ParseWhereClause())
                        {
                            node.AddChild(currentNode);
                            currentNode = node;
                            flag = true;
                        }
                    }
                }

                if (!flag)
                {
                    currentNode = null;
                    Lexer.Position = position;
                }

                return flag;
            }
        }

        private bool ParseInsert()
        {
            if ((parseFlags & 4) == 0)
            {
                return false;
            }
            else
            {
                bool flag = false;
                currentNode = null;
                int position = Lexer.Position;
                if (MatchInsert())
                {
                    ParseNode node = new ParseNode(1004);
                    node.AddChild(currentNode);
                    // MatchInto runs before the check, so an INTO token is consumed whenever it is
                    // present. With allowOmittedInto false, a missing INTO fails the statement and
                    // the position is rewound below.
                    bool hasInto = MatchInto();
                    if (hasInto || allowOmittedInto)
                    {
                        if (hasInto)
                        {
                            node.AddChild(currentNode);
                        }
                        if (ParseTableName())
                        {
                            // Builder receives the table-name node as soon as it is parsed. If a
                            // later step fails, the lexer is rewound, but the Builder calls
                            // already made stay made.
                            if (Builder != null)
                            {
                                Builder.SetHeaderTree(currentNode);
                            }
                            node.AddChild(currentNode);
                            // ParseColumnList always returns true. Its node, kind 1016 around a
                            // parenthesized group when there is one, is what SetValuesTree
                            // receives.
                            if (ParseColumnList())
                            {
                                if (Builder != null)
                                {
                                    Builder.SetValuesTree(currentNode);
                                }
                                node.AddChild(currentNode);
                                // Three sources can follow the column list, tried in order: VALUES
                                // with a parenthesized token group, a parenthesized SELECT, or
                                // DEFAULT VALUES. Once VALUES matches, a bad group fails the
                                // statement without trying the others. For INSERT INTO t (a)
                                // VALUES (1) the children are INSERT, INTO, the table, the column
                                // list, VALUES and the value group, and SetColumnsTree receives
                                // that group. An INSERT ... SELECT without parentheses fails all
                                // three, because ParseSubquery needs an opening token.
                                if (MatchValues())
                                {
                                    node.AddChild(currentNode);
                                    if (ParseParenthesizedTokens())
                                    {
                                        if (Builder != null)
                                        {
                                            Builder.SetColumnsTree(currentNode);
                                        }
                                        node.AddChild(currentNode);
                                        currentNode = node;
                                        flag = true;
                                    }
                                }
                                else if (ParseSubquery())
                                {
                                    node.AddChild(currentNode);
                                    currentNode = node;
                                    flag = true;
                                }
                                else if (MatchDefault())
                                {
                                    node.AddChild(currentNode);
                                    if (MatchValues())
                                    {
                                        node.AddChild(currentNode);
                                        currentNode = node;
                                        flag = true;
                                    }
                                }
                            }
                        }
                    }
                }
                if (!flag)
                {
                    currentNode = null;
                    Lexer.Position = position;
                }
                return flag;
            }
        }

        private bool ParseUpdate()
        {
            if ((parseFlags & 4) == 0)
            {
                return false;
            }
            else
            {
                bool flag = false;
                currentNode = null;
                int position = Lexer.Position;
                if (MatchUpdate())
                {
                    ParseNode node = new ParseNode(1005);
                    node.AddChild(currentNode);
                    if (ParseTableName())
                    {
                        if (Builder != null)
                        {
                            Builder.SetHeaderTree(currentNode);
                        }
                        node.AddChild(currentNode);
                        // SET must follow the table name. The assignments are read by ParseList as
                        // one token run wrapped in kind 1014, and that node goes to SetUpdateTree
                        // before WHERE is tried.
                        if (MatchSet())
                        {
                            node.AddChild(currentNode);
                            if (ParseList())
                            {
                                if (Builder != null)
                                {
                                    Builder.SetUpdateTree(currentNode);
                                }
                                node.AddChild(currentNode);
                                if (ParseWhereClause())
                                {
                                    node.AddChild(currentNode);
                                    currentNode = node;
                                    flag = true;
                                }
                            }
                        }
                    }
                }
                if (!flag)
                {
                    currentNode = null;
                    Lexer.Position = position;
                }
                return flag;
            }
        }

        private bool ParseTableName()
        {
            bool flag = false;
            // Accepts a dotted name: a name, then any number of groups of one or more periods each
            // followed by a name. For a.b.c the kind-1016 node gets a, ., b, ., c. a..b is
            // accepted because the inner loop consumes consecutive periods, while a. followed by
            // something that is not a name fails.
            if (this.MatchName(false))
            {
                ParseNode node = new ParseNode(1016);
                node.AddChild(currentNode);
                while (true)
                {
                    if (MatchPeriod())
                    {
                        node.AddChild(currentNode);
                        while (MatchPeriod())
                        {
                            node.AddChild(currentNode);
                        }
                        if (this.MatchName(false))
                        {
                            node.AddChild(currentNode);
                        }
                        else
                        {
                            flag = false;
                            break;
                        }
                    }
                    else
                    {
                        // After the last name, a type-15 token and the one token after it,
                        // whatever it is, are taken into the table-name node.
                        if (MatchSeparator())
                        {
                            node.AddChild(currentNode);
                            this.MatchAnyToken();
                            node.AddChild(currentNode);
                            currentNode = node;
                            flag = true;
                            break;
                        }
                        currentNode = node;
                        flag = true;
                        break;
                    }
                }
            }

            // Unlike most parsers here, this one never restores Lexer.Position on failure.
            // ParseDelete, ParseInsert, ParseUpdate and ParseTableList each save and restore it
            // around the call.
            if (!flag)
            {
                currentNode = null;
            }

            return flag;
        }

        private bool ParseRawText()
        {
            currentNode = null;
            ParseNode node = new ParseNode(1006);
            // Reads to the end of input and wraps the chain in kind 1006; no input makes this
            // fail, so it serves as the last resort in ParseQuery and BuildTree.
            CollectRemainingTokens();
            node.AddChild(currentNode);
            currentNode = node;
            return true;
        }

        /// <summary>
        /// Collects tokens until AtEnd() returns true. list keeps the head of the chain, and last keeps
        /// the newest tail so that tokens stay in order.
        /// </summary>
        private void CollectRemainingTokens()
        {
            currentNode = null;
            bool flag = false;
            ParseNode list = null;
            ParseNode last = null;
            // Token types passed to MatchTokenRun(int[]) in each pass.
            int[] skipped = new int[] { 8, 18, 19, 10, 11, 1 };
            while (!flag)
            {
                if (this.MatchTokenRun(skipped))
                {
                    if (list == null)
                    {
                        list = currentNode;
                    }
                    else
                    {
                        if (last == null)
                            list.AppendSibling(currentNode);
                        else
                            last.AppendSibling(currentNode);
                        last = currentNode;
                    }
                    // Cleared after chaining so that the AtEnd branch below does not append the
                    // same run node a second time.
                    currentNode = null;
                }
                if (this.AtEnd())
                {
                    if (list == null)
                    {
                        list = currentNode;
                    }
                    else
                    {
                        if (last == null)
                            list.AppendSibling(currentNode);
                        else
                            last.AppendSibling(currentNode);
                        last = currentNode;
                    }
                    currentNode = list;
                    flag = true;
                }
                else
                {
                    // Parameter markers, escape sequences and parenthesized groups are tried
                    // before the MatchAnyToken fallback, so each stays one subtree instead of
                    // being split into loose tokens.
                    if (!MatchParameterMarker() && !ParseEscapeSequence() && !ParseParenthesizedTokens())
                    {
                        this.MatchAnyToken();
                    }
                    if (list == null)
                    {
                        list = currentNode;
                    }
                    else
                    {
                        if (last == null)
                            list.AppendSibling(currentNode);
                        else
                            last.AppendSibling(currentNode);
                        last = currentNode;
                    }
                }
            }
        }

        private bool ParseList()
        {
            bool flag = false;
            currentNode = null;

            // The run is required, so this fails only when the first token matches none of the
            // ParseTokens alternatives; on success the chain is wrapped in kind 1014.
            if (ParseTokens(true, false, null))
            {
                ParseNode node = new ParseNode(1014);
                node.AddChild(currentNode);
                currentNode = node;
                flag = true;
            }

            if (!flag)
            {
                currentNode = null;
            }

            return flag;
        }

        private bool ParseFromClause()
        {
            bool flag = false;
            currentNode = null;
            if (MatchFrom())
            {
                ParseNode node = new ParseNode(1008);
                // The ScratchList size is noted before the table-list attempt, so entries that
                // attempt adds can be dropped if the generic list is used instead.
                int row_count = 0;
                if (ScratchList != null)
                {
                    row_count = ScratchList.Count;
                }
                node.AddChild(currentNode);
                if ((parseFlags & 16) != 0)
                {
                    // With bit 16, an outer-join escape or a structured table list is tried first.
                    // Without the bit, or when both fail, the clause is read as a generic
                    // kind-1014 list.
                    if (ParseOuterJoinEscape() || ParseTableList())
                    {
                        node.AddChild(currentNode);
                        currentNode = node;
                        flag = true;
                    }
                }
                if (!flag)
                {
                    if (ScratchList != null)
                    {
                        ScratchList.RemoveRange(row_count, ScratchList.Count - row_count);
                    }
                    if (ParseList())
                    {
                        node.AddChild(currentNode);
                        currentNode = node;
                        flag = true;
                    }
                }
            }
            else
            {
                // A missing FROM is not an error: the clause reports success, so a select list
                // with no FROM still parses.
                flag = true;
            }

            if (!flag)
            {
                currentNode = null;
            }

            return flag;
        }

        private bool ParseWhereClause()
        {
            bool flag = false;
            currentNode = null;
            // The kind-1009 node is created first, so an absent WHERE still yields an empty node
            // rather than null; ParseDelete and ParseUpdate therefore always end with a where
            // node.
            ParseNode node = new ParseNode(1009);
            if (MatchWhere())
            {
                node.AddChild(currentNode);
                // After WHERE a condition is required; if none can be read, the clause fails, and
                // so does the statement that called it.
                if (ParseSearchCondition())
                {
                    node.AddChild(currentNode);
                    currentNode = node;
                    flag = true;
                }
            }
            else
            {
                currentNode = node;
                flag = true;
            }

            if (!flag)
            {
                currentNode = null;
            }

            return flag;
        }

        private bool ParseSearchCondition()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            ParseNode node = new ParseNode(1041);
            // Structured form only with bit 8: an optional NOT, one predicate and an optional
            // tail, or else a parenthesized condition followed by an optional tail.
            if ((parseFlags & 8) != 0)
            {
                if (MatchNot())
                {
                    node.AddChild(currentNode);
                }
                if (ParsePredicate())
                {
                    node.AddChild(currentNode);
                    flag = true;
                    // Once a predicate has matched, the tail does not affect success; its node is
                    // attached only when it returns true.
                    if (ParseConditionTail())
                    {
                        node.AddChild(currentNode);
                    }
                }
                else
                {
                    // The parenthesized alternative restarts from the saved position, before any
                    // NOT. It recurses for the inner condition and then needs a type-13 token, the
                    // type MatchCloseParen accepts.
                    Lexer.Position = position;
                    if (MatchOpenParen())
                    {
                        node.AddChild(currentNode);
                        if (ParseSearchCondition())
                        {
                            node.AddChild(currentNode);
                            if (MatchCloseParen())
                            {
                                flag = true;
                                node.AddChild(currentNode);
                                if (ParseConditionTail())
                                {
                                    node.AddChild(currentNode);
                                }
                            }
                        }
                    }
                }
            }
            // Fallback, used when bit 8 is clear or the structured parse failed: the condition is
            // read again from the start as a plain token run. currentNode is then the head of that
            // run, not a kind-1041 node, so the shape callers get depends on the flags.
            if (!flag)
            {
                Lexer.Position = position;
                if (ParseTokens(true, false, null))
                {
                    flag = true;
                }
                else
                {
                    Lexer.Position = position;
                }
            }
            else
            {
                currentNode = node;
            }
            return flag;
        }

        private bool ParseConditionTail()
        {
            bool flag = false;
            ParseNode node = new ParseNode(1016);
            // An optional IS [NOT] TRUE/FALSE/UNKNOWN test comes first. AND or OR must then be
            // followed by a full condition, read through ParseSearchCondition, so connectives nest
            // to the right. For a = 1 AND b = 2 OR c = 3, the first 1041 holds a = 1 and a tail
            // with AND and a second 1041, whose own tail holds OR and a third 1041.
            if (ParseTruthTest())
            {
                node.AddChild(currentNode);
                flag = true;
            }
            if (MatchAnd() || MatchOr())
            {
                node.AddChild(currentNode);
                if (ParseSearchCondition())
                {
                    node.AddChild(currentNode);
                    flag = true;
                }
                else
                {
                    // A connective without a following condition makes the whole tail fail, even
                    // if a truth test matched before it.
                    flag = false;
                }
            }
            if (flag)
            {
                currentNode = node;
            }
            else
            {
                currentNode = null;
            }
            return flag;
        }

        private bool ParseTruthTest()
        {
            bool flag = false;
            int position = Lexer.Position;
            ParseNode node = new ParseNode(1016);
            // IS must be followed by TRUE, FALSE or UNKNOWN, optionally after NOT. IS NULL fails
            // here and is rewound; ParseNullTest reads that form inside ParsePredicate.
            if (MatchIs())
            {
                node.AddChild(currentNode);
                if (MatchNot())
                {
                    node.AddChild(currentNode);
                }
                if (MatchTrue())
                {
                    node.AddChild(currentNode);
                    flag = true;
                }
                else if (MatchFalse())
                {
                    node.AddChild(currentNode);
                    flag = true;
                }
                else if (MatchUnknown())
                {
                    node.AddChild(currentNode);
                    flag = true;
                }
            }
            if (flag)
            {
                currentNode = node;
            }
            else
            {
                currentNode = null;
                Lexer.Position = position;
            }
            return flag;
        }

        private bool ParsePredicate()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            ParseNode node = new ParseNode(1042);
            // Predicate forms are tried in a fixed order: comparison, BETWEEN, IN, LIKE, then IS
            // [NOT] NULL. Each form starts by reading an operand up to its own stop tokens. When
            // its operator does not follow, the form fails and the next one reads the same operand
            // again from the saved position.
            if (ParseComparison())
            {
                node.AddChild(currentNode);
                flag = true;
            }
            else
            {
                Lexer.Position = position;
                if (ParseBetween())
                {
                    node.AddChild(currentNode);
                    flag = true;
                }
                else
                {
                    Lexer.Position = position;
                    if (ParseInPredicate())
                    {
                        node.AddChild(currentNode);
                        flag = true;
                    }
                    else
                    {
                        Lexer.Position = position;
                        if (ParseLikePredicate())
                        {
                            node.AddChild(currentNode);
                            flag = true;
                        }
                        else if (ParseNullTest())
                        {
                            node.AddChild(currentNode);
                            flag = true;
                        }
                    }
                }
            }
            if (!flag)
            {
                Lexer.Position = position;
            }
            else
            {
                // Whichever form matched is wrapped in kind 1042.
                currentNode = node;
            }
            return flag;
        }

        private bool ParseNullTest()
        {
            bool flag = false;
            int position = Lexer.Position;
            // The left operand ends at IS. x IS NOT NULL gives a kind-1016 node with the operand,
            // IS, NOT and NULL, while x IS TRUE fails here because NULL is required.
            object[] stopTokens = new object[] { "is" };
            ParseNode node = null;
            if (ParseOperandUntil(stopTokens))
            {
                node = new ParseNode(1016);
                node.AddChild(currentNode);
                if (MatchIs())
                {
                    node.AddChild(currentNode);
                    if (MatchNot())
                    {
                        node.AddChild(currentNode);
                    }
                    if (MatchNull())
                    {
                        node.AddChild(currentNode);
                        flag = true;
                    }
                }
            }
            if (flag)
            {
                currentNode = node;
            }
            else
            {
                currentNode = null;
                Lexer.Position = position;
            }
            return flag;
        }

        private bool ParseComparison()
        {
            bool flag = false;
            int position = Lexer.Position;
            object[] stopTokens = new object[] { 3, 7 };
            // The left operand ends at a type-3 or type-7 token, the two types MatchComparison
            // accepts. A stop token ends a run with success, so input that starts with the
            // operator gives an operand node with no tokens.
            if (ParseOperandUntil(stopTokens))
            {
                ParseNode node = new ParseNode(1043);
                node.AddChild(currentNode);
                if (MatchComparison())
                {
                    node.AddChild(currentNode);
                    // The right operand ends at type 13, the type MatchCloseParen accepts, so a
                    // comparison inside parentheses leaves the closing token for
                    // ParseSearchCondition.
                    object[] endTokens = new object[] { 13 };
                    if (ParseOperandUntil(endTokens))
                    {
                        node.AddChild(currentNode);
                        flag = true;
                    }
                }
                // currentNode is set here even when the operator or right operand failed; the
                // check below then clears it.
                currentNode = node;
            }
            if (!flag)
            {
                Lexer.Position = position;
                currentNode = null;
            }
            return flag;
        }

        private bool ParseBetween()
        {
            bool flag = false;
            int position = Lexer.Position;
            // The left operand stops at NOT or BETWEEN, and the lower bound stops at AND. For x
            // NOT BETWEEN 1 AND 5, the kind-1044 node gets operand x, NOT, BETWEEN, operand 1, AND
            // and operand 5. The upper bound stops at type 13.
            object[] stopTokens = new object[] { "not", "between" };
            if (ParseOperandUntil(stopTokens))
            {
                ParseNode node = new ParseNode(1044);
                node.AddChild(currentNode);
                if (MatchNot())
                {
                    node.AddChild(currentNode);
                }
                if (MatchBetween())
                {
                    node.AddChild(currentNode);
                    object[] andTokens = new object[] { "and" };
                    if (ParseOperandUntil(andTokens))
                    {
                        node.AddChild(currentNode);
                        if (MatchAnd())
                        {
                            node.AddChild(currentNode);
                            object[] endTokens = new object[] { 13 };
                            if (ParseOperandUntil(endTokens))
                            {
                                node.AddChild(currentNode);
                                currentNode = node;
                                flag = true;
                            }
                        }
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

        private bool ParseInPredicate()
        {
            bool flag = false;
            ParseNode node = null;
            int position = Lexer.Position;
            object[] stopTokens = new object[] { "in", "not" };
            if (ParseOperandUntil(stopTokens))
            {
                node = new ParseNode(1045);
                node.AddChild(currentNode);
                if (MatchNot())
                {
                    node.AddChild(currentNode);
                }
                if (MatchIn())
                {
                    node.AddChild(currentNode);
                    // A parenthesized SELECT is tried before a value list, so x IN (SELECT ...)
                    // gets a subquery node and x IN (1, 2) falls through to the list branch.
                    if (ParseSubquery())
                    {
                        node.AddChild(currentNode);
                        flag = true;
                    }
                    else if (MatchOpenParen())
                    {
                        // The list gets its own kind-1007 node holding the opening token, each
                        // item operand with the comma after it, and finally the closing token: for
                        // x IN (1, 2), that is open, operand 1, comma, operand 2, close.
                        ParseNode values = new ParseNode(1007);
                        node.AddChild(values);
                        values.AddChild(currentNode);
                        // Items end at type 1 or type 13, the types MatchComma and MatchCloseParen
                        // accept, so the loop can tell whether another item follows.
                        object[] itemTokens = new object[] { 1, 13 };
                        flag = true;
                        bool more = true;
                        do
                        {
                            if (ParseOperandUntil(itemTokens))
                            {
                                values.AddChild(currentNode);
                                if (MatchComma())
                                {
                                    values.AddChild(currentNode);
                                }
                                else if (MatchCloseParen())
                                {
                                    values.AddChild(currentNode);
                                    more = false;
                                }
                                else
                                {
                                    // Anything other than a comma or a closing token after an
                                    // item, or an item that cannot be read, fails the whole
                                    // predicate, and the position is rewound to before the left
                                    // operand.
                                    flag = false;
                                }
                            }
                            else
                            {
                                flag = false;
                            }
                        } while (flag & more);
                    }
                }
            }
            if (flag)
            {
                currentNode = node;
            }
            else
            {
                Lexer.Position = position;
            }
            return flag;
        }

        private bool ParseLikePredicate()
        {
            bool flag = false;
            ParseNode node = null;
            int position = Lexer.Position;
            object[] stopTokens = new object[] { "like", "not" };
            // The left operand stops at LIKE or NOT, so NOT LIKE is seen; the result is kind 1046.
            if (ParseOperandUntil(stopTokens))
            {
                node = new ParseNode(1046);
                node.AddChild(currentNode);
                if (MatchNot())
                {
                    node.AddChild(currentNode);
                }
                if (MatchLike())
                {
                    node.AddChild(currentNode);
                    // The pattern stops at ESCAPE or type 13. The part after ESCAPE is optional
                    // and is filled by MatchAnyToken().
                    object[] patternTokens = new object[] { "escape", 13 };
                    if (ParseOperandUntil(patternTokens))
                    {
                        node.AddChild(currentNode);
                        if (MatchEscape())
                        {
                            node.AddChild(currentNode);
                            this.MatchAnyToken();
                            node.AddChild(currentNode);
                        }
                        // The ESCAPE part is optional: once the pattern is read, the predicate
                        // succeeds whether or not it follows.
                        flag = true;
                    }
                }
            }
            if (flag)
            {
                currentNode = node;
            }
            else
            {
                Lexer.Position = position;
            }
            return flag;
        }

        /// <summary>
        /// Wraps a required token run in kind 1047 and rewinds on failure. ParseTokens succeeds as
        /// soon as a stop token is seen, so the operand can be empty. With stop tokens { 3, 7 } and
        /// input that starts with a type-7 token, the result is a kind-1047 node with no tokens.
        /// </summary>
        private bool ParseOperandUntil(object[] stopTokens)
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            ParseNode node = new ParseNode(1047);
            if (ParseTokens(true, false, stopTokens))
            {
                node.AddChild(currentNode);
                flag = true;
            }
            if (!flag)
            {
                Lexer.Position = position;
            }
            else
            {
                currentNode = node;
            }
            return flag;
        }

        private bool ParseGroupByClause()
        {
            bool flag = false;
            currentNode = null;
            // GROUP BY is optional, but once both keywords match, at least one grouping token is
            // required; otherwise the clause fails.
            if (MatchGroupBy())
            {
                ParseNode node = new ParseNode(1010);
                node.AddChild(currentNode);
                if (ParseTokens(true, false, null))
                {
                    node.AddChild(currentNode);
                    currentNode = node;
                    flag = true;
                }
            }
            else
            {
                flag = true;
            }
            if (!flag)
            {
                currentNode = null;
            }
            return flag;
        }

        private bool ParseHavingClause()
        {
            bool flag = false;
            currentNode = null;
            if (MatchHaving())
            {
                ParseNode node = new ParseNode(1013);
                node.AddChild(currentNode);
                // HAVING goes through ParseSearchCondition, so it has the same structured or flat
                // shape as WHERE, depending on bit 8.
                if (ParseSearchCondition())
                {
                    node.AddChild(currentNode);
                    currentNode = node;
                    flag = true;
                }
            }
            else
            {
                flag = true;
            }
            if (!flag)
            {
                currentNode = null;
            }
            return flag;
        }

        private bool ParseForClause()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            // Three forms are accepted: FOR UPDATE, FOR UPDATE OF followed by a required list, and
            // FOR READ ONLY. The update forms call Builder.SetTrimmed(true) and the read-only form
            // calls SetCached(true). FOR followed by anything else, or OF with no list, rewinds to
            // before FOR and fails, which fails ParseSelectStatement as well.
            if (MatchFor())
            {
                ParseNode node = new ParseNode(1040);
                node.AddChild(currentNode);
                if (MatchUpdate())
                {
                    node.AddChild(currentNode);
                    if (MatchOf())
                    {
                        node.AddChild(currentNode);
                        if (ParseList())
                        {
                            node.AddChild(currentNode);
                            currentNode = node;
                            if (Builder != null)
                            {
                                Builder.SetTrimmed(true);
                            }
                            flag = true;
                        }
                    }
                    else
                    {
                        currentNode = node;
                        if (Builder != null)
                        {
                            Builder.SetTrimmed(true);
                        }
                        flag = true;
                    }
                }
                else if (MatchRead())
                {
                    node.AddChild(currentNode);
                    if (MatchOnly())
                    {
                        node.AddChild(currentNode);
                        currentNode = node;
                        if (Builder != null)
                        {
                            Builder.SetCached(true);
                        }
                        flag = true;
                    }
                }
            }
            else
            {
                // No FOR keyword is not an error.
                flag = true;
            }
            if (!flag)
            {
                currentNode = null;
                Lexer.Position = position;
            }
            return flag;
        }

        private bool ParseSetOperation()
        {
            bool flag = false;
            currentNode = null;
            // UNION, INTERSECT or EXCEPT starts the operation; ALL and CORRESPONDING [BY (...)]
            // are optional, and an operand is then required. ParseSetOperand calls ParseSelect,
            // whose own ParseSetOperation reads the next operator, so in A UNION B EXCEPT C the
            // EXCEPT part nests inside the node for B.
            if (ParseSetOperator())
            {
                ParseNode node = new ParseNode(1011);
                node.AddChild(currentNode);
                // ParseAllOption always returns true, so this step never fails; it only decides
                // what gets attached.
                if (ParseAllOption())
                {
                    node.AddChild(currentNode);
                    if (ParseCorrespondingClause())
                    {
                        node.AddChild(currentNode);
                        if (ParseSetOperand())
                        {
                            node.AddChild(currentNode);
                            currentNode = node;
                            flag = true;
                        }
                    }
                }
            }
            else
            {
                flag = true;
            }
            if (!flag)
            {
                currentNode = null;
            }
            return flag;
        }

        private bool ParseCorrespondingClause()
        {
            bool flag = false;
            currentNode = null;
            if (MatchCorresponding())
            {
                ParseNode node = new ParseNode(1016);
                node.AddChild(currentNode);
                // ParseCorrespondingColumns returns true when BY is absent, so CORRESPONDING alone
                // succeeds; BY without a parenthesized group fails.
                if (ParseCorrespondingColumns())
                {
                    node.AddChild(currentNode);
                    currentNode = node;
                    flag = true;
                }
            }
            else
            {
                flag = true;
            }
            if (!flag)
            {
                currentNode = null;
            }
            return flag;
        }

        private bool ParseCorrespondingColumns()
        {
            bool flag = false;
            currentNode = null;
            if (MatchBy())
            {
                ParseNode node = new ParseNode(1016);
                node.AddChild(currentNode);
                if (ParseParenthesizedTokens())
                {
                    node.AddChild(currentNode);
                    currentNode = node;
                    flag = true;
                }
            }
            else
            {
                currentNode = null;
                flag = true;
            }
            if (!flag)
            {
                currentNode = null;
            }
            return flag;
        }

        private bool ParseSetOperand()
        {
            bool flag = false;
            currentNode = null;
            // A full SELECT is tried first; otherwise any non-empty token run is accepted as the
            // operand, and both results are wrapped in kind 1016.
            if (ParseSelect())
            {
                ParseNode node = new ParseNode(1016);
                node.AddChild(currentNode);
                currentNode = node;
                flag = true;
            }
            else if (ParseTokens(true, false, null))
            {
                ParseNode node = new ParseNode(1016);
                node.AddChild(currentNode);
                currentNode = node;
                flag = true;
            }
            if (!flag)
            {
                currentNode = null;
            }
            return flag;
        }

        private bool ParseOrderByClause()
        {
            bool flag = false;
            currentNode = null;
            if (MatchOrderBy())
            {
                ParseNode node = new ParseNode(1012);
                node.AddChild(currentNode);
                // ORDER BY must be followed by at least one token; the ordering items stay a flat
                // run and are not read as expressions.
                if (ParseTokens(true, false, null))
                {
                    node.AddChild(currentNode);
                    currentNode = node;
                    flag = true;
                }
            }
            else
            {
                flag = true;
            }
            if (!flag)
            {
                currentNode = null;
            }
            return flag;
        }

        /// <summary>
        /// Always returns true; when ALL is present it is wrapped in kind 1016.
        /// </summary>
        private bool ParseAllOption()
        {
            currentNode = null;
            if (MatchAll())
            {
                ParseNode node = new ParseNode(1016);
                node.AddChild(currentNode);
                currentNode = node;
            }
            return true;
        }

        private bool ParseColumnList()
        {
            currentNode = null;
            // The column list is optional: the method returns true with or without a parenthesized
            // group and wraps the group in kind 1016 when there is one.
            if (ParseParenthesizedTokens())
            {
                ParseNode node = new ParseNode(1016);
                node.AddChild(currentNode);
                currentNode = node;
            }
            return true;
        }

        /// <summary>
        /// Leaves the keyword node from MatchUnion, MatchIntersect or MatchExcept in currentNode
        /// for ParseSetOperation to attach.
        /// </summary>
        private bool ParseSetOperator()
        {
            bool flag = false;
            currentNode = null;
            if (MatchUnion())
            {
                flag = true;
            }
            else if (MatchIntersect())
            {
                flag = true;
            }
            else if (MatchExcept())
            {
                flag = true;
            }
            else
            {
                currentNode = null;
            }
            if (!flag)
            {
                currentNode = null;
            }
            return flag;
        }

        /// <summary>
        /// Collects a run of tokens into a sibling chain and leaves its head in currentNode.
        /// stopTokens are checked before each token: an int entry is compared as a token type
        /// through MatchToken(int, 1016, true), and a string entry as a keyword through MatchKeyword(string, true). The
        /// first stop match ends the run with success, even if no token was taken, so currentNode
        /// may be null on a true return. When nothing matches and required is false, the empty run
        /// still succeeds.
        /// </summary>
        private bool ParseTokens(bool required, bool option, object[] stopTokens)
        {
            bool flag = false;
            bool more = true;
            bool stopped = false;
            ParseNode list = null;
            while (more)
            {
                currentNode = null;
                // Stop tokens are checked at the start of every pass, before any alternative, so
                // the alternatives below never consume a stop token. Every entry is tried, even
                // after one has matched.
                if (stopTokens != null)
                {
                    bool matched;
                    for (int index = 0; index < stopTokens.Length; index++)
                    {
                        if (stopTokens[index] is int)
                        {
                            matched = this.MatchToken((int)stopTokens[index], 1016, true);
                        }
                        else
                        {
                            matched = this.MatchKeyword((string)stopTokens[index], true);
                        }
                        if (matched)
                        {
                            stopped = true;
                            more = false;
                            flag = true;
                        }
                    }
                }
                if (!stopped)
                {
                    // Order matters: ParseSubquery comes before ParseParenthesizedTokens, so a
                    // parenthesized SELECT becomes a subquery node. Each parenthesized group is
                    // read whole by an inner call without stop tokens, so stop tokens inside
                    // nested parentheses do not end the outer run.
                    if (this.MatchName(option) || MatchPeriod() || MatchLiteral() || this.MatchOperator() || ParseEscapeSequence() || MatchParameterMarker() || MatchComma() || MatchComparison() || MatchEquals() || ParseSubquery() || ParseParenthesizedTokens())
                    {
                        if (list == null)
                        {
                            list = currentNode;
                        }
                        else
                        {
                            list.AppendSibling(currentNode);
                        }
                        flag = true;
                    }
                    else
                    {
                        // No alternative matched. With required false the run still succeeds,
                        // possibly empty. With required true it succeeds only if something was
                        // collected earlier, because flag keeps its earlier value; for two names
                        // followed by an unmatched token, the result is the chain of those two
                        // names.
                        if (!required)
                        {
                            currentNode = null;
                            flag = true;
                        }
                        more = false;
                    }
                }
            }
            if (!flag)
            {
                currentNode = null;
            }
            else
            {
                currentNode = list;
            }
            return flag;
        }

        private bool ParseParenthesizedTokens()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            if (MatchOpenParen())
            {
                ParseNode node = new ParseNode(1007);
                node.AddChild(currentNode);
                ParseNode open = currentNode;
                // The inner run is optional, so () succeeds. The inner tokens are attached as
                // children of the opening token's node, not of kind 1007, which holds only the
                // opening and closing tokens.
                if (ParseTokens(false, true, null))
                {
                    open.AddChild(currentNode);
                    if (MatchCloseParen())
                    {
                        node.AddChild(currentNode);
                        currentNode = node;
                        flag = true;
                    }
                }
            }
            if (!flag)
            {
                currentNode = null;
                Lexer.Position = position;
            }
            return flag;
        }

        private bool ParseSubquery()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            if (MatchOpenParen())
            {
                ParseNode node = new ParseNode(1007);
                node.AddChild(currentNode);
                ParseNode open = currentNode;
                // Same shape as ParseParenthesizedTokens, but the content must be a SELECT with
                // the closing token directly after it, so (SELECT a FROM t) qualifies and (1, 2)
                // does not.
                if (ParseSelect())
                {
                    open.AddChild(currentNode);
                    if (MatchCloseParen())
                    {
                        node.AddChild(currentNode);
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
        /// Needs bit 2 of parseFlags. MatchEscapeOpen(0) is only a probe: the position is rewound whether or not
        /// it matches. The escape forms are then tried in a fixed order.
        /// </summary>
        private bool ParseEscapeSequence()
        {
            bool flag = false;
            currentNode = null;
            if ((parseFlags & 2) == 0)
            {
                return false;
            }
            else
            {
                int position = Lexer.Position;
                if (this.MatchEscapeOpen(0))
                {
                    Lexer.Position = position;
                }
                else
                {
                    Lexer.Position = position;
                    return false;
                }
                // Each form matches its own opener with its own support level and rewinds on
                // failure, so the next form starts at the same token. The call forms are tried
                // first and the EXT form last.
                if (ParseCallEscape() || ParseFunctionEscape() || ParseOuterJoinEscape() || ParseTimeEscape() || ParseDateEscape() || ParseTimestampEscape() || ParseLikeEscape() || ParseExtEscape())
                {
                    flag = true;
                }
                if (!flag)
                {
                    Lexer.Position = position;
                    currentNode = null;
                }
                return flag;
            }
        }

        private bool ParseExtEscape()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            // The same number is both the key passed to GetSupportLevel and the kind of the
            // resulting node. The level goes to both MatchEscapeOpen and MatchEscapeClose, so the
            // opener and closer are read at the same level.
            int support = GetSupportLevel(8214);
            if (this.MatchEscapeOpen(support))
            {
                ParseNode node = new ParseNode(8214);
                node.AddChild(currentNode);
                // The form needs EXT, an extension name and one literal before the closer; a
                // missing or different part fails it.
                if (MatchExt())
                {
                    node.AddChild(currentNode);
                    if (MatchExtensionName())
                    {
                        node.AddChild(currentNode);
                        if (MatchLiteral())
                        {
                            node.AddChild(currentNode);
                            if (this.MatchEscapeClose(support))
                            {
                                node.AddChild(currentNode);
                                currentNode = node;
                                flag = true;
                            }
                        }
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

        private bool ParseTimeEscape()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            int support = GetSupportLevel(8193);
            if (this.MatchEscapeOpen(support))
            {
                ParseNode node = new ParseNode(8193);
                node.AddChild(currentNode);
                // The keyword check also gets the support level. ParseEscapeRest is given node
                // itself, and on success node becomes the result.
                if (this.MatchTimeKeyword(support))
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

        private bool ParseDateEscape()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            int support = GetSupportLevel(8194);
            if (this.MatchEscapeOpen(support))
            {
                ParseNode node = new ParseNode(8194);
                node.AddChild(currentNode);
                // Same steps as ParseTimeEscape, with key and kind 8194 and MatchDateKeyword.
                if (this.MatchDateKeyword(support))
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

        private bool ParseTimestampEscape()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            int support = GetSupportLevel(8196);
            if (this.MatchEscapeOpen(support))
            {
                ParseNode node = new ParseNode(8196);
                node.AddChild(currentNode);
                // Same steps as ParseTimeEscape, with key and kind 8196 and MatchTimestampKeyword.
                if (this.MatchTimestampKeyword(support))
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

        private bool ParseLikeEscape()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            int support = GetSupportLevel(8212);
            if (this.MatchEscapeOpen(support))
            {
                ParseNode node = new ParseNode(8212);
                node.AddChild(currentNode);
                // The keyword here is ESCAPE, matched by the same MatchEscape used after a LIKE
                // pattern; the node is kind 8212.
                if (MatchEscape())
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

        private bool ParseCallEscape()
        {
            bool flag = false;
            currentNode = null;
            ParseNode node;
            int support;
            int position = Lexer.Position;
            support = GetSupportLevel(8210);
            if (this.MatchEscapeOpen(support))
            {
                node = new ParseNode(8210);
                node.AddChild(currentNode);
                // First form: a parameter marker, a type-7 token and CALL, under kind 8210.
                // MatchParameterMarker needs bit 1, so this form can match only when that bit is
                // set.
                if (MatchParameterMarker())
                {
                    node.AddChild(currentNode);
                    if (MatchEquals())
                    {
                        node.AddChild(currentNode);
                        if (MatchCall())
                        {
                            node.AddChild(currentNode);
                            if (this.ParseCallRest(node, support))
                            {
                                currentNode = node;
                                flag = true;
                            }
                        }
                    }
                }
            }
            if (!flag)
            {
                Lexer.Position = position;
                currentNode = null;
                // Second form, from the same start: CALL directly after the opener, under kind
                // 8209 and with that key's own support level.
                support = GetSupportLevel(8209);
                if (this.MatchEscapeOpen(support))
                {
                    node = new ParseNode(8209);
                    node.AddChild(currentNode);
                    if (MatchCall())
                    {
                        node.AddChild(currentNode);
                        if (this.ParseCallRest(node, support))
                        {
                            currentNode = node;
                            flag = true;
                        }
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

        private bool ParseJoinedTable()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            // The ScratchList size is saved so that entries recorded by ParseTableList or by the
            // nested reference are removed if the join does not complete.
            int row_count = 0;
            if (ScratchList != null)
            {
                row_count = ScratchList.Count;
            }
            if (ParseTableList())
            {
                ParseNode node = new ParseNode(1016);
                node.AddChild(currentNode);
                // A join needs a left table list, a join operator, a right table reference, ON and
                // a non-empty condition; MatchJoinOperator is given the node being built.
                if (this.MatchJoinOperator(node))
                {
                    node.AddChild(currentNode);
                    // ParseTableReference tries another joined table first, so chained joins nest
                    // to the right. Each level reads at least a table name before recursing, so
                    // the depth is bounded by the input.
                    if (ParseTableReference())
                    {
                        node.AddChild(currentNode);
                        if (MatchOn())
                        {
                            node.AddChild(currentNode);
                            if (ParseJoinCondition())
                            {
                                node.AddChild(currentNode);
                                currentNode = node;
                                flag = true;
                            }
                        }
                    }
                }
            }
            if (!flag)
            {
                if (ScratchList != null)
                {
                    ScratchList.RemoveRange(row_count, ScratchList.Count - row_count);
                }
                Lexer.Position = position;
                currentNode = null;
            }
            return flag;
        }

        private bool ParseTableReference()
        {
            currentNode = null;
            int row_count = 0;
            if (ScratchList != null)
            {
                row_count = ScratchList.Count;
            }
            // When the joined-table attempt fails, ScratchList is trimmed back to its size on
            // entry before a plain table list is tried from the same position.
            if (ParseJoinedTable())
            {
                return true;
            }
            else
            {
                if (ScratchList != null)
                {
                    ScratchList.RemoveRange(row_count, ScratchList.Count - row_count);
                }
                if (ParseTableList())
                {
                    return true;
                }
                else
                    return false;
            }
        }

        private bool ParseTableList()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            if (ParseTableName())
            {
                ParseNode node = new ParseNode(1023);
                node.AddChild(currentNode);
                object[] entry = null;
                // A table is recorded only when bit 16 is set, ScratchList exists and no join
                // keyword follows the name. In t1 LEFT JOIN t2, therefore, t1 is not recorded by
                // this call.
                if ((parseFlags & 16) != 0 && ScratchList != null && !IsJoinKeywordAhead())
                {
                    entry = new object[2];
                    entry[0] = currentNode;
                    ScratchList.Add(entry);
                }
                if (ParseAlias())
                {
                    node.AddChild(currentNode);
                    flag = true;
                    // entry[1] gets the alias node only when no join keyword follows the alias;
                    // otherwise the entry keeps only the table name.
                    if (ScratchList != null && entry != null && !IsJoinKeywordAhead())
                    {
                        entry[1] = currentNode;
                    }
                }
                // With bit 16, a comma continues the list recursively and the rest becomes a
                // nested child, so FROM a x, b y records [a, x] and then [b, y].
                if ((parseFlags & 16) != 0)
                {
                    if (MatchComma())
                    {
                        node.AddChild(currentNode);
                        if (ParseTableList())
                        {
                            node.AddChild(currentNode);
                        }
                    }
                }
                if (flag)
                {
                    currentNode = node;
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
        /// Looks ahead without consuming anything: both currentNode and Lexer.Position are restored
        /// before returning. It returns true when the next type-9 token is CROSS, LEFT, RIGHT,
        /// FULL, INNER or ON. It always returns false while SkipJoinCheck is set.
        /// </summary>
        private bool IsJoinKeywordAhead()
        {
            if (SkipJoinCheck)
            {
                return false;
            }
            else
            {
                bool flag = false;
                ParseNode saved = currentNode;
                int position = Lexer.Position;
                if (this.MatchToken(9, 1016, false))
                {
                    if (currentNode.MatchesText("CROSS") || currentNode.MatchesText("LEFT") || currentNode.MatchesText("RIGHT") || currentNode.MatchesText("FULL") || currentNode.MatchesText("INNER") || currentNode.MatchesText("ON"))
                    {
                        flag = true;
                    }
                }
                currentNode = saved;
                Lexer.Position = position;
                return flag;
            }
        }

        /// <summary>
        /// Always succeeds. currentNode holds the alias node, or whatever MatchName(false) left when no
        /// alias matched.
        /// </summary>
        private bool ParseAlias()
        {
            bool flag = false;
            currentNode = null;
            if (this.MatchName(false))
            {
                flag = true;
            }
            else
            {
                flag = true;
            }
            if (!flag)
            {
                currentNode = null;
            }
            return flag;
        }

        private bool ParseJoinCondition()
        {
            bool flag = false;
            currentNode = null;
            ParseNode node = new ParseNode(1038);
            int position = Lexer.Position;
            // The join condition is a flat token run, not a search condition. On failure
            // currentNode is left as the empty kind-1038 node, although false is returned.
            if (ParseTokens(true, false, null))
            {
                node.AddChild(currentNode);
                currentNode = node;
                flag = true;
            }
            if (!flag)
            {
                Lexer.Position = position;
                currentNode = node;
            }
            return flag;
        }

        private bool ParseParenthesizedList()
        {
            bool flag = false;
            currentNode = null;
            ParseNode node = new ParseNode(1007);
            int position = Lexer.Position;
            // Without an opening token the method succeeds with an empty kind-1007 node, and ()
            // gives just the opening and closing tokens. Otherwise the items from ParseListItems
            // sit between them and the closing token is required.
            if (MatchOpenParen())
            {
                node.AddChild(currentNode);
                if (MatchCloseParen())
                {
                    node.AddChild(currentNode);
                    currentNode = node;
                    flag = true;
                }
                else
                {
                    ParseListItems();
                    node.AddChild(currentNode);
                    if (MatchCloseParen())
                    {
                        node.AddChild(currentNode);
                        currentNode = node;
                        flag = true;
                    }
                }
            }
            else
            {
                currentNode = node;
                flag = true;
            }
            if (!flag)
            {
                Lexer.Position = position;
                currentNode = null;
            }
            return flag;
        }

        private void ParseListItems()
        {
            currentNode = null;
            ParseListItem();
            ParseNode list = currentNode;
            // Recursive: one item, then on a comma the comma and the remaining items are chained
            // after it. For a, b, c this gives item a, a comma, then the chain for b, c; the
            // recursion depth equals the number of items.
            if (MatchComma())
            {
                list.AppendSibling(currentNode);
                ParseListItems();
                list.AppendSibling(currentNode);
                currentNode = list;
            }
            else
            {
                currentNode = list;
            }
        }

        private void ParseListItem()
        {
            currentNode = null;
            // Each item is wrapped in kind 1024, even when ParseItemTokens found nothing.
            ParseNode node = new ParseNode(1024);
            ParseItemTokens();
            node.AddChild(currentNode);
            currentNode = node;
        }

        private void ParseItemTokens()
        {
            currentNode = null;
            // Recursive once per token: each match is chained to whatever the recursive call
            // collects, and the pass that matches nothing leaves currentNode null. MatchName gets
            // true here and type-15 tokens are accepted. Commas are not in the list, so a comma
            // ends the item and is left for ParseListItems.
            if (this.MatchName(true) || MatchLiteral() || this.MatchOperator() || MatchPeriod() || MatchParameterMarker() || MatchSeparator() || MatchEquals() || ParseSubquery() || ParseEscapeSequence() || ParseParenthesizedTokens())
            {
                ParseNode list = currentNode;
                ParseItemTokens();
                list.AppendSibling(currentNode);
                currentNode = list;
            }
        }

        /// <summary>
        /// Recursive once per token until AtEnd() or MatchEscapeClose(i) returns true, so stack depth grows with the
        /// remaining text.
        /// </summary>
        private void SkipUntil(int i)
        {
            currentNode = null;
            ParseNode list = null;
            // Same pattern as CollectRemainingTokens: an optional MatchTokenRun over its own set
            // of types, then one token per call.
            int[] skipped = new int[] { 8, 18, 19, 10, 12 };
            if (this.MatchTokenRun(skipped))
            {
                if (list == null)
                {
                    list = currentNode;
                }
                else
                {
                    list.AppendSibling(currentNode);
                }
                currentNode = null;
            }

            // Stops at the end of input or at the closer for level i. A nested escape sequence is
            // read whole by ParseEscapeSequence before this check reaches its closer, so an inner
            // closer does not end the outer sequence.
            if (this.AtEnd() || this.MatchEscapeClose(i))
            {
                if (list == null)
                {
                    list = currentNode;
                }
                else
                {
                    list.AppendSibling(currentNode);
                }
                currentNode = list;
            }
            else
            {
                if (!ParseEscapeSequence() && !MatchParameterMarker())
                {
                    this.MatchAnyToken();
                }

                if (list == null)
                {
                    list = currentNode;
                }
                else
                {
                    list.AppendSibling(currentNode);
                }
                SkipUntil(i);
                list.AppendSibling(currentNode);
                currentNode = list;
            }
        }

        private bool MatchParameterMarker()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            if ((parseFlags & 1) != 0)
            {
                // Types 8, 18 and 19 become node kinds 1018, 1049 and 1050. The same three types
                // also appear in the MatchTokenRun sets of CollectRemainingTokens and SkipUntil.
                if (this.MatchToken(8, 1018, false) || this.MatchToken(18, 1049, false) || this.MatchToken(19, 1050, false))
                {
                    flag = true;
                }
            }
            if (!flag)
            {
                currentNode = null;
                Lexer.Position = position;
            }
            return flag;
        }

        private bool MatchGroupBy()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            if (this.MatchKeyword("group", false))
            {
                ParseNode node = currentNode;
                // BY is attached as a child of the GROUP node, so the pair is one node. GROUP
                // without BY is rewound, leaving GROUP unread for other alternatives.
                if (this.MatchKeyword("by", false))
                {
                    node.AddChild(currentNode);
                    currentNode = node;
                    flag = true;
                }
            }
            if (!flag)
            {
                Lexer.Position = position;
                currentNode = null;
            }
            return flag;
        }

        private bool MatchHaving()
        {
            return this.MatchKeyword("having", false);
        }

        private bool MatchFor()
        {
            return this.MatchKeyword("for", false);
        }

        private bool MatchOf()
        {
            return this.MatchKeyword("of", false);
        }

        private bool MatchRead()
        {
            return this.MatchKeyword("read", false);
        }

        private bool MatchOnly()
        {
            return this.MatchKeyword("only", false);
        }

        private bool MatchOrderBy()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            if (this.MatchKeyword("order", false))
            {
                ParseNode node = currentNode;
                if (this.MatchKeyword("by", false))
                {
                    // As in MatchGroupBy, BY becomes a child of ORDER, and ORDER alone is rewound.
                    node.AddChild(currentNode);
                    currentNode = node;
                    flag = true;
                }
            }

            if (!flag)
            {
                Lexer.Position = position;
                currentNode = null;
            }

            return flag;
        }

        private bool MatchUnion()
        {
            return this.MatchKeyword("union", false);
        }

        private bool MatchIntersect()
        {
            return this.MatchKeyword("intersect", false);
        }

        private bool MatchExcept()
        {
            return this.MatchKeyword("except", false);
        }

        private bool MatchBy()
        {
            return this.MatchKeyword("by", false);
        }

        private bool MatchCreateTable()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            if (this.MatchKeyword("create", false))
            {
                ParseNode node = currentNode;
                if (this.MatchKeyword("table", false))
                {
                    // TABLE becomes a child of CREATE; CREATE followed by anything else is
                    // rewound, so ParseCreateTable fails without consuming tokens.
                    node.AddChild(currentNode);
                    currentNode = node;
                    flag = true;
                }
            }

            if (!flag)
            {
                Lexer.Position = position;
                currentNode = null;
            }

            return flag;
        }

        private bool MatchSelect()
        {
            return this.MatchKeyword("select", false);
        }

        private bool MatchFrom()
        {
            return this.MatchKeyword("from", false);
        }

        private bool MatchWhere()
        {
            return this.MatchKeyword("where", false);
        }

        private bool MatchNot()
        {
            return this.MatchKeyword("not", false);
        }

        private bool MatchNull()
        {
            return this.MatchKeyword("null", false);
        }

        private bool MatchExists()
        {
            return this.MatchKeyword("exists", false);
        }

        private bool MatchBetween()
        {
            return this.MatchKeyword("between", false);
        }

        private bool MatchLike()
        {
            return this.MatchKeyword("like", false);
        }

        private bool MatchIn()
        {
            return this.MatchKeyword("in", false);
        }

        private bool MatchAll()
        {
            return this.MatchKeyword("all", false);
        }

        private bool MatchCorresponding()
        {
            return this.MatchKeyword("corresponding", false);
        }

        private bool MatchAnd()
        {
            return this.MatchKeyword("and", false);
        }

        private bool MatchOr()
        {
            return this.MatchKeyword("or", false);
        }

        private bool MatchIs()
        {
            return this.MatchKeyword("is", false);
        }

        private bool MatchTrue()
        {
            return this.MatchKeyword("true", false);
        }

        private bool MatchFalse()
        {
            return this.MatchKeyword("false", false);
        }

        private bool MatchUnknown()
        {
            return this.MatchKeyword("unknown", false);
        }

        private bool MatchInsert()
        {
            return this.MatchKeyword("insert", false);
        }

        private bool MatchDelete()
        {
            return this.MatchKeyword("delete", false);
        }

        private bool MatchSet()
        {
            return this.MatchKeyword("set", false);
        }

        private bool MatchInto()
        {
            return this.MatchKeyword("into", false);
        }

        private bool MatchUpdate()
        {
            return this.MatchKeyword("update", false);
        }

        private bool MatchValues()
        {
            return this.MatchKeyword("values", false);
        }

        private bool MatchDefault()
        {
            return this.MatchKeyword("default", false);
        }

        private bool MatchOn()
        {
            return this.MatchKeyword("ON", false);
        }

        private bool MatchCross()
        {
            return this.MatchKeyword("CROSS", false);
        }

        private bool MatchInner()
        {
            return this.MatchKeyword("INNER", false);
        }

        private bool MatchJoin()
        {
            return this.MatchKeyword("JOIN", false);
        }

        private bool MatchUsing()
        {
            return this.MatchKeyword("USING", false);
        }

        private bool MatchLeft()
        {
            return this.MatchKeyword("left", false);
        }

        private bool MatchRight()
        {
            return this.MatchKeyword("right", false);
        }

        private bool MatchFull()
        {
            return this.MatchKeyword("full", false);
        }

        private bool MatchOuter()
        {
            return this.MatchKeyword("OUTER", false);
        }

        private bool MatchOuterJoin()
        {
            bool flag = false;
            currentNode = null;
            int position = Lexer.Position;
            if (this.MatchKeyword("outer", false))
            {
                ParseNode node = currentNode;
                if (this.MatchKeyword("join", false))
                {
                    // JOIN becomes a child of OUTER, and OUTER alone is rewound.
                    node.AddChild(currentNode);
                    currentNode = node;
                    flag = true;
                }
            }

            if (!flag)
            {
                Lexer.Position = position;
                currentNode = null;
            }

            return flag;
        }

        private bool MatchCall()
        {
            return this.MatchKeyword("CALL", false);
        }

        private bool MatchExt()
        {
            return this.MatchKeyword("EXT", false);
        }

        private bool MatchEscape()
        {
            return this.MatchKeyword("ESCAPE", false);
        }

        private bool MatchSeparator()
        {
            // Type 15 is used for statement separators, for the suffix in ParseTableName and
            // inside list items.
            return this.MatchToken(15, 1016, false);
        }

        private bool MatchEquals()
        {
            return this.MatchToken(7, 1016, false);
        }

        private bool MatchComma()
        {
            // Commas become kind-1019 nodes, like type-3 operators in MatchComparison, while the
            // other punctuation matchers here produce kind 1016.
            return this.MatchToken(1, 1019, false);
        }

        private bool MatchComparison()
        {
            // Type 3 is tried first and type 7 is the fallback through MatchEquals, so both types
            // count as a comparison here, while only type 7 satisfies MatchEquals.
            if (this.MatchToken(3, 1019, false))
            {
                return true;
            }
            else
                return MatchEquals();
        }

        private bool MatchPeriod()
        {
            return this.MatchToken(5, 1016, false);
        }

        private bool MatchOpenParen()
        {
            return this.MatchToken(11, 1016, false);
        }

        private bool MatchCloseParen()
        {
            return this.MatchToken(13, 1016, false);
        }

        private int GetSupportLevel(int val)
        {
            // Bit 16 forces level 2 for key 8208 before the context is consulted, which is what
            // lets ParseSelect run under bit 2 without bit 4. With no context every other key gets
            // 0; otherwise the context's GetDefaultMode decides. For example, parseFlags 18 and
            // key 8208 give 2 even when context is null.
            if (val == 8208 && (parseFlags & 16) != 0)
            {
                return 2;
            }
            else if (context == null)
            {
                return 0;
            }
            else
                return context.GetDefaultMode(val);
        }

        #endregion
    }
}
