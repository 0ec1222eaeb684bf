/*
 * Walks a tree with a SubtreeWalker and replaces the children of a primary node, and optionally a
 * secondary node, with subtrees built from text fragments. Apply stores the connection context
 * before the walk, since ReplaceFragments hands it to any QueryParser it creates. A fragment is
 * reparsed only when it holds a parameter marker character for the syntax or, for the first
 * fragment, a '('; otherwise it becomes a single node. primaryNode must be set before
 * ReplaceFragments runs, because it is dereferenced whenever literal1 is not null.
 */
namespace Sql.Parser
{
	using System;

	/// <summary>
	/// Rewrites marked fragments of a parse tree.
	/// </summary>
	internal class ParameterBinder : NodeVisitor
	{
		internal const string RevisionTag = "$Revision$";

		private DataAccess.Common.ConnectionContext context;
		private ParseNode primaryNode = null;
		private ParseNode secondaryNode;

		private TokenType syntax;


		internal ParameterBinder(TokenType sqlsyn)
		{
			syntax = sqlsyn;
		}

		internal void Apply(ParseNode qstmt, DataAccess.Common.ConnectionContext prop)
		{
			SubtreeWalker s = new SubtreeWalker() ;

			this.context = prop;
			s.SetVisitor(this);
			s.WalkSubtree(qstmt);
		}

		private void ReplaceFragments(string literal1, string literal2)
		{
			if (literal1 != null)
			{
				ParseNode newqstmt = null;

				QueryParser mparser = null;

				bool qstAlwaysReturns = true;
				bool contextAlwaysReturns = true;
				bool ionly = true;

				if (!SqlStatement.HasParameterMarkers(literal1, syntax))
				{
					qstAlwaysReturns = false;
				}
				if (literal1.IndexOf('(') == -1)
				{
					ionly = false;
				}

				if ((literal2 == null) || (!SqlStatement.HasParameterMarkers(literal2, syntax)))
				{
					contextAlwaysReturns = false;
				}

				// mparser exists whenever a branch below calls Parse, because each Parse branch is
				// guarded by one of these three flags.
				if (qstAlwaysReturns || ionly || contextAlwaysReturns)
				{
					mparser = new QueryParser(context, 1, false, syntax);
					mparser.SetBuilder(null);
				}

				bool singleToken;
				if (literal1 == String.Empty)
				{
					singleToken = true;
				}
				else
				{
					// Example: "a?" becomes " a? " and, holding a marker, is parsed; the empty
					// fragment skips padding and becomes a 1020 node.
					literal1 = " " + literal1 + " ";
					singleToken = false;
				}

				// Make a parse tree of the first fragment if required
				if (qstAlwaysReturns || ionly)
				{
					newqstmt = mparser.Parse(literal1, '"');
				}
				else
				{
					if (singleToken)
					{
						newqstmt = new ParseNode(1020, literal1);
					}
					else
					{
						newqstmt = new ParseNode(1016, literal1);
					}
				}

				this.primaryNode.ClearChildren();
				this.primaryNode.AddChild(newqstmt);

				if ((this.secondaryNode != null) && (literal2 != null))
				{
					literal2 = " " + literal2 + " ";

					if (contextAlwaysReturns)
					{
						newqstmt = mparser.Parse(literal2, '"');
					}
					else
					{
						newqstmt = new ParseNode(1016, literal2);
					}

					this.secondaryNode.ClearChildren();
					this.secondaryNode.AddChild(newqstmt);
				}
			}
		}
	}
}
