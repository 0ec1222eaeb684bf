/*
 * Parses one SQL text into a parse tree and answers questions about it. Initialize runs a fixed
 * sequence: Parse builds the tree with a QueryParser that gets this object as builder,
 * ParameterBinder rewrites the tree when a context is set and the text holds '{',
 * ClassifyStatement derives statementKind from the first keyword, and parameter nodes are
 * collected when marker characters occur. Most queries check statementKind and then walk the tree
 * with a visitor: ColumnReplacer for select-list entries, NodeCounter for grouped tokens,
 * IdentifierCollector and NodeKindFinder. Queued substitutions let TryAdvance reparse the same
 * object with new text and options.
 */
namespace Sql.Parser
{
	using System;
	using System.Text;
	using System.Collections;

	/// <summary>
	/// Provides services to analyze SQL commands.
	/// </summary>
	internal partial class SqlStatement
	{
		internal const string RevisionTag = "$Revision$" ;

		// option flags
		internal const int OptionNone = 0;
		/// <summary>
		/// Bit flags tested in Parse: Four, Eight and Sixteen are copied into the QueryParser
		/// flags, and Two or Four lets a '{' in the text add flag 2.
		/// </summary>
		internal const int OptionOne = 1;
		internal const int OptionTwo = 2;
		internal const int OptionFour = 4;
		internal const int OptionEight = 8;
		internal const int OptionSixteen = 16;
		// statement kinds
		internal const int KindUnknown = 0;
		/// <summary>
		/// Values stored in statementKind by ClassifyStatement; the methods below compare
		/// statementKind against the literal numbers, so changing a constant here would not change
		/// them.
		/// </summary>
		internal const int KindSelect = 1;
		internal const int KindCreateTable = 2;
		internal const int KindOdbcEscape = 3;
		internal const int KindInsert = 4;
		internal const int KindUpdate = 5;
		internal const int KindDelete = 6;
		internal const int KindSchema = 7;
		// the SQL
		private string sqlText;
		/// <summary>
		/// Copied by the copy constructors and handed to QueryParser and ParameterBinder; a null
		/// context skips the escape rewrite in Initialize and makes ContextSetting -1.
		/// </summary>
		internal DataAccess.Common.ConnectionContext Context;
		private int options;
		private bool hasNspApi;
		private char escapeChar;
		private int statementKind = 0;
		/// <summary>
		/// Decides which marker characters count and which node kind NodeCollector gathers, through
		/// UsesAtMarkers and UsesColonMarkers.
		/// </summary>
		private TokenType syntax = TokenType.EndOfInput;
		private bool finalized = false;
		private bool cached = false;
		private bool hasEscapeClause = false;
		private bool hasParameterMarkers = false;
		private bool isFragment = false;
		private ParseNode parseTree;     
		private ArrayList createColumns;
		private string[] extraTokens = null;
		/// <summary>
		/// Cached select-list walker: CountSelectColumns replaces it on every call, GetSelectColumn
		/// and SetSelectColumn reuse it, and ReplaceTarget clears it.
		/// </summary>
		private ColumnReplacer selectColumns;
		private int valueCount = 0;
		private ParseNode conditionNode;
		private ParseNode valuesNode;
		private ParseNode columnsNode;
		private ParseNode assignmentsNode;
		/// <summary>
		/// Queue of Substitution items read in order by TryAdvance; substitutionIndex is the
		/// position of the next item to load.
		/// </summary>
		private ArrayList substitutions;
		private int substitutionIndex = 0;
		/// <summary>
		/// Built on first use by GetParameterValue, each holding one NodeCounter at index 0;
		/// Initialize clears neither these nor assignmentReplacer.
		/// </summary>
		private ArrayList valueGroups;
		private ArrayList columnGroups;
		private int columnCount = 0;
		private ColumnReplacer assignmentReplacer = null;
		private int assignmentCount = 0;
		private ArrayList parameters;
		private string firstKeyword;
   
		private ArrayList scratchList = null;
   
