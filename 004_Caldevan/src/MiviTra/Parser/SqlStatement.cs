/*
 * Parses one SQL string into a parse tree as soon as it is constructed. It then scans the text,
 * substitutes brace values, detects the statement kind and counts placeholders. Later calls answer
 * questions about text, select columns, insert and update arguments and table names from that
 * tree. Several helpers build NodeFinder or NodeCounter objects on first use and cache them in
 * fields. A deferred instance has no text until parts are added with AddPart, and each
 * MoveNextPart call reparses the next part.
 */
using System;
using System.Collections;
using System.Text;
using Core.Common;

namespace MiviTra.Parser
{
	/// <summary>
	/// The basic syntax analyzer. Analyzes one SQL statement (from the given string 
	/// value), determines its kind and gives access to its parts.
	/// </summary>
	internal partial class SqlStatement
	{
		/// <summary>
		/// Versioning revision control for the local repository. 
		/// </summary>
		internal const string RevisionTag = "$Revision$";
		#region member_Variables

		#region LexOptions
		/// <summary>
		/// These are bit flags combined in options. Scan copies bits 4, 8 and 16 through, and
		/// derives bits 1 and 2 from the text.
		/// </summary>
		internal const int FlagNone	 = 0;
		internal const int FlagParameters     = 1;
		internal const int FlagBraces = 2;
		internal const int FlagQuoted = 4;
		internal const int FlagEscaped = 8;
		internal const int FlagTrimmed = 16;
		#endregion LexOptions

		#region SQLTypes

		/// <summary>
		/// These values are stored in statementKind. Other methods compare against them as literal
		/// numbers: 1 select, 2 create table, 4 insert, 5 update, 7 other DDL. Code 3 is set when
		/// IsProcedureCall holds.
		/// </summary>
		internal const int KindUnknown = 0;
		internal const int KindSelect = 1;
		internal const int KindCreateTable = 2;
		internal const int KindWith = 3;
		internal const int KindInsert = 4;
		internal const int KindUpdate = 5;
		internal const int KindDelete = 6;
		internal const int KindDdl  = 7; // Create, Alter, Drop

		#endregion SQLTypes
		
		/// <summary>
		/// Statement text.
		/// </summary>
		private string sqlText;

		private bool trimmed;

		private bool cached;

		/// <summary>
		/// May be null. Analyze only runs brace replacement when it is set, and BuilderState
		/// returns -1 without it.
		/// </summary>
		internal QueryBuilder context = null;

		/// <summary>
		/// Holds option values above.
		/// </summary>
		private int options;

		private bool expandWildcards;

		private char parameterPrefix;

		/// <summary>
		/// Final statement type holder.
		/// </summary>
		private int statementKind;

		/// <summary>
		/// Final destination for the stream of lexeme.
		/// </summary>
		private ParseNode parseTree;

		/// <summary>
		/// Null until CountTableColumns runs. Element 0 is then the NodeCounter that the column
		/// getters and setters read.
		/// </summary>
		private System.Collections.ArrayList tableColumns;

		private NodeFinder selectFinder;

		/// <summary>
		/// True if the statement holds braces.
		/// </summary>
		private bool hasBraces;

		/// <summary>
		/// True if the statement holds parameter markers.
		/// </summary>
		private bool hasParameters;

		/// <summary>
		/// True only for the constructor that takes no text.
		/// </summary>
		private bool deferred = false;

		private System.Collections.ArrayList pendingParts;

		/// <summary>
		/// Index of the next part that MoveNextPart will analyze. ClearParts resets it to 0.
		/// </summary>
		private int pendingIndex = 0;

		#region SELECT

		private ParseNode headerTree;

		private ParseNode valuesTree;

		private ParseNode columnsTree;

		private ParseNode updateTree;

		/// <summary>
		/// Built on the first insert call to GetArgument and kept for later calls. columnNodes
		/// follows the same pattern.
		/// </summary>
		private System.Collections.ArrayList valueNodes;

		private int valueCount;

		private System.Collections.ArrayList columnNodes;

		private int columnCount;

