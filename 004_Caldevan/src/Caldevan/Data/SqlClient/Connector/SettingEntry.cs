/*
 * Parses a name=value setting whose value is either plain text or a series of parenthesized items.
 * It answers case-insensitive checks against the name and the first value.
 */
using System;
using System.Collections.Specialized;

namespace Caldevan.Data.SqlClient.Connector
{
	internal class SettingEntry
	{
		internal const string RevisionTag = "$Revision$";

		private string name;

		private StringCollection values = new StringCollection();

		internal SettingEntry(string text)
		{
			// Text without '=' makes Substring throw, because IndexOf returns -1.
			int separator = text.IndexOf('=');
			name = text.Substring(0, separator).Trim();
			text = text.Substring(separator + 1).Trim();
			if (text.Length == 0 || text[0] != '(')
			{
				values.Add(text);
				return;
			}
			int depth = 0;
			int start = 0;
			// Only parentheses at depth 1 split items, so "(a)(b (c))" yields "a" and "b (c)".
			// Text outside the parentheses is ignored, and an unclosed item is dropped.
			for (int i = 0; i < text.Length; i++)
			{
				switch (text[i])
				{
				case '(':
					depth++;
					if (depth == 1)
					{
						start = i + 1;
					}
					break;
				case ')':
					depth--;
					if (depth != 0)
					{
						continue;
					}
					string item = text.Substring(start, i - start).Trim();
					values.Add(item);
					break;
				}
			}
		}

		internal bool NameEquals(string other)
		{
			if (System.String.Compare(name, other, true) != 0)
			{
				return false;
			}
			return true;
		}

		internal string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		internal StringCollection Values
		{
			get
			{
				return values;
			}
		}

		internal bool IsTrue()
		{
			// A value with no items, such as "x=(", makes this method and ValueEquals throw.
			string first = (string)values[0];
			if (System.String.Compare(first, "ON", true) == 0 || System.String.Compare(first, "YES", true) == 0 || System.String.Compare(first, "TRUE", true) == 0)
			{
				return true;
			}
			return false;
		}

		internal bool ValueEquals(string other)
		{
			if (System.String.Compare((string)values[0], other, true) != 0)
			{
				return false;
			}
			return true;
		}

		internal static string StripParentheses(string text)
		{
			text = text.Trim();
			// Only one outer pair is removed, so "(a)(b)" becomes "a)(b".
			if (text.Length > 1 && text[0] == '(' && text[text.Length - 1] == ')')
			{
				text = text.Substring(1, text.Length - 2);
			}
			return text;
		}
	}
}
