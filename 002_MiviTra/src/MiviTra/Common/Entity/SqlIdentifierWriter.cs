/*
 * Base for SQL text writers. Identifiers are wrapped in double quotes, and dotted names are split
 * so each part is quoted separately. The class also appends the default-values clause for inserts
 * and exposes an overridable schema prefix, which is empty by default.
 */
using System;
using System.Text;
using Microsoft.Win32;

namespace MiviTra.Common.Entity
{
	internal abstract class SqlIdentifierWriter
	{
		/// <summary>
		/// The open and close markers together form a SQL block comment around a generated list.
		/// </summary>
		internal const string GeneratedListOpenMarker = "/*JalroNiaStoreGeneratedList ";
		internal const string GeneratedListCloseMarker = " JalroNiaStoreGeneratedList*/";
		protected const int DefaultCapacity = 256;

		protected SqlIdentifierWriter()
		{
		}

		protected virtual string SchemaPrefix { get { return String.Empty; } }

		internal virtual void AppendDefaultValues(System.Data.Common.CommandTrees.DbInsertCommandTree tree, StringBuilder builder)
		{
            builder.AppendLine().AppendLine("default values");
		}

		internal virtual string QuoteIdentifier(string literal)
		{
			// A literal that already starts and ends with a double quote is returned unchanged.
			// The literal must be non-empty, because literal[0] is read first.
			if (literal[0] == '"' && literal[literal.Length - 1] == '"') { return literal; }

			// The capacity is only an initial size and grows if dots add more characters.
			StringBuilder sb = new StringBuilder(literal.Length + 4);
			sb.Append('"');
			for (int j = 0; j < literal.Length; j++)
			{
				char c = literal[j];
				// Each dot closes the current quoted part and opens the next, so schema.table
				// becomes "schema"."table".
				if ('.' == c)
				{
					sb.Append('"');
					sb.Append('.');
					sb.Append('"');
				}
				else
				{
					sb.Append(literal[j]);
				}
			}
			sb.Append('"');
			return sb.ToString();
		}

		protected virtual string QuoteMemberName( System.Data.Metadata.Edm.EdmMember member )
		{
			return QuoteIdentifier( member.Name );
		}
	}
}