		/// <summary>
		/// Built on the first update call to GetArgument, together with updateCount, and reused
		/// afterward.
		/// </summary>
		private NodeFinder updateFinder;

		private int updateCount = 0;

		private System.Collections.ArrayList parameterTokens;

		/// <summary>
		/// Leading keyword of the statement in lower case.
		/// </summary>
		private string keyword;

		private System.Collections.ArrayList scanResults;

		private TokenKind dialect;
		#endregion SELECT


		#endregion member_Variables

		/// <summary>
		/// All settings are assigned before Analyze, because Scan reads options, dialect and
		/// context.
		/// </summary>
		internal SqlStatement(string sql, int opts, char prefix, bool expand, QueryBuilder builder, TokenKind kind)
		{
			sqlText       = sql;
			options    = opts;
			parameterPrefix = prefix;
			expandWildcards = expand;
			context      = builder;
			dialect = kind;
			this.Analyze();
		}

		/// <summary>
		/// Copies the settings of another statement but parses the new text.
		/// </summary>
		internal SqlStatement(string sql, SqlStatement source)
		{
			sqlText          = sql;
			options       = source.options;
			parameterPrefix    = source.parameterPrefix;
			expandWildcards   = source.expandWildcards;
			context         = source.context;
			dialect    = source.dialect;

			this.Analyze();
		}

		/// <summary>
		/// Reparses the same text with different option flags.
		/// </summary>
		internal SqlStatement(SqlStatement source, int opts )
		{
			sqlText          = source.sqlText;
			options       = opts;
			parameterPrefix    = source.parameterPrefix;
			expandWildcards   = source.expandWildcards;
			context         = source.context;
			dialect    = source.dialect;
			
			this.Analyze();
		}
		
		/// <summary>
		/// No text and no analysis, so parseTree stays null until MoveNextPart runs.
		/// </summary>
		internal SqlStatement(char prefix, bool expand, QueryBuilder builder, TokenKind kind)
		{
			parameterPrefix = prefix;
			expandWildcards = expand;
			context = builder;
			dialect = kind;
			deferred = true;
		}

		internal QueryBuilder GetContext()
		{
			return context;
		}

		internal void SetContext( QueryBuilder builder )
		{
			context = builder;
		}

		#region _______________public_pure_cousin_routines

		internal void Traverse()
		{
			TreeVisitor walker = new TreeVisitor();
			walker.WalkSubtree(parseTree);
		}
		
		/// <summary>
		/// The order matters. Scan sets parseTree, hasBraces and hasParameters, which the later
		/// steps read. Replacement runs before kind detection, so the kind is read from the
		/// substituted tree. Placeholder counting needs statementKind, because it returns 0 for
		/// kinds 2 and 7.
		/// </summary>
		private void Analyze()
		{
			this.Scan();

			if( context != null && hasBraces )
			{
				ValueReplacer replacer = new ValueReplacer( dialect );
				replacer.Replace( parseTree, context );
			}

			this.DetectStatementKind();

			if( hasParameters )
			{
				this.CountPlaceholders();
			}
		}

		/// <summary>
		/// Each part's Position becomes the options value for its reparse. The result stays false
		/// on every path.
		/// </summary>
		internal bool MoveNextPart()	
		{
			bool result = false;
			
			if( (pendingParts != null) && (pendingIndex < pendingParts.Count) )  
			{
				SqlStatement.PendingPart part = (SqlStatement.PendingPart) pendingParts[pendingIndex];
				sqlText          = part.Text;
				options       = part.Position;
				this.Analyze();
				pendingIndex++;
			}
			
			return result;
		}
		
		internal bool IsDeferred()
		{
			return deferred;
		}		
		
		/// <summary>
		/// pendingParts is null until AddPart has run once, so this method and ClearParts need at
		/// least one AddPart call first.
		/// </summary>
		internal int GetPendingCount()	
		{
			return pendingParts.Count;
		}
		
		internal void AddPart( string text, int position ) 
		{
			if( pendingParts == null )
			{
				pendingParts = new System.Collections.ArrayList();
			}
			
			SqlStatement.PendingPart part = new SqlStatement.PendingPart();
			part.Text = text;
			part.Position = position;
			
			pendingParts.Add( part );
		}

