using System;
using System.Collections;
using System.Security.Permissions;
using System.Text;
using MiviTra.Common;

namespace MiviTra.Parser
{
    /// <summary>
    /// Rebuilds SQL text from a parse tree by visiting nodes in pre-order and writing each node
    /// value. Output goes to the StringBuilder when one exists, otherwise to the stream.
    /// </summary>
    internal class BaseSQLStringGenerator : BaseSQLTreeTraversalVisitor
    {
        internal const string footprint="$Revision:   1.10.2.0  $";
        private Boolean findVerbOnly;
        private bool whereZeroEqualOne;
        private System.Text.StringBuilder SQL;
        private int skipUntilBackToLevel = -1;
        private UtilStringStream stringStream;
        private System.Text.Encoding encoding;
        /// <summary>
        /// With findVerbOnly, returns the leading keyword instead of the full text. Any word
        /// starting with SELECT becomes "select"; CREATE is paired with the next word, so "CREATE
        /// TABLE t" yields "CREATE TABLE". An empty tree yields an empty string.
        /// </summary>
        internal string generateSQL(BaseSQLTreeNode root, bool findVerbOnly)
        {
			BaseSQLTreePreOrderTraverser tournament = new BaseSQLTreePreOrderTraverser();
            this.findVerbOnly = findVerbOnly;
			SQL = new System.Text.StringBuilder();
			tournament.setVisitor(this);
			tournament.traverse (root);

            if (findVerbOnly)
			{
                // '(' is a delimiter so that text like "select(" still yields the verb.
                char[] delimiters = new char[6] {' ', '\t', '\n', '\r', '\f', '('};
                Tokens verbWords = new Tokens(SQL.ToString(), delimiters);
                System.Collections.IEnumerator verbWordPointer = verbWords.GetEnumerator();

                String verb = "";
                if (verbWordPointer.MoveNext())
                {
                    verb = verbWordPointer.Current as String;
                    if (verb.ToUpper().StartsWith("SELECT"))
                        verb = "select";
                    else if (verb.ToUpper().StartsWith("CREATE") && verbWordPointer.MoveNext())
                        verb = verb + " " + verbWordPointer.Current as String;
                }
                return verb;
			}

			return SQL.ToString();
		}

        /*
         * For strings that may be extremely long, like a BLOB column update,
         * it's better to write directly to a stream than push into a StringBuilder.
         * The StringBuilder is somewhat inefficient when its buffer has to be
         * grown.  Also, there are memory constraints to consider.  Since BLOB parameters
         * are streamed, the SQL statement stream has to be also.
         */
        public void generateSQL (BaseSQLTreeNode root, UtilStringStream stringStream, System.Text.Encoding encoding)
        {
            MiviTra.Parser.BaseSQLTreePreOrderTraverser tournament = new BaseSQLTreePreOrderTraverser ();
            this.stringStream = stringStream;
            this.encoding = encoding;
            tournament.setVisitor (this);
            tournament.traverse (root);
        }

        internal String generateSQLWhereZeroEqualOne(BaseSQLTreeNode root)
        {
			// The result keeps every node except the where clause, which becomes " where 0 = 1 ",
			// a condition that is never true, so the statement returns no rows.
			whereZeroEqualOne = true;
			return generateSQL (root, false);
		}

		internal override bool visit(BaseSQLTreeNode node, int level)
        {
            bool notDone = true;
            if (whereZeroEqualOne)
            {
                if (node.Type == BaseSQLTreeNode.NODE_WHERE_CLAUSE && skipUntilBackToLevel == -1)
                {
                    if (SQL != null)
                    {
                        SQL.Append(" where 0 = 1 ");
                    }
                    else
                    {
                        stringStream.write (" where 0 = 1 ", encoding);
                    }
                    // Records the where node's level. Deeper nodes are its contents and are
                    // skipped; the first node at this level or shallower ends the skip. For
                    // example, with the where at level 2, nodes at levels 3 and 4 are dropped and
                    // the next level-2 node is written again.
                    skipUntilBackToLevel = level;
                }
                else
                {
                    if (skipUntilBackToLevel >= level)
                    {
                        skipUntilBackToLevel = -1;
                    }
                    if (skipUntilBackToLevel == -1 && node.Value != null)
                    {
                        if (SQL != null)
                        {
                            SQL.Append(node.Value);
                        }
                        else
                        {
                            stringStream.write (node.Value, encoding);
                        }
                    }
                }
            }
            else if (node.Value != null)
            {
                if (SQL != null)
                {
                    SQL.Append(node.Value);
                }
                else
                {
                    stringStream.write (node.Value, encoding);
                }
            }
            // In verb mode the traversal stops at the first valued node that is not whitespace,
            // "create" or "(", so only the leading words are ever rendered.
            if (findVerbOnly && node.Value != null && node.Type != BaseSQLTreeNode.NODE_WHITESPACE && 
                !node.equalsIgnoreCase("create") && !node.equalsIgnoreCase("("))
            {
                notDone = false;
            }
            return notDone;
		}
    }

