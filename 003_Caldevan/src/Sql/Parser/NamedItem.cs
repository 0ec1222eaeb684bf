/*
 * Holds a name with an integer kind and matches candidate names against it, ignoring case.
 */
using System;

namespace Sql.Parser
{
	internal class NamedItem
	{
		internal const string NamedItemRevision = "$Revision$";

		private String name;
		private int kind;

		internal int Kind
		{
			set
			{
				this.kind = value;
			}

			get
			{
				return kind;
			}
		}

		internal String Name
		{
			set
			{
				name = value;
			}

			get
			{
				return name;
			}
		}

		/// <summary>
		/// Case-insensitive comparison; a null value matches only a null name.
		/// </summary>
		internal bool MatchesName(String value)
		{
			return String.Compare(value, (String) name, true) == 0;
		}		
	}
}