		internal void ClearParts()	
		{
			pendingParts.Clear();
			pendingIndex = 0;
		}

		internal String GetSqlText()	
		{
			return sqlText;
		}

		/// <summary>
		/// Uses generation mode true, and any exception yields an empty string. DetectStatementKind
		/// lower-cases this text.
		/// </summary>
		internal string GetRawText()	
		{
			try {
				SqlTextGenerator tokenizer = new SqlTextGenerator();
				return tokenizer.GenerateTextMode( parseTree, true );
			} catch( System.Exception ) {}
			
			return "";
		}
		
		/// <summary>
		/// Returns the statement type found by <code>DetectStatementKind</code>.
		/// </summary>
		/// <returns></returns>
		internal int CharClassifier()
		{
			return statementKind;
		}

		internal string GetPlainText()	
		{
			try 
			{
				SqlTextGenerator tokenizer = new SqlTextGenerator();
				return tokenizer.GenerateTextMode( parseTree, false );
			} 
			catch( System.Exception ) {}
			
			return "";
		}

		internal void WriteTo( ResultWriter output, System.Text.Encoding encoding )
		{
			SqlTextGenerator tokenizer = new SqlTextGenerator();
			tokenizer.WriteTo( parseTree, output, encoding );
		}
		
		/// <summary>
		/// Returns null for every kind except 1.
		/// </summary>
		internal string GetSelectText()
		{
			if( this.CharClassifier() == 1 )//being select
			{
				SqlTextGenerator tokenizer = new SqlTextGenerator();
		 		return tokenizer.GenerateText( parseTree );
			}
			
			return null;
		}

		#endregion _______________public_pure_cousin_routines


		#region _______________public_processing_routines

		/// <summary>
		/// Runs a text search with a temporary finder and then drops it. A following
		/// GetSelectColumn therefore builds a fresh finder through CountSelectColumns.
		/// </summary>
		internal void ReplaceSelectList( string text )
		{
			selectFinder = new NodeFinder( dialect );
			selectFinder.FindText( parseTree, text );
			selectFinder = null;
		}

		internal void SetHeaderTree( ParseNode tree )
		{
			headerTree  = tree;
		}
		
		internal void SetColumnsTree( ParseNode tree )
		{
			columnsTree = tree;
		}

		internal void SetValuesTree( ParseNode tree )
		{
			valuesTree   = tree;
		}

		internal void SetUpdateTree( ParseNode tree )
		{
			updateTree  = tree;
		}

		/// <summary>
		/// Returns null when no header tree was set or generation throws.
		/// </summary>
		internal string GetHeaderText()	
		{
			string text = null;
			
			try 
			{
				if( headerTree != null ) 
				{
					SqlTextGenerator tokenizer = new SqlTextGenerator();
					text = tokenizer.GenerateTextMode( headerTree, false );
				}
			} 
			catch( System.Exception ) {}
			
			return text;
		}