    /*
        Represents a reference for a table and can represent any of the below. Creation of TableReference will be
        through the calls to "addPart()" and successive calls to that will build up the table reference depending
        upon the ordering of the part. Each call to "addPart" will provide us one unit of the table reference. From
        this each of the below are mapped to the respective parts of the table reference.

            "catalog.user.table"                - catalog.user.table
            "catalog.user.table correlation"    - catalog.user.table correlation
            "catalog.user.table as correlation" - catalog.user.table as correlation
            "user.table"                        - user.table
                                                - "user.table correlation"
            "user.table as correlation"         - "user.table as correlation"
            "table"                             - table
            "table correlation"                 - "table correlation"
            "table as correlation"              - "table as correlation"
            "catalog.user.table outerJoinType join (joinRestrictions)"
            "catalog.user.table correlation outerJoinType join (joinRestrictions)"
            "catalog.user.table as correlation outerJoinType join (joinRestrictions)"
            "user.table outerJoinType join (joinRestrictions)"
            "user.table correlation outerJoinType join (joinRestrictions)"
            "user.table as correlation outerJoinType join (joinRestrictions)"
            "table outerJoinType join (joinRestrictions)"
            "table correlation outerJoinType join (joinRestrictions)"
            "table as correlation outerJoinType join (joinRestrictions)"
            "(select whatever from something) correlation"
            "{oj outerJoin}"
            "(outerJoin)"
    */
    internal sealed class BaseSQLTableReference
    {
        internal const string footprint="$Revision:   1.1.2.0  $";
        internal ArrayList parts = new ArrayList();         // This is the total table reference, run it through a tokenizer and add each piece to the arraylist
        internal string correlation = "";                   // Any correlation value, spaces afterwards should be trimmed off
        private int dots = 0;       // count of how many dots are in the table reference


        internal void addPart(String part)
        {
            if ((String.Compare(part, ".", true)) == 0)
                dots++;
            parts.Add (part);
        }
        internal void setCorrelation(String correlation)
        {
            this.correlation = correlation;
        }

        internal String getCorrelation ()
        {
            return correlation;
        }

        /// <summary>
        /// Dots are stored as parts, so "cat.usr.tbl" has five parts (catalog at 0, schema at 2)
        /// and "usr.tbl" has three (schema at 0).
        /// </summary>
        internal String getCatalog ()
        {
            if (parts.Count >= 4)
                return (string) parts [0];
            else    // Only has schema and table
                return "";
        }

        internal String getSchema ()
        {
            int pC = parts.Count;
            if (pC == 5)
                return (string) parts [2];  // schema could be in the second index
            else if (pC == 3)   // Only has has schema and table
                return (string) parts [0];  // schema in the 0 slot
            else    // Only has a table name
                return "";  // no schema
        }

        /// <summary>
        /// Throws when no part has been added.
        /// </summary>
        internal String getTable()
        {
            return (string) parts [parts.Count - 1];    // End element of the array
        }

        /// <summary>
        /// Parts are joined with no separator added, since the dots are parts of their own.
        /// </summary>
        internal String getFullReference ()
        {
            int pC = parts.Count;
            StringBuilder ftr = new StringBuilder ();
            for (int i = 0; i < pC; i++)
            {
                ftr.Append ((string) parts [i]);
            }
            return ftr.ToString ();
        }
    }


    internal class BaseSQLToken
    {
        internal const string footprint="$Revision:   1.7.2.0  $";
        private string m_value;
		private int m_type;

		internal int Type
		{
			get { return m_type; }
			set { m_type = value; }
		}
		internal string Value
		{
			get { return m_value; }
			set { m_value = value; }
		}
		internal Boolean equalsIgnoreCase(String str)
		{
			return (String.Compare(str, m_value, true) == 0);
		}
    }

