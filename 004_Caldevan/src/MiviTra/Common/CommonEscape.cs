/*
 * Holds the root of a parsed escape subtree and a SQL string generator for rendering its nodes.
 * EscapeType reports the root node's Type, which subclasses compare with the constants below to
 * decide how to walk the subtree.
 */
using System;
using MiviTra.Parser;

namespace MiviTra.Common
{
	internal class CommonEscape
	{
		internal const string footprint = "$Revision:   1.3.2.0  $";

		internal const int TIME = 8193;
		internal const int DATE = 8194;
		internal const int TIMESTAMP =8196;
		internal const int FUNCTION = 8200;
		internal const int OUTER_JOIN = 8208;
		internal const int CALL_PROCEDURE = 8209;
		internal const int CALL_FUNCTION = 8210;
		internal const int ESCAPE = 8212;
		internal const int EXTENSION = 8214;

		internal BaseSQLStringGenerator generator;

		internal BaseSQLTreeNode escapeRoot;

		internal CommonEscape(BaseSQLTreeNode escapeRoot)
		{
			this.escapeRoot = escapeRoot;
			generator = new BaseSQLStringGenerator();
		}


		internal int EscapeType
		{
			get
			{
				return escapeRoot.Type;
			}
		}
	}
}