		/// <summary>
		/// Creates a parse tree from a SQL string.
		/// </summary>
		/// <param name="sql">The SQL string to be analyzed.</param>
		internal SqlStatement
			(
			string sql,
			int defaultOptions,
			char escape_character,
			bool hasNspAPI,
			DataAccess.Common.ConnectionContext props,
			TokenType sqlSyntaxFlag
			)
		{
			// Runs the full Initialize sequence on the given text.
			this.sqlText = sql;
			this.options = defaultOptions;
			this.escapeChar = escape_character;
			this.hasNspApi = hasNspAPI;
			this.Context = props;
			this.syntax = sqlSyntaxFlag;

			this.Initialize() ;
		}

		/// <summary>
		/// Make SQL command
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="parser"></param>
		internal SqlStatement
			(
			string sql,
			SqlStatement parser
			)
		{
			// Takes options, escape character, flags, context and syntax from another statement
			// but parses new text.
			this.sqlText = sql;
			this.options = parser.options;
			this.escapeChar = parser.escapeChar;
			this.hasNspApi = parser.hasNspApi;
			this.Context = parser.Context;
			this.syntax = parser.syntax;

			this.Initialize() ;
		}

		/// <summary>
		/// Make a copy of parser with different options
		/// </summary>
		/// <param name="parser"></param>
		/// <param name="options"></param>
		internal SqlStatement
			(
			SqlStatement parser,
			int options
			)
		{
			// Reparses the other statement's text under different options.
			this.sqlText = parser.sqlText;
			this.options = options;
			this.escapeChar = parser.escapeChar;
			this.hasNspApi = parser.hasNspApi;
			this.Context = parser.Context;
			this.syntax = parser.syntax;

			this.Initialize() ;
		}

		/// <summary>
		/// Used for making a single token for parsing
		/// </summary>
		/// <param name="quote_char"></param>
		/// <param name="hasNspAPI"></param>
		/// <param name="props"></param>
		/// <param name="sqlSyntaxFlag"></param>
		internal SqlStatement
			(
			char quote_char,
			bool hasNspAPI,
			DataAccess.Common.ConnectionContext props,
			TokenType sqlSyntaxFlag
			)
		{
			// Initialize is not called, so sqlText and parseTree stay null and statementKind stays
			// 0.
			this.escapeChar = quote_char;
			this.hasNspApi = hasNspAPI;
			this.Context = props;
			this.syntax = sqlSyntaxFlag;
			this.isFragment = true;
		}

		internal DataAccess.Common.ConnectionContext GetContext()
		{
			return Context ;
		}

		internal void SetContext(DataAccess.Common.ConnectionContext prop)
		{
			Context = prop;
		}

		internal void WalkTokens() 
		{
			TreeVisitor utiler = new TreeVisitor();
			utiler.WalkSubtree(parseTree);
		}

		/// <summary>
		/// Common constructor. Create a parse tree from a SQL string
		/// </summary>
		private void Initialize()
		{
			// Order matters: ClassifyStatement reads the tree that Parse and the binder leave, and
			// CountParameters must follow it because CollectParameters returns 0 for kinds 2 and
			// 7.
			this.Parse() ;

			if ((Context != null) && hasEscapeClause)
			{
				ParameterBinder c = new ParameterBinder(syntax) ;
				c.Apply(parseTree, Context) ;
			}

			this.ClassifyStatement();

			if (hasParameterMarkers)
			{
				this.CountParameters();
			}
		}

		/// <summary>
		/// Reparses the next queued substitution, replacing both the text and the options. The
		/// result is true when a queued substitution was loaded.
		/// </summary>
		internal bool TryAdvance()
		{
			bool is_another_query = false;

			// Example: after two AddSubstitution calls, TryAdvance returns true twice and then
			// false; the index advances only after the reparse, so an exception in Initialize
			// leaves the same item next.
			if ((substitutions != null) && (this.substitutionIndex < substitutions.Count))
			{
				Substitution item = (Substitution) substitutions[(this.substitutionIndex)];
				this.sqlText = item.Text;
				// The queued options value replaces options, so Parse sees the new flags.
				this.options = item.Position;
				this.Initialize();

				this.substitutionIndex++;
				is_another_query = true;
			}

			return is_another_query;
		}

		internal bool IsFragment() 
		{
			return isFragment ;
		}

		internal int PendingCount() 
		{
			// Counts every queued item, loaded or not, and needs a prior AddSubstitution since
			// substitutions stays null until then; ClearSubstitutions has the same need.
			return substitutions.Count ;
		}