    internal class BaseSQLTreeNode
    {
        internal const string footprint="$Revision:   1.16.2.0  $";
		internal const int NODE_ESCAPE_ROOT         = 8192;		
		internal const int NODE_TIME_ESCAPE			= 8193;		
		internal const int NODE_DATE_ESCAPE			= 8194;		
		internal const int NODE_TIMESTAMP_ESCAPE	= 8196;		
		internal const int NODE_FUNCTION_ESCAPE		= 8200;		
		internal const int NODE_OUTER_JOIN_ESCAPE	= 8208;		
		internal const int NODE_CALL_PROCEDURE_ESCAPE	= 8209;		
		internal const int NODE_CALL_FUNCTION_ESCAPE	= 8210;
        internal const int NODE_ESCAPE_ESCAPE       = 8212;
        internal const int NODE_EXTENSION_ESCAPE    = 8214;
        internal const int NODE_ROOT                = 1001;
		internal const int NODE_STATEMENT_ROOT		= 1002;		
		internal const int NODE_SELECT_STATEMENT	= 1003;		
		internal const int NODE_INSERT_STATEMENT	= 1004;		
		internal const int NODE_UPDATE_STATEMENT	= 1005;		
		internal const int NODE_UNKNOWN_STATEMENT	= 1006;		
		internal const int NODE_PAREN_ROOT			= 1007;		
		internal const int NODE_FROM_CLAUSE			= 1008;		
		internal const int NODE_WHERE_CLAUSE		= 1009;		
		internal const int NODE_GROUPBY_CLAUSE		= 1010;		
		internal const int NODE_SETOP_ROOT			= 1011;		
		internal const int NODE_ORDERBY_CLAUSE		= 1012;		
		internal const int NODE_HAVING_CLAUSE		= 1013;		
		internal const int NODE_LIST_PART			= 1014;		
		internal const int NODE_STATEMENT_SEPARATOR	= 1015;		
		internal const int NODE_UNKNOWN 			= 1016;		
		internal const int NODE_ANSI_PARAM 			= 1018;		
		internal const int NODE_COMMA 				= 1019;		
		internal const int NODE_WHITESPACE 			= 1020;		
		internal const int NODE_COMMENT				= 1021;		
		internal const int NODE_QUERY_EXP			= 1022;		
		internal const int NODE_TABLE_REFERENCE		= 1023;		
		internal const int NODE_ESCAPE_PARAMETER	= 1024;		
		internal const int NODE_LEFT_OUTER_JOIN_OP	= 1035;		
		internal const int NODE_RIGHT_OUTER_JOIN_OP	= 1036;		
		internal const int NODE_FULL_OUTER_JOIN_OP	= 1037;		
		internal const int NODE_SEARCH_CONDITION	= 1038;		
		internal const int NODE_CREATE_TABLE_STATEMENT	= 1039;
		internal const int NODE_FOR_CLAUSE = 1040;
        internal const int NODE_PREDICATE_ROOT = 1041;
        internal const int NODE_PREDICATE_TYPE_ROOT = 1042;
        internal const int NODE_COMPARISON_PREDICATE_ROOT = 1043;
        internal const int NODE_BETWEEN_PREDICATE_ROOT = 1044;
        internal const int NODE_IN_PREDICATE_ROOT = 1045;
        internal const int NODE_LIKE_PREDICATE_ROOT = 1046;
        internal const int NODE_VALUE_EXPRESSION_ROOT = 1047;
        internal const int NODE_DELETE_STATEMENT = 1048;
        internal const int NODE_AT_PARAM = 1049;
        internal const int NODE_COLON_PARAM = 1050;

		private int m_type;
		private string m_value;
		private BaseSQLTreeNode m_parent;
		private BaseSQLTreeNode m_rightSibling;
		private BaseSQLTreeNode m_leftMostChild;

        internal BaseSQLTreeNode (int type)
		{
			m_type = type;
		}

		internal BaseSQLTreeNode (int type, string value)
		{
			m_type = type;
			m_value = value;
		}

		internal int Type
		{
			get { return m_type; }
			set { m_type = value; }
		}
		
		internal string Value
		{
			get { return m_value; }
			set { m_value = value; }
		}
		
