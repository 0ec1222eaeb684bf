namespace Sql.Parser
{
	using System.Collections;

	/// <summary>
	/// Base visitor that records nodes together with their kinds.
	/// </summary>
	internal class KindFilterVisitor : NodeVisitor
	{
		internal const string RevisionTag = "$Revision$";

		protected ArrayList nodes;
      
		private TokenType syntax;
      
		internal KindFilterVisitor(TokenType sqlsyn)
		{
			syntax = sqlsyn;
			nodes = new ArrayList();
		}

		/// <summary>
		/// Returns the recorded nodes of the given kind, or null if there are none.
		/// </summary>
		internal ArrayList FilterByKind(int numLeaves)
		{
			ArrayList set = null;         
			int tokenCount = nodes.Count;
         
			set = new ArrayList();
			// Nodes are stored in pairs, a kind followed by its node, so the loop steps by two.
			for (int i=0; i<tokenCount; i++)
			{
				int token = (int)nodes[i];
				i++;

				ParseNode qstmt = (ParseNode)nodes[i];
				
				if (token == numLeaves)
				{
					set.Add(qstmt);
				}
			}
			
			// Returns null instead of an empty list; callers such as GetParameterValue rely on
			// this.
			if (set.Count == 0) 
			{
				set = null;
			}

			return set;
		}

		internal override bool Visit(ParseNode qstmt, int token)
		{
			return true;
		}
	}
}
