namespace Core.Common {
	using System.Text;
	/// <summary>
	/// Base for writing clause text. The Render... hooks return null unless a subclass overrides
	/// them.
	/// </summary>
	internal class QueryBuilder {
		internal virtual void Reset() {
			this.tableName = null;
			this.alias = null;
			// Puts State back to -1, its initial value.
			this.State = -1;
		}

		internal virtual string RenderValue(ParserStringReader ba) {
			return null;
		}

		internal virtual string RenderJoin(JoinNode ba) {
			return null;
		}

		internal virtual string RenderOrder(VersionStamp ba) {
			return null;
		}

		internal virtual string RenderSchemaTable(SchemaParser ba) {
			return null;
		}

		/// <summary>
		/// Returns 2 (ModeMultiple) whatever the argument is.
		/// </summary>
		internal virtual int GetDefaultMode(int ba) {
			return 2;
		}

		/// <summary>
		/// Joins each item as "expr alias", or just "expr" when the alias is null, separated by ",
		/// ". For example, (a, x) and (b, null) give "a x, b". With no items the result is "".
		/// </summary>
		internal virtual string RenderItemList(ItemCursor ba) {
			bool bb = true;
			System.Text.StringBuilder bc = new System.Text.StringBuilder("");
			while (true) {
				if ( ! ba.MoveNextItem()) {
					break;
				}
				string bd = ba.ItemExpression();
				string be = ba.ItemAlias();
				if (bb) {
					bb = false;
				} else {
					bc.Append(", ");
				}
				bc.Append(bd);
				if (null != be) {
					bc.Append(" ");
					bc.Append(be);
				}
			}
			return bc.ToString();
		}

		internal virtual void AppendCondition(System.Text.StringBuilder ba, int bb) {
		}

		/// <summary>
		/// Joins the conditions with AND and wraps them in nested parentheses. For A, B, C it
		/// builds "WHERE A ) AND B ) AND C" with be = 2, then inserts " (" twice to give "WHERE  (
		/// (A ) AND B ) AND C".
		/// </summary>
		private string BuildWhereClause(ItemCursor ba, string bb) {
			int bc = 0;
			bool bd = true;
			int be = 0;
			System.Text.StringBuilder bf;
			System.Text.StringBuilder bg;
			if (null == bb) {
				bg = new System.Text.StringBuilder("WHERE ");
				bd = true;
			} else {
				bg = new System.Text.StringBuilder(bb);
				bd = false;
			}
			while (true) {
				if ( ! ba.MoveNextCondition()) {
					break;
				}
				bf = new System.Text.StringBuilder(ba.ConditionText());
				bc = ba.ConditionCode();
				// The subclass hook may add to each condition before it is appended.
				this.AppendCondition(bf, bc);
				if (bd) {
					bd = false;
				} else {
					bg.Append(" ) AND ");
					be++;
				}
				bg.Append(bf);
			}
			while (0 != be) {
				// Position 6 is just after the default "WHERE " prefix, so every opening
				// parenthesis comes before the first condition.
				bg.Insert(6, " (");
				be--;
			}
			return bg.ToString();
		}

		internal string GetTableName() {
			return this.tableName;
		}

		internal string GetAlias() {
			return this.alias;
		}

		/// <summary>
		/// Returns the raw State, which Reset sets to -1.
		/// </summary>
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