		internal BaseSQLTreeNode Parent
		{
			get { return m_parent; }
			set { m_parent = value; }
		}

		internal BaseSQLTreeNode RightSibling
		{
			get { return m_rightSibling; }
			set { m_rightSibling = value; }
		}

		internal BaseSQLTreeNode LeftMostChild
		{
			get { return m_leftMostChild; }
			set { m_leftMostChild = value; }
		}

        internal void setParent (BaseSQLTreeNode parent)
		{
			this.m_parent = parent;
		}
		
		internal BaseSQLTreeNode getParent ()
		{
			return this.m_parent;
		}
		
		internal Boolean equalsIgnoreCase(String str)
		{
			return (String.Compare(str, m_value, true) == 0);
		}

		/// <summary>
		/// Appends the child and any siblings already chained after it, setting this node as parent
		/// of each. Finding the end walks the whole child chain.
		/// </summary>
		internal void setNextChild (BaseSQLTreeNode child)
		{
            if (child != null) 
            {
                // All siblings will have the same parent as the current tree, so set it once!
                child.m_parent = this;
                if (this.m_leftMostChild == null) 
                {
	  	            this.m_leftMostChild = child;
                }
                else 
                {
                    // Set up the last sibling past the leftmost child
                    BaseSQLTreeNode prev = this.m_leftMostChild;
		            while (prev.m_rightSibling != null) 
                    {
			            prev = prev.m_rightSibling;
                    }
                    // New condition is now last sibling
		            prev.m_rightSibling = child; 
		        }
                while (child.m_rightSibling != null)
                {
                    child.m_rightSibling.m_parent = this;
                    child = child.m_rightSibling;
                }
            }
			return;
		}
		internal void setRightSibling (BaseSQLTreeNode sibling)
		{
			this.m_rightSibling = sibling;
		}

		/*
		 * This method adds an additional sibling to this node.  It finds the last right sibling and adds this node to the
		 * chain of right siblings.
		 */
		internal void addNextSibling (BaseSQLTreeNode sibling)
		{
			if (sibling != null) 
            {
                BaseSQLTreeNode thisNode = this;
			    while (thisNode.m_rightSibling != null) 
                {
				    thisNode = thisNode.m_rightSibling;
                }
			    thisNode.m_rightSibling = sibling;
			    sibling.m_parent = this.m_parent;
		    }
		}

		internal BaseSQLTreeNode leftMostChild ()
		{
			return this.m_leftMostChild;
		}
		
		internal BaseSQLTreeNode getRightSibling ()
		{
			return m_rightSibling;
		}
		
		/// <summary>
		/// Returns the left sibling, or the parent when this is the first child, or null for a node
		/// with no parent. The walk relies on this node being in its parent's child chain.
		/// </summary>
		internal BaseSQLTreeNode getPrevious ()
		{
			/*
			 * Retrieve m_parent relationship to find node before 'this'.  Not ideal since going over the sibling chain.
			 * Can be easily optimized if there is a m_leftSibling
			 */
			BaseSQLTreeNode previous = null;
			if (this.m_parent != null)
			{
                BaseSQLTreeNode current = this.m_parent.m_leftMostChild;
                while (current != this)
                {
                    previous = current;
                    current = current.m_rightSibling;
                }
                // If this==parent.leftmostChild then we don't have a sibling
                if (previous == null)
				    previous = this.m_parent;
			}
			return previous;
		}
		
		/*
		 * This method removes all of the children of a node by just setting the leftmostchild
		 * to null.  Note that it needs to set all nodes in the child chain to have null m_parent
		 * references.  Otherwise those nodes would not get garbage collected.
		 */
		internal void removeChildren ()
		{
            if (m_leftMostChild != null) 
            {
                BaseSQLTreeNode child = m_leftMostChild;
                m_leftMostChild = null;
                while (child != null) 
                {
                    child.setParent (null);
                    child = child.getRightSibling ();
                }
            }
		}

        /// <summary>
        /// The old children keep their parent links, and any right siblings chained after newNode
        /// stay attached.
        /// </summary>
        internal void replaceSubTreeWithSingleNode(BaseSQLTreeNode newNode)
		{
			m_leftMostChild = newNode;
			newNode.m_parent = this;
		}

