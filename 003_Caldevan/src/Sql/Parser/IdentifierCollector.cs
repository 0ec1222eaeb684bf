/*
 * Walks a statement tree with this object as visitor and serves the gathered identifier strings by
 * index. Count reports zero while items is null, so callers check it before GetItem, which indexes
 * items directly.
 */
namespace Sql.Parser
{
	using System.Collections;

	/// <summary>
	/// Collects the identifier tokens of a statement.
	/// </summary>
	internal class IdentifierCollector : NodeVisitor
	{
		internal const string RevisionTag = "$Revision$";

		private int count;
		private ArrayList items;

		internal void Load(ParseNode stmt)
		{
			TreeVisitor analyzer = new TreeVisitor();

			this.count = 0;
			analyzer.SetVisitor(this);
			analyzer.WalkSubtree(stmt);
		}

		internal int Count()
		{
			int returnvalue = 0;
			if (this.items != null)
			{
				returnvalue = this.items.Count;
			}
			
			return returnvalue;
		}

		internal string GetItem(int index)
		{            
			return (string) this.items[ index ];
		}
	}
}