		/// <summary>
		/// index counts matches starting at 1. For update, groups are examined in order, and each
		/// group holding a token of kind 1018 counts as one match. Trace for index 2: group 0
		/// matches (found 1), group 1 does not, group 2 matches (found 2). Group 2 is then returned
		/// joined with "=". Index 0, or an index above the count, gives null.
		/// </summary>
		internal string GetArgument( int index )
		{
			try 
			{
				if( statementKind == 5 )//update
				{ 
					if( (updateTree != null) && (updateFinder == null) ) 
					{
						updateFinder = new NodeFinder( dialect );
						updateCount = updateFinder.CountNodes( updateTree );
					}
					if( index <= updateCount ) 
					{
						int found = 0;
						System.Collections.ArrayList nodes = null;
						int position = 0;
						
						while( (found < index) && (position < updateCount) ) 
						{
							nodes = updateFinder.GetNodesByKind( position );
							
							if( this.HasTokenOfKind( nodes, 1018 ) )
							{
								found++;
							}
							position++;
							
							// Drops groups before the wanted match, so only the group that
							// completes the count survives the loop.
							if( found < index ) 
							{
								nodes = null;
							}
						}
						
						if( nodes != null ) 
						{
							return this.JoinGroup( nodes, "=" );
						}
					}
				}
				else if( (statementKind == 4) && (columnsTree != null) )//insert
				{
					// For insert, the column list is searched the same way. position ends one past
					// the matched column group, and the value group at position-1 is returned.
					if( valueNodes == null ) 
					{
						valueNodes = new System.Collections.ArrayList();
						valueCount = this.CollectNodes( valuesTree, valueNodes );
					}
					if( columnNodes == null ) 
					{
						columnNodes = new System.Collections.ArrayList();
						columnCount = this.CollectNodes( columnsTree, columnNodes );
					}
					System.Collections.ArrayList items			= null;
					int position		= 0;
					int found	= 0;

					if( index <= columnCount ) 
					{
						while( found < index ) 
						{
							items = this.GetNodesOfKind( columnNodes, position++ );
							
							// Running out of column groups before index matches gives null.
							if( items == null ) 
							{
								return null;
							}
							if( this.HasTokenOfKind( items, 1018 ) )
							{
								found++;
							}
						}
					}
					
					// position stays 0 when index is 0 or above columnCount, so nothing is
					// returned.
					if( position != 0 )  // if atleast one object has been found
					{
						// When there are fewer value groups than columns, the column position
						// itself is returned as text. For example, with column 3 matched and 2
						// values, the result is "3".
						if( position > valueCount ) 
						{
							return position.ToString();
						}
						items = this.GetNodesOfKind( valueNodes, position-1 );
						return this.JoinGroup( items, (string) null );
					}
				}
			} 
			catch( System.Exception ) {}
			
			return null;
		}

		#endregion _______________public_processing_routines


		#region _______________private_processing_routines

		/// <summary>
		/// hasParameters and hasBraces are computed from the raw text before parsing. Example:
		/// options 4 with text holding '{' but no marker gives flags 4|2 = 6.
		/// </summary>
		private void Scan()
		{
			QueryParser scanner = null;
			int flags = 0;
			hasParameters = ContainsParameterMarker( sqlText, dialect );
			hasBraces = this.HasBraces();

			if( (options & 4) != 0 ) 
			{
				flags |= 4;
			}
						
			if( (options & 8) != 0 ) 
			{
				flags |= 8;
			}
			
			if( (options & 16) != 0 ) 
			{
				flags |= 16;
			}
			
			if( hasParameters ) 
			{
				flags |= 1;
			}
			
			if( hasBraces ) 
			{
				// The brace flag is set only when braces exist and option bit 4 or 2 is on.
				if( ((options & 4) != 0) || ((options & 2) != 0) ) 
				{
					flags |= 2;
				}
			}
			
			scanner = new QueryParser( context, flags, expandWildcards, dialect );
			// Links the parser back to this statement.
			scanner.SetBuilder( this );
			
			parseTree = scanner.Parse( sqlText, '"' );
			
			scanResults = scanner.ScratchList;
		}

		internal int CountPlaceholders()
		{
			return this.CountMatchingTokens(dialect);
		}

		/// <summary>
		/// Returns 0 without walking when the text has no markers or the kind is 2 or 7. Otherwise
		/// it keeps the collected list in parameterTokens.
		/// </summary>
		internal int CountMatchingTokens( TokenKind kind )
		{
			if ( !hasParameters || statementKind == 2 || statementKind == 7)
			{
				return 0;
			}
			
			TokenCollector collector = new TokenCollector( kind );
			parameterTokens = collector.Collect(parseTree);
			return parameterTokens.Count;
		}