		internal void AddSubstitution(string sql_text, int options)
		{
			if (substitutions == null)
			{
				substitutions = new ArrayList() ;                        
			}
      
			Substitution item = new Substitution() ;
			item.Text = sql_text ;
			item.Position = options ;
			substitutions.Add(item) ;
		}

		internal void ClearSubstitutions()
		{
			substitutions.Clear() ;
			this.substitutionIndex = 0 ;  
		}

		/// <summary>
		/// Returns the SQL text under analysis.
		/// </summary>
		/// <returns></returns>
		internal string GetSqlText() 
		{
			return sqlText ;
		}

		/// <summary>
		/// Returns the current first keyword
		/// </summary>
		/// <returns></returns>
		internal string GetStatementText()
		{
			try
			{
				// GenerateTextMode with true yields the text ClassifyStatement treats as the first
				// keyword; any exception yields "", which classifies as kind 0 unless
				// IsProcedureCall holds.
				SqlTextGenerator utiler = new SqlTextGenerator();
				string result_str = utiler.GenerateTextMode(parseTree, true);
				return result_str;
			}
			catch (Exception)
			{
			}
			return "";
		}

		/// <summary>
		/// Returns the callType of Sql statement under analysis.
		/// </summary>
		/// <returns></returns>
		internal int GetStatementKind()
		{
			return this.statementKind;
		}

		/// <summary>
		/// Returns the Sql buffer without its first keyword.
		/// </summary>
		/// <returns>Sql buffer with the first command deleted.</returns>
		internal string GetRawText()
		{
			try
			{
				SqlTextGenerator utiler = new SqlTextGenerator();
				// Same generator with false; failures give "" rather than null.
				string result_str = utiler.GenerateTextMode(parseTree, false);
				return result_str;
			}
			catch (Exception)
			{
			}
			return "";
		}

		/// <summary>
		/// Writes the statement text to the given writer.
		/// </summary>
		/// <param name="byteBuffer"></param>
		/// <param name="textEncoding"></param>
		internal void WriteTo(
			ResultWriter byteBuffer,
			Encoding textEncoding
			)
		{
			SqlTextGenerator utiler = new SqlTextGenerator();
			utiler.WriteTo(parseTree, byteBuffer, textEncoding);
		}

		/// <summary>
		/// Returns the text of a SELECT statement.
		/// </summary>
		/// <returns>New Command</returns>
		internal string GetSelectText()
		{
			// Only SELECT-kind statements (1) produce text; every other kind gives null.
			if (this.GetStatementKind() == 1)
			{
				SqlTextGenerator utiler = new SqlTextGenerator();
				string newCommand = utiler.GenerateText(parseTree);
				return newCommand;
			}
			else
				return null;
		}

		internal void ReplaceTarget(string src)
		{
			// A fresh walker rewrites the select list; clearing selectColumns afterwards makes the
			// next GetSelectColumn or SetSelectColumn count the rewritten tree again.
			selectColumns = new ColumnReplacer(syntax) ;
			selectColumns.ReplaceColumn(parseTree, src);
			selectColumns = null;
		}

		internal void SetConditionNode(ParseNode q_stmt)
		{
			conditionNode = q_stmt;
		}

		internal void SetColumnsNode(ParseNode q_stmt)
		{
			columnsNode = q_stmt;
		}

		internal void SetValuesNode(ParseNode q_stmt)
		{
			valuesNode = q_stmt;
		}

		internal void SetAssignmentsNode(ParseNode q_stmt)
		{
			assignmentsNode = q_stmt;
		}

		internal string GetConditionText()
		{
			// Stays null when no condition node was set or text generation throws.
			string retstr = null;

			try
			{
				if (conditionNode != null)
				{
					SqlTextGenerator utiler = new SqlTextGenerator();
					retstr = utiler.GenerateTextMode(conditionNode, false);
				}
			}
			catch (Exception)
			{
			}

			return retstr ;
		}

