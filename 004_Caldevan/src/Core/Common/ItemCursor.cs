namespace Core.Common {
	/// <summary>
	/// Cursor over the parts QueryBuilder joins into clause text: select items (expression and
	/// alias; MoveNextItem moves to the next, ItemExpression and ItemAlias read it) and conditions
	/// (text and code; MoveNextCondition moves to the next, ConditionText and ConditionCode read it).
	/// Both start before their first entry.
	/// </summary>
	internal class ItemCursor {
		internal const string RevisionTag = "$Revision$";

		private readonly string[] expressions;

		private readonly string[] aliases;

		private readonly string[] conditions;

		private readonly int[] codes;

		private int item = -1;

		private int condition = -1;

		internal ItemCursor(string[] expressions, string[] aliases, string[] conditions, int[] codes) {
			this.expressions = expressions;
			this.aliases = aliases;
			this.conditions = conditions;
			this.codes = codes;
		}

		internal bool MoveNextCondition() {
			if (conditions == null || condition + 1 >= conditions.Length) {
				return false;
			}
			condition++;
			return true;
		}

		internal bool MoveNextItem() {
			if (expressions == null || item + 1 >= expressions.Length) {
				return false;
			}
			item++;
			return true;
		}

		internal string ConditionText() {
			return conditions[condition];
		}

		internal int ConditionCode() {
			return codes[condition];
		}

		internal string ItemExpression() {
			return expressions[item];
		}

		/// <summary>
		/// Alias of the current item, or null when it has none.
		/// </summary>
		internal string ItemAlias() {
			return (aliases == null || item >= aliases.Length) ? null : aliases[item];
		}
	}
}