		/// <summary>
		/// firstElement must be a child of its parent; lastElement may be that child or any node
		/// inside a later sibling's subtree. Everything from firstElement up to the sibling holding
		/// lastElement is unlinked and replaced.
		/// </summary>
		internal void replaceRange(BaseSQLTreeNode firstElement, BaseSQLTreeNode lastElement, BaseSQLTreeNode rootReplacement)
		{
			// Find the parent of the items to replace
			BaseSQLTreeNode oldElementParent = firstElement.getParent ();
			BaseSQLTreeNode current;
			// If the replacement starts the child chain, replace the parents child pointer
			if (oldElementParent.m_leftMostChild == firstElement)
			{
				oldElementParent.m_leftMostChild = rootReplacement;
				rootReplacement.m_parent = oldElementParent;
			}
			// Else need to find the sibling pointing to the first element of the replacement and replace
			// this sibling pointer with the replacement
			else
			{
                current = oldElementParent.m_leftMostChild;
				while (current.m_rightSibling != firstElement)
				{
					current = current.m_rightSibling;
				}
                current.m_rightSibling = rootReplacement;
                rootReplacement.m_parent = current.m_parent;
            }
			/*
			 * Walk from the firstElement along the right siblings to the one whose subtree holds
			 * the lastElement, and link the replacement to whatever follows it.
			 */
            current = firstElement;
			while (!existsInSubtree(current, lastElement))
			{
				current = current.m_rightSibling;
			} 
			rootReplacement.m_rightSibling = current.m_rightSibling;
		}
		
  		private Boolean existsInSubtree(BaseSQLTreeNode treeRoot, BaseSQLTreeNode searchItem)
		{
			if (treeRoot == searchItem)
				return true;
			BaseSQLNodeLocator bitSeeker = new BaseSQLNodeLocator();
			return (bitSeeker.exists (treeRoot, searchItem));
		}
    }


    internal class BaseSQLTreeNodeSearch : BaseSQLTreeTraversalVisitor
    {
        internal const string footprint="$Revision:   1.6.2.0  $";
		internal BaseSQLTreeNode foundNode;
        internal int searchNodeType;
		/// <summary>
		/// Returns the first node of the given type in pre-order, or null when none exists.
		/// </summary>
		internal BaseSQLTreeNode search (BaseSQLTreeNode rootNode, int searchNodeType)
		{
			BaseSQLTreePreOrderTraverser tournament = new BaseSQLTreePreOrderTraverser();
			foundNode = null;
			this.searchNodeType = searchNodeType;
			tournament.setVisitor(this);
			tournament.traverse (rootNode);
			return foundNode;
		}
        internal override Boolean visit(BaseSQLTreeNode node, int level) 
        {
			Boolean notDone = true;
			if (node.Type == searchNodeType)
            {
				notDone = false;
				foundNode = node;
			}
			return notDone;
		}
	}

    internal class BaseSQLTreeTraverser
    {
        internal const string footprint="$Revision:   1.13.2.0  $";
		 private BaseSQLTreeTraversalVisitor visitor;
        protected int level = -1;

        internal BaseSQLTreeTraverser()
        {
        }

        internal void setVisitor (BaseSQLTreeTraversalVisitor visitor)
		{
			this.visitor = visitor;
		}
		
