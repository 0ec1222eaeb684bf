/*
 * Parses a connection string into case-insensitive name/value options. Semicolons end each pair,
 * '=' ends the name, and characters inside parentheses are kept as part of the value. Repeated
 * loads overwrite earlier values through Set, which is how defaults get overridden.
 */
using System.Collections.Specialized;

namespace MiviTra.Common
{
	// Class: CommonConnectOptionCollection
	//
	internal class CommonConnectOptionCollection : NameValueCollection
	{
		internal const string footprint = "$Revision:   1.14  $";

		internal CommonConnectOptionCollection()
		{
		}

		internal void load(string options)
		{
			if (options == null) return;
			if (options.Trim() == string.Empty) return;

			string name = null;
			string val  = null;

			int start = 0;		// start of name/value
			int depth = 0;		// depth of parens

			int len = options.Length;
			for (int i = 0; i < len; i++)
			{
				switch (options[i])
				{
					case '*':
					case '+':
					case '<':
					case ',':
						break;

					// If a pair contains several top-level '=' signs, the last one wins: "a=b=c;"
					// stores name "b" with value "c".
					case '=':
						if (depth > 0) break;
						name = options.Substring(start, i - start).Trim();
						start = i + 1;
						break;

					// The name is reset after each pair, so every pair needs its own '='.
					case ';':
						if (depth > 0) break;
						val = options.Substring(start, i - start).Trim();
						start = i + 1;
						addOption(name, val);
						name = null;
						val = null;
						break;

					case '(':
						depth++;
						break;

					case ')':
						depth--;
						break;
				}
			}
			
			// Handles a final pair with no trailing ';'. Unlike the values above, this value is
			// not trimmed.
			if (name != null && name != string.Empty)
			{
				val = options.Substring(start);
				addOption(name, val);
			}
		}

		private void addOption(string name, string val)
		{
			// Empty values are skipped, so "Port=;" leaves any earlier Port value in place.
			if (val != null && val != string.Empty)
			{
				if (name.ToLower() == "alternate servers")
				{
					// Strips outer parentheses, so "(h1:1, h2:2)" becomes "h1:1, h2:2".
					val = val.Trim().Trim('(', ')').Trim();
                }
				Set(name, val);
			}
		}
	}
}
