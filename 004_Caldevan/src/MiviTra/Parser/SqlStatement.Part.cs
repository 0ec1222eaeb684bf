using System.Collections;
using System.Text;

namespace MiviTra.Parser
{
	internal partial class SqlStatement
	{
		/// <summary>
		/// True when the statement is a procedure call escape: {call ...} or {? = call ...}.
		/// </summary>
		internal bool IsProcedureCall()
		{
			NodeKindFinder finder = new NodeKindFinder();
			return finder.FindNode( parseTree, 8209 ) != null || finder.FindNode( parseTree, 8210 ) != null;
		}

		/// <summary>
		/// True when one of the nodes is of the given kind.
		/// </summary>
		internal bool HasTokenOfKind( System.Collections.ArrayList nodes, int kind )
		{
			if( nodes == null )
			{
				return false;
			}
			foreach( ParseNode node in nodes )
			{
				if( node.Kind == kind )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Text of the nodes up to the first one whose text is stop (all of them when stop is
		/// null), without surrounding whitespace. For "a = ?" and "=" it gives "a".
		/// </summary>
		internal string JoinGroup( System.Collections.ArrayList nodes, string stop )
		{
			StringBuilder text = new StringBuilder();
			foreach( ParseNode node in nodes )
			{
				if( node.Text == null )
				{
					continue;
				}
				if( stop != null && node.Text.Trim() == stop )
				{
					break;
				}
				text.Append( node.Text );
			}
			return text.ToString().Trim();
		}

		/// <summary>
		/// Text of the index-th parameter marker (counting from 0) found by CountPlaceholders, such
		/// as "@id" or ":id".
		/// </summary>
		internal string GetParameterName( int index )
		{
			return ((ParseNode) parameterTokens[ index ]).Text.Trim();
		}
	}
}