		/// <summary>
		/// Without a visitor, prints an indented dump of the node, one indent per level, and never
		/// stops the traversal.
		/// </summary>
		internal Boolean visit(BaseSQLTreeNode node, int level)
		{
			bool notDone = true;
			if (visitor != null)
			{
				notDone = visitor.visit(node, level);
            }
            else 
            {
                for (int i = 0; i < level; i++)
                {
                    CommonTrace.Write("     ");
                }
                switch (node.Type)
                {
                    case BaseSQLTreeNode.NODE_ROOT:CommonTrace.Write("NODE_ROOT - ");break;
                    case BaseSQLTreeNode.NODE_STATEMENT_ROOT:CommonTrace.Write("NODE_STATEMENT_ROOT - ");break;
                    case BaseSQLTreeNode.NODE_SELECT_STATEMENT:CommonTrace.Write("NODE_SELECT_STATEMENT - ");break;
                    case BaseSQLTreeNode.NODE_UNKNOWN_STATEMENT:CommonTrace.Write("NODE_UNKNOWN_STATEMENT - ");break;
                    case BaseSQLTreeNode.NODE_PAREN_ROOT:CommonTrace.Write("NODE_PAREN_ROOT - ");break;
                    case BaseSQLTreeNode.NODE_FROM_CLAUSE:CommonTrace.Write("NODE_FROM_CLAUSE - ");break;
                    case BaseSQLTreeNode.NODE_WHERE_CLAUSE:CommonTrace.Write("NODE_WHERE_CLAUSE - ");break;
                    case BaseSQLTreeNode.NODE_GROUPBY_CLAUSE:CommonTrace.Write("NODE_GROUPBY_CLAUSE - ");break;
                    case BaseSQLTreeNode.NODE_SETOP_ROOT:CommonTrace.Write("NODE_SETOP_ROOT - ");break;
                    case BaseSQLTreeNode.NODE_ORDERBY_CLAUSE:CommonTrace.Write("NODE_ORDERBY_CLAUSE - ");break;
                    case BaseSQLTreeNode.NODE_HAVING_CLAUSE:CommonTrace.Write("NODE_HAVING_CLAUSE - ");break;
                    case BaseSQLTreeNode.NODE_LIST_PART:CommonTrace.Write("NODE_LIST_PART - ");break;
                    case BaseSQLTreeNode.NODE_UNKNOWN:CommonTrace.Write("NODE_UNKNOWN - ");break;
                    case BaseSQLTreeNode.NODE_ANSI_PARAM:CommonTrace.Write("NODE_ANSI_PARAM - ");break;
                    case BaseSQLTreeNode.NODE_AT_PARAM:CommonTrace.Write("NODE_AT_PARAM - ");break;
                    case BaseSQLTreeNode.NODE_COLON_PARAM:CommonTrace.Write("NODE_COLON_PARAM - ");break;
                    case BaseSQLTreeNode.NODE_COMMA:CommonTrace.Write("NODE_COMMA - ");break;
                    case BaseSQLTreeNode.NODE_WHITESPACE:CommonTrace.Write("NODE_WHITESPACE - ");break;
                    case BaseSQLTreeNode.NODE_STATEMENT_SEPARATOR	:CommonTrace.Write("NODE_STATEMENT_SEPARATOR - ");break;
                    case BaseSQLTreeNode.NODE_QUERY_EXP:CommonTrace.Write("NODE_QUERY_EXP - ");break;
                    case BaseSQLTreeNode.NODE_TIME_ESCAPE:CommonTrace.Write("NODE_TIME_ESCAPE - ");break;
                    case BaseSQLTreeNode.NODE_DATE_ESCAPE:CommonTrace.Write("NODE_DATE_ESCAPE - ");break;
                    case BaseSQLTreeNode.NODE_TIMESTAMP_ESCAPE:CommonTrace.Write("NODE_TIMESTAMP_ESCAPE - ");break;
                    case BaseSQLTreeNode.NODE_FUNCTION_ESCAPE:CommonTrace.Write("NODE_FUNCTION_ESCAPE - ");break;
                    case BaseSQLTreeNode.NODE_OUTER_JOIN_ESCAPE:CommonTrace.Write("NODE_OUTER_JOIN_ESCAPE - ");break;
                    case BaseSQLTreeNode.NODE_CALL_PROCEDURE_ESCAPE:CommonTrace.Write("NODE_CALL_PROCEDURE_ESCAPE - ");break;
                    case BaseSQLTreeNode.NODE_CALL_FUNCTION_ESCAPE:CommonTrace.Write("NODE_CALL_FUNCTION_ESCAPE - ");break;
                    case BaseSQLTreeNode.NODE_ESCAPE_ESCAPE:CommonTrace.Write("NODE_ESCAPE_ESCAPE - ");break;
                    case BaseSQLTreeNode.NODE_TABLE_REFERENCE:CommonTrace.Write("NODE_TABLE_REFERENCE - ");break;
                    case BaseSQLTreeNode.NODE_ESCAPE_PARAMETER:CommonTrace.Write("NODE_ESCAPE_PARAMETER - ");break;
                    case BaseSQLTreeNode.NODE_LEFT_OUTER_JOIN_OP:CommonTrace.Write("NODE_LEFT_OUTER_JOIN_OP - ");break;
                    case BaseSQLTreeNode.NODE_RIGHT_OUTER_JOIN_OP:CommonTrace.Write("NODE_RIGHT_OUTER_JOIN_OP - ");break;
                    case BaseSQLTreeNode.NODE_FULL_OUTER_JOIN_OP:CommonTrace.Write("NODE_FULL_OUTER_JOIN_OP - ");break;
                    case BaseSQLTreeNode.NODE_SEARCH_CONDITION:CommonTrace.Write("NODE_SEARCH_CONDITION - ");break;
                    default: CommonTrace.Write("*** Uknown Node *** - "); break;
                }
                if (node.Value != null)
                {
                    CommonTrace.WriteLine(node.Value);
                }
                else
                {
                    CommonTrace.WriteLine("NULL");
                }
            }
            return notDone;
		}
    }