		/// <summary>
		/// Classifies the statement by its lower-cased leading text. The IsProcedureCall() check comes first, so
		/// it takes priority over a plain select. "create table" must be tested before the general
		/// "create" prefix, or it would be classified as DDL.
		/// </summary>
		internal bool DetectStatementKind()	
		{
			bool isQuery;
			
			// The select, insert, update, delete and create table tests compare the entire lowered
			// text. Only the DDL branch uses prefixes. The result is true for kinds 3 and 1.
			string text = this.GetRawText();
			keyword = text.ToLower();
			
			if (this.IsProcedureCall()) 
			{
				isQuery = true;
				statementKind = 3;
			} 
			else if ( keyword.Equals("select") || keyword.Equals("with") || keyword.Equals("xquery")) 
			{
				isQuery = true;
				statementKind = 1;
			} 
			else if ( keyword.Equals("insert") ) 
			{
				isQuery = false;
				statementKind = 4;
			} 
			else if ( keyword.Equals("update")) 
			{
				isQuery = false;
				statementKind = 5;
			} 
			else if ( keyword.Equals("delete")) 
			{
				isQuery = false;
				statementKind = 6;
			} 
			else if ( keyword.Equals( "create table" ) ) 
			{
				isQuery = false;
				statementKind = 2;
			} 
			else if ( 
				keyword.StartsWith( "create") || keyword.StartsWith( "alter" ) || keyword.StartsWith ( "drop" ) 
			) 
			{
				isQuery = false;
				statementKind = 7;
			}
			else 
			{
				isQuery = false;
				statementKind = 0;
			}
			
			return isQuery;
		}

		/// <summary>
		/// Returns -1 unless the kind is 2, and 0 if collection throws. Each call replaces the
		/// previous tableColumns list.
		/// </summary>
		internal int CountTableColumns()
		{
			if (this.CharClassifier() != 2) 
			{
				return -1;
			} 
			
			try 
			{
				tableColumns = new System.Collections.ArrayList();
				return this.CollectNodes( parseTree, tableColumns );
			} 
			catch (System.Exception) {}
			
			return 0;
		}
		
		internal System.Collections.ArrayList GetTableColumns( int index )
		{
			try 
			{
				if ( tableColumns == null ) 
				{
					return null;
				}
				return this.GetNodesAt( tableColumns, index );
			} 
			catch( System.Exception ) {}
			
			return null;
		}

		internal void SetTableColumnName( int index, string name )
		{
			try 
			{
				if( tableColumns != null ) 
				{
					this.SetNodeText( tableColumns, index, name );
				}
			} 
			catch( System.Exception ) {}
		}
		
		/// <summary>
		/// Appends a new counter to target. The getters read element 0, so target must be empty
		/// beforehand for this counter to be the one used.
		/// </summary>
		internal int CollectNodes( ParseNode tree, System.Collections.ArrayList target )
		{
			NodeCounter counter = new NodeCounter( dialect );
			target.Add( counter );
			
			return counter.Count( tree );
		}

		internal int CollectTokens( System.Collections.ArrayList target ) 
		{
 			return this.CollectNodes( parseTree, target );
		}

		internal System.Collections.ArrayList GetNodesAt( System.Collections.ArrayList collectors, int index )
		{
			return ((NodeCollector) collectors[0]).GetGroup( index );
		}

		internal System.Collections.ArrayList GetNodesOfKind( System.Collections.ArrayList collectors, int index )
		{
			return ((NodeCollector) collectors[0]).GetNodesByKind( index );
		}

		/// <summary>
		/// A trailing space is appended to the new text. SetSelectColumn does the same.
		/// </summary>
		internal void SetNodeText( System.Collections.ArrayList collectors, int index, string text ) 
		{
			((NodeCollector) collectors[0]).SetGroup( index, text + " " );
		}

		/// <summary>
		/// Joins each column's tokens and puts ", " between columns. For example, columns ["a"] and
		/// ["b"," ","c"] give "a, b c". A non-select yields a count of -1, so the result is an
		/// empty string. An exception gives null.
		/// </summary>
		internal string JoinSelectColumns()
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			
			try 
			{
				int count = this.CountSelectColumns();
				System.Collections.ArrayList column;
				
				int tokenCount;
				for( int columnIndex = 0; columnIndex < count; columnIndex++ ) 
				{
					column = this.GetSelectColumn( columnIndex );
					tokenCount = column.Count;
					
					for( int tokenIndex = 0; tokenIndex < tokenCount; tokenIndex++ ) 
					{
						text.Append( (string) column[ tokenIndex ] );
					}
					
					if( columnIndex < count - 1 )
					{ 
						text.Append( ", " );
					}
				}
			} 
			catch( System.Exception ) 
			{
				return null;
			}
			
