namespace Core.Common {
	/// <summary>
	/// Cursor over the parts QueryBuilder joins into clause text: select items (expression and
	/// alias; b() moves to the next, e() and f() read it) and conditions (text and code; a()
	/// moves to the next, c() and d() read it). Both start before their first entry.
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

		internal bool a() {
			if (conditions == null || condition + 1 >= conditions.Length) {
				return false;
			}
			condition++;
			return true;
		}

		internal bool b() {
			if (expressions == null || item + 1 >= expressions.Length) {
				return false;
			}
			item++;
			return true;
		}

		internal string c() {
			return conditions[condition];
		}

		internal int d() {
			return codes[condition];
		}

		internal string e() {
			return expressions[item];
		}

		/// <summary>
		/// Alias of the current item, or null when it has none.
		/// </summary>
		internal string f() {
			return (aliases == null || item >= aliases.Length) ? null : aliases[item];
		}
	}
}