		/// <summary>
		/// Finds the entry holding the maxRows-th parameter reference, counting from 1, and returns
		/// its text; null for other kinds, for maxRows beyond the counted entries, for maxRows 0
		/// and on any exception.
		/// </summary>
		internal string GetParameterValue(int maxRows)
		{
			try
			{
				if (this.statementKind == 5)
				{
					// The assignment count is computed once per object and reused by later calls.
					if ((assignmentsNode != null) && (assignmentReplacer == null))
					{
						assignmentReplacer = new ColumnReplacer(syntax) ;
						assignmentCount = assignmentReplacer.CountColumn(assignmentsNode);
					}
					if (maxRows <= assignmentCount)
					{
						int reference_count = 0;
                  
						ArrayList exprs = null;
						int expr_index = 0;
						// Walks assignment groups 0, 1, ..., counting those with a kind 1018
						// token; exprs survives the loop only for the group that brings
						// reference_count to maxRows. Example: maxRows 2 with groups 0 and 2
						// holding such a token returns group 2 joined with "=".
						while ((reference_count < maxRows) && (expr_index < assignmentCount))
						{
							exprs = assignmentReplacer.FilterByKind(expr_index);
							if (this.HasTokenOfKind(exprs, 1018))
							{
								reference_count++;
							}
							expr_index++;
							if (reference_count < maxRows)
							{
								exprs = null;
							}
						}
						if (exprs != null)
							return this.JoinGroup(exprs,"=");
					}
				}
				else
				{
					if (this.statementKind == 4)
					{
						if (columnsNode != null)
						{
							if (valueGroups == null)
							{
								valueGroups = new ArrayList() ;
								valueCount = this.CountNodes(valuesNode, valueGroups);
							}
							if (columnGroups == null)
							{
								columnGroups = new ArrayList() ;
								columnCount = this.CountNodes(columnsNode, columnGroups);
							}
							ArrayList refs = null;
							int refCount = 0;
							int lengthCount = 0;
							// When maxRows exceeds the column count the scan is skipped and
							// refCount stays 0, so the result is null.
							if (!(maxRows > columnCount))
							{
								// refCount counts column groups scanned, so it ends one past the
								// index of the group with the maxRows-th kind 1018 token; a null
								// group ends the call with null.
								while(lengthCount < maxRows) 
								{
									refs = this.GetTokenGroup(columnGroups, refCount++);
									if (refs == null) 
									{
										return null;
									}
									else
									{
										if (this.HasTokenOfKind(refs, 1018))
										{
											lengthCount++;
										}
									}
								}

							}
							if (refCount != 0)
							{
								// Example: maxRows 1 with column group 0 lacking such a token and
								// group 1 holding one gives refCount 2, so value group 1 is
								// returned joined without separator; when valueCount is 1 the
								// string "2" is returned instead.
								if (refCount > valueCount) 
								{
									return refCount.ToString();
								}
								refs = this.GetTokenGroup(valueGroups, refCount-1);
								return this.JoinGroup(refs, null);
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		private void Parse()
		{
			QueryParser parser1 = null;
			int lookForWhat = 0;

			// Example: options 4 on a text with '?' and '{', under a syntax where '?' counts,
			// gives lookForWhat 4|1|2 = 7.
			this.hasParameterMarkers = HasParameterMarkers(sqlText, syntax);
			this.hasEscapeClause = this.ContainsEscape();

			if ((options & SqlStatement.OptionFour) != 0)
				lookForWhat |= 4;
			if ((options & SqlStatement.OptionEight) != 0)
				lookForWhat |= 8;
			if ((options & SqlStatement.OptionSixteen) != 0)
				lookForWhat |= 16;
			if (hasParameterMarkers)
			{
				lookForWhat |= 1;			}

			if (hasEscapeClause)
			{
				if (((options & SqlStatement.OptionFour) != 0) || ((options & SqlStatement.OptionTwo) != 0))
					lookForWhat |= 2;
			}

			parser1 = new QueryParser(Context, lookForWhat, hasNspApi, syntax);
			// This object is passed as builder, and scratchList is copied from the parser once the
			// parse is done.
			parser1.SetBuilder(this);
			parseTree = parser1.Parse(sqlText, '"');
			scratchList = parser1.ScratchList;
		}

		internal int CountParameters()
		{
		    return this.CollectParameters(syntax);
		}

		internal int CollectParameters(TokenType sqlsyn)
		{
			// Returns 0 without markers and for kinds 2 and 7; otherwise parameters is replaced by
			// a fresh collection on each call.
			if (!hasParameterMarkers ||
				this.statementKind == 2  || this.statementKind == 7)
			{
				return 0;
			}

			NodeCollector parser1 = new NodeCollector(sqlsyn);
			parameters = parser1.Collect(parseTree);
			return parameters.Count;
		}

		internal bool ClassifyStatement()
		{
			bool pickIdentity = false;
			// Any failure in GetStatementText gives "", and lower-casing makes the keyword tests
			// case-insensitive.
			string first_word = this.GetStatementText();
			firstKeyword = first_word.ToLower();

			// IsProcedureCall is checked before any keyword, and only kinds 3 and 1 return true.
			if (this.IsProcedureCall())
			{
				pickIdentity = true;
				this.statementKind = 3;
			}
			
			// Select, With and Xquery have been considered to be the same
			else if (firstKeyword.Equals("select") ||
				firstKeyword.Equals("with") ||
				firstKeyword.Equals("xquery"))
			{
				pickIdentity = true;
				this.statementKind = 1;
			}
			else
			{
				if (firstKeyword.Equals("insert"))
				{
					pickIdentity = false;
					this.statementKind = 4;
				}
				else
				{
					if (firstKeyword.Equals("update"))
					{
						pickIdentity = false;
						this.statementKind = 5;
					}
					else
					{
						if (firstKeyword.Equals("delete"))
						{
							pickIdentity = false;
							this.statementKind = 6;
						}
						else
						{
							// The exact "create table" test precedes the prefix tests, so that
							// text is kind 2 while other text starting with create, alter or drop
							// becomes kind 7.
							if (firstKeyword.Equals("create table"))
							{
								pickIdentity = false;
								this.statementKind = 2;
							}
							else
							{ 
								if (firstKeyword.StartsWith("create")
										|| firstKeyword.StartsWith("alter")
										|| firstKeyword.StartsWith("drop"))
								{
									pickIdentity = false;
									this.statementKind = 7;
								}
								else
								{
									pickIdentity = false;
									this.statementKind = 0;
								}
							}
						}
					}
				}
			}

			return pickIdentity;
		}

		internal int CountCreateColumns()
		{
			// -1 marks a statement that is not CREATE TABLE; 0 is also returned when counting
			// throws, and createColumns is rebuilt on each call.
			if (this.GetStatementKind() != 2)
				return -1;

			int count = 0;
			try
			{
				createColumns = new ArrayList();
				count = this.CountNodes(parseTree, createColumns);
			}
			catch (Exception)
			{
				count = 0;
			}
			return count;
		}

		internal ArrayList GetCreateColumn(int position)
		{
			try
			{
				// Null before CountCreateColumns has run or when the lookup throws.
				if (createColumns == null)
					return null;
				return this.GetNodeGroup(createColumns, position);
			}
			catch (Exception)
			{
				return null;
			}
		}

		internal void SetOutputArgument(int position, string newio)
		{
			try
			{
				// Calls before CountCreateColumns are ignored, as are failures.
				if (createColumns != null)
				{
					this.AppendToGroup(createColumns, position, newio);
				}
			}
			catch (Exception)
			{
			}
		}

		internal int CountNodes(ParseNode qstmt, ArrayList ioArray)
		{
			// The counter is stored in ioArray so the group accessors can reach it later; they
			// read only index 0, so a list passed twice keeps answering from its first counter.
			NodeCounter v = new NodeCounter(syntax);
			ioArray.Add(v);

			return v.CountNodes(qstmt);
		}

		internal int CountTokensIn(ArrayList ioArray)
		{
			return this.CountNodes(parseTree, ioArray);
		}

		internal ArrayList GetNodeGroup(ArrayList ioArray, int position)
		{
			KindFilterVisitor fio = (KindFilterVisitor)ioArray[ 0 ];
			return fio.GetGroup(position);
		}

		internal ArrayList GetTokenGroup(ArrayList ioArray, int position)
		{
			KindFilterVisitor fio = (KindFilterVisitor)ioArray[ 0 ];
			return fio.FilterByKind(position);
		}

		internal void AppendToGroup(ArrayList ioArray, int position, string newio)
		{
			KindFilterVisitor fio = (KindFilterVisitor)ioArray[ 0 ];

			// A trailing space is appended before the group is set; SetSelectColumn does the same.
			newio = newio + " ";
			fio.SetGroup(position, newio);
		}

		internal string JoinSelectColumns()
		{
			StringBuilder buf = new StringBuilder();
			try
			{
				// Example: entries ["a"] and ["b", " ", "x"] give "a, b x"; a non-SELECT statement
				// counts -1 and yields "", and any exception yields null.
				int numIndices = this.CountSelectColumns();

				for (int i = 0; i < numIndices; i++)
				{
					ArrayList indexDef = this.GetSelectColumn(i);
					int indexDefSize = indexDef.Count;

					for (int j = 0; j < indexDefSize; j++)
					{
						string word = (string)indexDef[ j ];
						buf.Append(word);
					}

					if (i < (numIndices - 1))
					{
						buf.Append(", ");
					}
				}
			}
			catch (Exception)
			{
				return null;
			}

			return buf.ToString();
		}

		internal int CountSelectColumns()
		{
			if (this.GetStatementKind() != 1)
			{
				return -1;
			}

			// Each call replaces the cached walker with a fresh one over the current tree.
			selectColumns = new ColumnReplacer(syntax) ;
			return selectColumns.CountColumn(parseTree);
		}

		internal ArrayList GetSelectColumn(int position)
		{
			// Uses the cached walker when present, otherwise counts first; non-SELECT statements
			// give null.
			if (selectColumns == null && this.CountSelectColumns() == -1)
			{

				return null;
			}
			return selectColumns.GetGroup(position);
		}

		internal void SetSelectColumn(int position, string newio)
		{
			if (selectColumns == null && this.CountSelectColumns() == -1)
			{
				return;
			}
			newio = newio + " ";
			selectColumns.SetGroup(position, newio);
		}

		internal bool ContainsToken(ArrayList orders, string keyOrder)
		{
			int len = orders.Count;
			for (int i=0; i<len; i++)
			{
				// Compares whole tokens, ignoring case.
				if (String.Compare(keyOrder, (string)orders[i], true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		internal string GetQualifiedName()
		{
			string result = null;

			// Only SELECT statements are examined; the result is null for other kinds or when no
			// identifiers were collected.
			if (this.GetStatementKind() == 1)
			{
				IdentifierCollector collector = new IdentifierCollector();
				collector.Load(parseTree);

				int context_arity = collector.Count();

				if (context_arity > 0)
				{
					result = "";
					bool all_alnum = true;
					int neutral_stride = 1;

					// The separators '.' and ':' are expected at every second
					// position; an even position holding one of them switches
					// the expected stride.
					for (int i = 0; i < context_arity; i++)
					{
						string tmp = collector.GetItem(i);
						char ch = tmp[ 0 ];
						// Example: items "a", ".", "b" give "a.b"; items "a", "b" give "a", since
						// "b" sits where a separator is expected and stops further appends; a ','
						// anywhere gives null.
						if (i % 2 == 0 && (ch=='.' || ch==':')) 
						{
							neutral_stride = 0;
						}

						if (i % 2 == neutral_stride)
						{ 
							if (ch != '.' && ch != ':')
							{
								all_alnum = false;
							}
						}
						if (ch == ',')
						{
							result = null;
							break;
						}

						if (all_alnum)
						{
							result += tmp;
						}
					}
				}
			}

			return result ;
		}

		internal bool HasNodeOfKind(int command)
		{
			bool return_code = false;

			// Non-SELECT statements and lookup failures give false, so HasJoin, HasGroupBy,
			// HasOrderBy and HasHaving are false for them too.
			if (this.GetStatementKind() == 1)
			{
				NodeKindFinder s_com = new NodeKindFinder();
				try 
				{
					if (s_com.FindNode(parseTree, command) != null)
					{
                  
						return_code = true;
					}
				}
				catch (Exception)
				{
				}
			}
			return return_code;
		}
   
		internal bool IsCached()
		{
			return this.cached;
		}
   
		internal void SetCached(bool noMoreStrip)
		{
			this.cached = noMoreStrip;
		}

		internal bool IsFinalized()
		{
			return finalized;
		}

		internal void SetFinalized(bool avoidUNC)
		{
			finalized = avoidUNC;
		}

		internal bool HasJoin()
		{
			return this.HasNodeOfKind(1010);
		}

		internal bool HasGroupBy()
		{
			return this.HasNodeOfKind(1013);
		}

		internal bool HasOrderBy()
		{
			return this.HasNodeOfKind(1011);
		}

		internal bool HasHaving()
		{
			return this.HasNodeOfKind(1012);
		}

		internal bool ContainsAnyToken(string[] keys)
		{           

			if (keys == null)
			{
				return false;
			}

			// A non-SELECT count of -1 skips the loop and gives false.
			int len = this.CountSelectColumns();

			for (int i=0; i<len; i++)
			{
				ArrayList indexDef = this.GetSelectColumn(i);
				for (int j=0; j<keys.Length; j++)
				{
					// A "?" token in any entry also gives true, but only when keys holds at least
					// one element, since the test sits inside the key loop.
					if (this.ContainsToken(indexDef, keys[j]) || this.ContainsToken(indexDef, "?"))
						return true;
				}
			}

			return false;
		}                            

		internal bool HasDistinctKeyword()
		{
			int len;
			

			len = this.CountSelectColumns();
			if (len>0)
			{
				// Only the first select-list entry is searched, ignoring case.
				ArrayList indexDef = this.GetSelectColumn(0);
				if (this.ContainsToken(indexDef,"DISTINCT"))
				{
					return true;
				}

			}
			return false;
		}

		internal static bool HasParameterMarkers(string buffer, TokenType sqlsyn)
		{
			char[] indicators;

			// Example: Identifier syntax searches only ':', Symbol or Number only '@', and
			// Keyword, which passes both tests, searches all three like a syntax that passes
			// neither; the search is plain character matching over the whole text.
			if (UsesColonMarkers(sqlsyn)
				&& !UsesAtMarkers(sqlsyn))
			{
				indicators = new char[]{':'};
			}
			else
			{
				if (UsesAtMarkers(sqlsyn)
					&& !UsesColonMarkers(sqlsyn))
				{
					indicators = new char[]{'@'};
				}
				else
				{
					indicators = new char[]{'?', '@', ':'};
				}
			}

			if (buffer.IndexOfAny(indicators) == -1)
			{
				return false;
			}

			return true;
		}

		private bool ContainsEscape()
		{
			// Any '{' anywhere in the text counts.
			if (sqlText.IndexOf('{') == -1)
			{
				return false;
			}

			return true;
		}

		internal ArrayList GetColumnNames()
		{
			TokenClassifier analyzer = new TokenClassifier(syntax);
			return analyzer.b(parseTree);
		}

		/// <summary>
		/// Returns the select list entries of a SELECT statement.
		/// </summary>
		internal TokenSequence[] GetSelectParts()
		{
			// Null for non-SELECT statements, for a select list with no entries and on any
			// exception.
			try
			{
				if (this.GetStatementKind() == 1)
				{
					int count = this.CountSelectColumns();
					if (count > 0)
					{
						TokenSequence[] columns = new TokenSequence[count] ;

						for (int i = 0; i < count; i++)
						{
							columns[i] = new TokenSequence((ArrayList)this.GetSelectColumn(i), syntax);
						}
						return columns;
					}
				}
			}
			catch(Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Value taken from the connection context, or -1 without one.
		/// </summary>
		internal int ContextSetting
		{
			get
			{
				int numDeleted = -1;

				if (Context != null)
				{
					numDeleted = Context.BuilderState;
				}
				return numDeleted;
			}
		}

		/// <summary>
		/// The first keyword of the statement in lower case.
		/// </summary>
		internal string StatementKeyword
		{
			get
			{
				return firstKeyword;
			}
		}

		internal static bool UsesAtMarkers(TokenType sqlsyn)
		{
			if (sqlsyn == TokenType.Symbol
				|| sqlsyn == TokenType.Number
				|| sqlsyn == TokenType.Keyword)
			{
				return true;
			}
			return false;
		}

		internal static bool UsesColonMarkers(TokenType sqlsyn)
		{
			// Keyword is the only syntax accepted by both this and UsesAtMarkers.
			if ((sqlsyn == TokenType.Identifier)
				|| (sqlsyn == TokenType.Keyword))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Position carries the options value that TryAdvance loads together with the text.
		/// </summary>
		private class Substitution
		{
			internal string Text;
			internal int Position;
		}
	}
}