			return text.ToString();
		}

		/// <summary>
		/// Each call replaces selectFinder with a new finder and recounts.
		/// </summary>
		internal int CountSelectColumns()
		{
			if( this.CharClassifier() != 1 )
			{ 
				return -1;
			}
			
			selectFinder = new NodeFinder( dialect );
			return selectFinder.CountNodes( parseTree );
		}

		/// <summary>
		/// Returns a specified column list node.
		/// </summary>
		/// <param name="index">The column list node index.</param>
		/// <returns>Specified node from ArrayList.</returns>
		internal System.Collections.ArrayList GetSelectColumn( int index ) 
		{
			// Builds the finder on first use. For a non-select this returns null.
			if( (selectFinder == null) && (this.CountSelectColumns() == -1) )
			{ 
				return null;
			}
			
			return selectFinder.GetGroup( index );
		}

		internal void SetSelectColumn( int index, string text ) 
		{
			if( (selectFinder == null) && (this.CountSelectColumns() == -1) )
			{ 
				return;
			}
			
			selectFinder.SetGroup( index, text + " " );
		}

		/// <summary>
		/// Compares whole tokens, ignoring case.
		/// </summary>
		internal bool ContainsKeyword( System.Collections.ArrayList tokens, string word ) 
		{
			for (int count = tokens.Count, index = 0; index < count; index++) if (string.Compare(word, (string) tokens[index], true) == 0) return true;
			return false;
		}

		/// <summary>
		/// Only select statements are handled. Name parts are expected at even positions with '.'
		/// or ':' separators between them, and appending stops at the first name token that sits
		/// where a separator belongs. Example: ["db", ".", "t"] gives "db.t", and ["a", "b"] gives
		/// "a". Any ',' token gives null.
		/// </summary>
		internal string GetTableName()
		{
			string name = null;
			
			if( this.CharClassifier() == 1 )
			{ 
				ArgumentCollector collector = new ArgumentCollector();
				collector.Collect( parseTree );
				
				int count = collector.GetCount();
				if( count > 0 ) 
				{
					name				=	"";
					bool appending		= true;
					int nameParity	= 1;
				  
					for( int index = 0; index < count; index++ ) 
					{
						string token =	collector.GetItem( index );
						char first = token[ 0 ];
				
						if( index % 2 == 0 ) 
						{
							// A separator at an even position flips the expected separator
							// position to even.
							if( first == '.'  || first == ':' ) 
							{
								nameParity = 0;
							}
						}
						if( (index % 2 == nameParity) && (first != '.') && (first != ':') ) 
						{
							appending = false;
						}
						
						if( first == ',' ) 
						{
							name = null;
							break;
						}
						
						if( appending ) 
						{
							name += token;
						}
					}
				}
			}
			
			return name;
		}

		/// <summary>
		/// Looks only at select statements for a node of the given kind. A search that throws
		/// counts as not found.
		/// </summary>
		internal bool HasErrorCode( int code )
		{
			bool found = false;
			
			if( this.CharClassifier() == 1 ) 
			{
				NodeKindFinder finder = new NodeKindFinder();
				
				try 
				{
					if( finder.FindNode( parseTree, code ) != null ) 
					{
						found = true;
					}
				} 
				catch( System.Exception ) {}
			}
			
			return found;
		}

		#endregion _______________ private_processing_routines

		internal int BuilderState
		{
			get
			{
				int state = -1;

				if (context != null) 
				{
					state = context.BuilderState;
				}

				return state;
			}
		}

		//return the leading keyword of the statement
		internal String StatementKeyword
		{
			get
			{
				return keyword;
			}
		}

		#region Constraints_Stuff

		internal bool IsCached()
		{
			return cached;
		}	
		
		internal void SetCached( bool value )
		{
			cached = value;
		}
	
		internal bool IsTrimmed()
		{
			return trimmed;
		}
		#endregion

		#region Detect Constraints

		internal void SetTrimmed( bool value ) 
		{
			trimmed = value;
		}
		
		internal bool HasCode1010()
		{ 
			return this.HasErrorCode( 1010 );
		}
		
