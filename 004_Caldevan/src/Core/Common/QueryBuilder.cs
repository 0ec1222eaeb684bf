/*
 * Base for SQL text builders. The Render* hooks return null until a subclass overrides them. The
 * two concrete routines walk an ItemCursor to build a comma-separated item list and a WHERE clause
 * joined with AND. AppendCondition lets a subclass rewrite each condition, given its code, before
 * it is joined. The table name, the alias and State are the builder's only state, and Reset clears
 * all three together.
 */
namespace Core.Common {
	using System.Text;
	internal class QueryBuilder {
		/// <summary>
		/// Returns the builder to its initial values: both names null and State back to -1.
		/// </summary>
		internal virtual void Reset() {
			this.tableName = null;
			this.alias = null;
			this.State = -1;
		}

		internal virtual string RenderValue(ParserStringReader reader) {
			return null;
		}

		internal virtual string RenderJoin(JoinNode join) {
			return null;
		}

		internal virtual string RenderOrder(VersionStamp order) {
			return null;
		}

		internal virtual string RenderSchemaTable(SchemaParser schemaTable) {
			return null;
		}

		/// <summary>
		/// Ignores kind and returns ModeMultiple.
		/// </summary>
		internal virtual int GetDefaultMode(int kind) {
			return 2;
		}

		/// <summary>
		/// Items without an alias are written alone. For the items (a, x) and (b, no alias) the
		/// result is "a x, b", and an empty cursor gives an empty string.
		/// </summary>
		internal virtual string RenderItemList(ItemCursor items) {
			bool first = true;
			System.Text.StringBuilder list = new System.Text.StringBuilder("");
			while (true) {
				if ( ! items.MoveNextItem()) {
					break;
				}
				string expression = items.ItemExpression();
				string itemAlias = items.ItemAlias();
				if (first) {
					first = false;
				} else {
					list.Append(", ");
				}
				list.Append(expression);
				if (null != itemAlias) {
					list.Append(" ");
					list.Append(itemAlias);
				}
			}
			return list.ToString();
		}

		internal virtual void AppendCondition(System.Text.StringBuilder condition, int code) {
		}

		/// <summary>
		/// Joins the conditions with AND and wraps them in nested parentheses. For A, B, C it
		/// builds "WHERE A ) AND B ) AND C" with openCount = 2, then inserts " (" twice to give "WHERE  (
		/// (A ) AND B ) AND C".
		/// </summary>
		private string BuildWhereClause(ItemCursor conditions, string prefix) {
			int code = 0;
			bool first = true;
			int openCount = 0;
			System.Text.StringBuilder condition;
			System.Text.StringBuilder clause;
			// When the caller gives a prefix, first is false, so even the first condition is
			// preceded by " ) AND " and adds one level to openCount. With no conditions, the
			// prefix or "WHERE " is returned unchanged.
			if (null == prefix) {
				clause = new System.Text.StringBuilder("WHERE ");
				first = true;
			} else {
				clause = new System.Text.StringBuilder(prefix);
				first = false;
			}
			while (true) {
				if ( ! conditions.MoveNextCondition()) {
					break;
				}
				condition = new System.Text.StringBuilder(conditions.ConditionText());
				code = conditions.ConditionCode();
				// Runs before the joiner is appended, so a subclass edits only the condition text.
				this.AppendCondition(condition, code);
				if (first) {
					first = false;
				} else {
					clause.Append(" ) AND ");
					openCount++;
				}
				clause.Append(condition);
			}
			while (0 != openCount) {
				// Offset 6 is the length of "WHERE ", so with the default prefix each inserted "
				// (" lands just after it.
				clause.Insert(6, " (");
				openCount--;
			}
			return clause.ToString();
		}

		internal string GetTableName() {
			return this.tableName;
		}

		internal string GetAlias() {
			return this.alias;
		}

		internal int BuilderState {
			get {
				return this.State;
			}
		}

		internal const string RevisionTag = "$Revision$";

		private string tableName;

		private string alias;

		internal const int ModeNone = 0;

		internal const int ModeSingle = 1;

		internal const int ModeMultiple = 2;

		internal int State = -1;

		public QueryBuilder() {
		}
	}
}
