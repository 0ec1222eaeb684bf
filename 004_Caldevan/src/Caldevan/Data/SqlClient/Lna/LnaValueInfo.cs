/*
 * Parses one keyword=value section into a trimmed keyword and a list of values, and answers
 * case-insensitive questions about them. A value that starts with '(' is split into its top-level
 * parenthesised groups. Any other value, including an empty one, is kept as a single entry.
 */
using System;
using System.Collections.Specialized;
using System.Data.Common;

namespace Caldevan.Data.SqlClient.Lna
{
    internal class LnaValueInfo {
	internal const string footprint = "$Revision:   1.1.1.0  $";
    private string m_keyword;
	private StringCollection m_values = new StringCollection ();

	/// <summary>
	/// The section must contain '='. Otherwise IndexOf returns -1 and Substring(0, -1) throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	internal LnaValueInfo (string section) 
        {
		int eqpos = section.IndexOf ('=');
		m_keyword = section.Substring (0, eqpos).Trim ();
		section = section.Substring (eqpos + 1).Trim ();

		if (section.Length == 0 || section [0] != '(') {
			/*
            * only one value specified for this keyword
			*/
			m_values.Add (section);
		} else {
			/*
            * multiple paren-enclosed values for this keyword
			*/
			int lparens = 0;
			int elempos = 0;
			// Only a depth change from 0 to 1 starts a value and only a change from 1 to 0 ends
			// one, so nested parens stay inside. For example, "(a)(b (c))" yields "a" and "b (c)".
			// Text between groups is dropped.
			for (int i = 0; i < section.Length; i++) {
				switch (section[i]) {
				case '(':
					lparens++;
					if (lparens == 1) {
						elempos = i + 1;
					}
					break;
				case ')':
					lparens--;
					if (lparens == 0) {
						string valuestr = 
                            section.Substring (elempos, i - elempos).Trim ();
						m_values.Add (valuestr);
					}
					break;
				} // switch
            } // for
		} // if
	} // LnaValueInfo (string section)

	internal bool Equals (string keyword) 
    {	
		if (String.Compare (m_keyword, keyword, true) != 0) 
			return false;
		return true;
	}

	internal string Keyword {get {return m_keyword;} set {m_keyword = value;}}
	internal StringCollection Values {get {return m_values;}}
	/// <summary>
	/// A group that never closes, such as "k=(a", leaves the list empty, and then indexing 0
	/// throws.
	/// </summary>
	internal string Value {get {return (string) m_values[0];}}

	/// <summary>
	/// Only ON, YES or TRUE, in any case, give true. Anything else, including an empty value, gives
	/// false.
	/// </summary>
	internal bool GetBoolValue () {
		string bstr = (string) m_values[0];

		if (  String.Compare (bstr, "ON", true) == 0 ||
			  String.Compare (bstr, "YES", true) == 0 ||
			  String.Compare (bstr, "TRUE", true) == 0 ) {
				  return true;
			  }
		return false;
	}

	internal bool ValueEquals (string valueKeyword) {
		string value = (string) m_values[0];
		if (String.Compare (value, valueKeyword, true) != 0) 
			return false;
		return true;
	}

	/// <summary>
	/// Removes one outer pair only when both ends match. For example, "(a)" becomes "a", "((a))"
	/// becomes "(a)", and a lone "(" is returned unchanged.
	/// </summary>
	internal static string StripParens (string section) {
		section = section.Trim ();
		if (section.Length > 1) {
			if (section[0] == '(' && section[section.Length-1] == ')') {
				section = section.Substring (1, section.Length - 2);
			}
		}
		return section;
	} // StripParens
	
} // class LnaValueInfo
} // namespace