		internal bool HasCode1013() 
		{
			return this.HasErrorCode( 1013 );
		}

		internal bool HasCode1011() 
		{
			return this.HasErrorCode( 1011 );
		}

		internal bool HasCode1012() 
		{
			return this.HasErrorCode( 1012 );
		}

		#endregion Detect Constraints


		#region Utility_Methods

		/// <summary>
		/// True when any select column holds one of the words or a "?" token. A null or empty words
		/// array gives false, because the inner loop never runs. A non-select also gives false,
		/// since its count is -1.
		/// </summary>
		internal bool ContainsAnyKeyword( String[] words ) 
		{
			if( words == null )
			{ 
				return false;
			}
			
			int count = this.CountSelectColumns();
			System.Collections.ArrayList column;
			
			for( int columnIndex = 0; columnIndex < count; columnIndex++ ) 
			{
				column = this.GetSelectColumn( columnIndex );
				
				for( int wordIndex = 0; wordIndex < words.Length; wordIndex++ ) 
				{
					if( this.ContainsKeyword( column, words[ wordIndex ] ) || this.ContainsKeyword( column, "?" ) ) 
					{
						return true;
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Only the first select column is checked for DISTINCT.
		/// </summary>
		internal bool IsDistinct()
		{
			if(this.CountSelectColumns() > 0) 
			{
				System.Collections.ArrayList column = this.GetSelectColumn(0);
				if (this.ContainsKeyword(column, "DISTINCT")) 
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// The dialect chooses the marker set. Number gives ':', while Symbol and Text give '@'.
		/// EndOfInput is in both groups, so it falls through to all three markers, as does any
		/// other kind.
		/// </summary>
		internal static bool ContainsParameterMarker( string text, TokenKind kind ) 
		{
			char[] markers;
			if (UsesColonParameters(kind) && !(UsesAtParameters(kind))) 
			{
				markers = new char[]{ ':' };
			}
			else if (UsesAtParameters(kind) && !(UsesColonParameters(kind))) 
			{
				markers = new char[]{ '@' };
			}
			else 
			{
				markers = new char[]{ '?', '@', ':' };
			}
			
			if (text.IndexOfAny( markers ) == -1)
			{ 
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Any '{' anywhere in the raw text counts, wherever it appears.
		/// </summary>
		private bool HasBraces() 
		{
			if (sqlText.IndexOf ('{') == -1) 
			{
				return false;
			}
			return true;
		}

		internal System.Collections.ArrayList ExtractNames() 
		{
			return new TokenClassifier( dialect ).CollectNames( parseTree );
		}

		/// <summary>
		/// Returns null for a non-select, for no columns, or when building a group throws.
		/// </summary>
		internal TokenGroup[] GetSelectColumnsInfo() 
		{
			try 
			{
				int count;
				if( this.CharClassifier() == 1 ) 
				{
					if ( ( count = this.CountSelectColumns() ) > 0 ) 
					{
						TokenGroup[] groups = new TokenGroup[ count ];

						for( int index = 0; index < count; index++ ) 
						{
							groups[ index ] = new TokenGroup( this.GetSelectColumn( index ), dialect );
						}
						return groups;
					}
				}
			} 
			catch( System.Exception ) {}
			
			return null;
		}
		
		#endregion Utility_Methods

 
		private class PendingPart
		{ 
			/// <summary>
			/// Text is reparsed on MoveNextPart, and Position is used as its options value.
			/// </summary>
			internal string Text;
			internal int      Position;
		}
		
		internal static bool UsesAtParameters( TokenKind kind ) 
		{
			if (kind == MiviTra.Parser.TokenKind.Symbol || 
				kind == MiviTra.Parser.TokenKind.Text	|| 
				kind == MiviTra.Parser.TokenKind.EndOfInput) 
			{
				return true;
			}
			
			return false;
		}

		internal static bool UsesColonParameters( TokenKind kind ) 
		{
			if (kind == MiviTra.Parser.TokenKind.Number || 
				kind == MiviTra.Parser.TokenKind.EndOfInput) 
			{
				return true;
			}
			return false;
		}

	}

}