    internal class BaseSQLTreePostOrderTraverser : BaseSQLTreeTraverser
    {
        internal const string footprint="$Revision:   1.2.2.0  $";

        internal BaseSQLTreePostOrderTraverser()
        {
            return;
        }

		/// <summary>
		/// Children are visited before their parent. The node passed in is itself never visited,
		/// only its descendants; level starts at -1 so its children are at level 0.
		/// </summary>
		internal Boolean traverse (BaseSQLTreeNode root)
		{
			Boolean notDone = true;
			level++;
			if (root != null)
			{
				if (notDone)
                {
                    root = root.leftMostChild();

                    while (root != null && notDone != false)
                    {
						notDone = traverse(root);
						if (notDone)
							notDone = visit(root, level);
						root = root.getRightSibling();
					}
				}
			}
			level--;
			return notDone;
		}
    }

    internal class BaseSQLTreePreOrderTraverser : BaseSQLTreeTraverser
    {
        internal const string footprint="$Revision:   1.8.2.0  $";
		private Boolean m_notDoneTraversingLeft;

        /// <summary>
        /// Iterative pre-order walk that always returns false. It ends on the visitor's request or
        /// when climbing back to level 0, so siblings of the starting root are not visited.
        /// </summary>
        internal Boolean traverse(BaseSQLTreeNode root)
		{
            if (root == null) 
            {
                return false;
            }
            
            // since we are iterative now, set level first thing
            this.level = 0;
            
            do
            {
                // Push down to the left
                m_notDoneTraversingLeft = true;
                do
                {
                    /*
                     * visit returns true if we should continue the traversal
                     * if it is changed by a visitor to return false,
                     * this function must return false
                     */
                    if (visit(root, level)) 
                    {
                        if (root.LeftMostChild == null)
                        {
                            m_notDoneTraversingLeft = false;
                        }
                        else
                        {
                            // traverse the first child of the current root
                            
                            root = root.LeftMostChild;
                            ++this.level;
                        }
                    }
                    else
                    {
                        // visit asked us to stop
                        return false;
                    }
                } while (m_notDoneTraversingLeft);
                
                // go up as far as necessary to continue traversal
                while (root.RightSibling == null && ((this.level) != 0))
                {
                    root = root.Parent;
                    --this.level;
                }
                
                // now go to the next subtree
                root = root.RightSibling;
            }   while ((this.level) != 0);
            
            return false;
        }
    }

    internal class Tokens : System.Collections.IEnumerable
    {
        internal const string footprint="$Revision:   1.8.2.0  $";
        string[] elements;

        /// <summary>
        /// Split leaves empty strings between adjacent delimiters; for example, "a  b" gives "a",
        /// "" and "b". The enumerator skips the empty entries.
        /// </summary>
        internal Tokens(string source, char[] delimiters)
        {
            elements = source.Split(delimiters);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new TokenEnumerator(this);
        }

        class TokenEnumerator : System.Collections.IEnumerator
        {
            int position = -1;
            Tokens t;

            public TokenEnumerator(Tokens t)
            {
                this.t = t;
            }

            public bool MoveNext()
            {
                while (position < t.elements.Length - 1)
                {
                    position++;
                    if (t.elements[position] != "") 
                    {
                        return true;
                    }
                }
                return false;
            }

            public void Reset()
            {
                position = -1;
            }

            public object Current
            {
                get
                {
                    // Reading Current before the first MoveNext indexes position -1 and throws.
                    return t.elements[position];
                }
            }
        }
    }

    /// <summary>
    /// Sink for streamed SQL text; each write receives the text together with its target encoding.
    /// </summary>
    internal abstract class UtilStringStream
    {
        internal abstract void write(String str, System.Text.Encoding encoding);
    }
}
