using System;
using System.Collections.Generic;
using System.Data.Metadata.Edm;
using System.Linq;
using System.Text;

namespace MiviTra.Common.Entity
{
	/// <summary>
	/// Quoting and the parts of the store object count query (tables, foreign keys, columns).
	/// Each part is a SELECT that yields one row per existing object and returns how many
	/// objects the metadata expects.
	/// </summary>
	internal partial class SqlScriptWriter
	{
		/// <summary>
		/// Quotes an identifier with QuoteChar, doubling the quote character inside it.
		/// </summary>
		protected string QuoteName(string name)
		{
			string quote = QuoteChar.ToString();
			return quote + name.Replace(quote, quote + quote) + quote;
		}

		/// <summary>
		/// The name of an object as the catalog holds it.
		/// </summary>
		protected virtual string GetIdentifier(string name)
		{
			return name;
		}

		/// <summary>
		/// A table name as a string literal, for comparing with the catalog.
		/// </summary>
		protected virtual string QuoteValue(string schema, string table)
		{
			return "'" + GetIdentifier(table).Replace("'", "''") + "'";
		}

		/// <summary>A null of a string type, for a part that yields no rows.</summary>
		protected virtual string NullStringLiteral { get { return "NULL"; } }

		internal virtual string NullLiteral { get { return "NULL"; } }

		private static IEnumerable<EntitySet> Tables(EntityContainer container)
		{
			return container.BaseEntitySets.OfType<EntitySet>()
				.Where(set => set.MetadataProperties["DefiningQuery"].Value == null);
		}

		private void AppendNoRows(StringBuilder sb, string catalog)
		{
			AppendText(sb, "SELECT " + NullStringLiteral + " \"Name\" FROM " + catalog + " WHERE 1 = 0");
		}

		/// <summary>
		/// The tables of the container that exist.
		/// </summary>
		protected int AppendExistingTables(StringBuilder sb, EntityContainer container)
		{
			const string catalog = "DBO.FSQLTABLES(NULL, NULL, NULL)";
			List<EntitySet> tables = Tables(container).ToList();
			if (tables.Count == 0)
			{
				AppendNoRows(sb, catalog);
				return 0;
			}
			AppendText(sb, "SELECT TABLE_NAME \"Name\" FROM " + catalog + " WHERE TABLE_NAME IN (");
			AppendText(sb, String.Join(", ", tables.Select(set => QuoteValue(GetSchemaName(set), GetTableName(set)))));
			AppendText(sb, ")");
			return tables.Count;
		}

		/// <summary>
		/// The foreign keys of the container that exist.
		/// </summary>
		protected int AppendExistingForeignKeys(StringBuilder sb, EntityContainer container)
		{
			const string catalog = "DBO.FSQLFOREIGNKEYS(NULL, '%', NULL)";
			List<AssociationSet> keys = container.BaseEntitySets.OfType<AssociationSet>()
				.Where(set => set.ElementType.ReferentialConstraints.Count > 0).ToList();
			if (keys.Count == 0)
			{
				AppendNoRows(sb, catalog);
				return 0;
			}
			AppendText(sb, "SELECT DISTINCT FK_NAME \"Name\" FROM " + catalog + " WHERE FK_NAME IN (");
			AppendText(sb, String.Join(", ", keys.Select(set => QuoteValue(null, GetConstraintName(set)))));
			AppendText(sb, ")");
			return keys.Count;
		}

		/// <summary>
		/// The columns of the container's tables that exist.
		/// </summary>
		protected int AppendExistingColumns(StringBuilder sb, EntityContainer container)
		{
			int count = 0;
			bool first = true;
			foreach (EntitySet table in Tables(container))
			{
				List<EdmProperty> columns = table.ElementType.Properties.ToList();
				if (columns.Count == 0)
					continue;
				if (!first)
					AppendText(sb, " UNION ALL ");
				first = false;
				AppendText(sb, "SELECT COLUMN_NAME \"Name\" FROM DBO.FSQLCOLUMNS(NULL, " + QuoteValue(GetSchemaName(table), GetTableName(table)) + ", NULL) WHERE COLUMN_NAME IN (");
				AppendText(sb, String.Join(", ", columns.Select(column => QuoteValue(null, GetColumnName(column)))));
				AppendText(sb, ")");
				count += columns.Count;
			}
			if (first)
				AppendNoRows(sb, "DBO.FSQLTABLES(NULL, NULL, NULL)");
			return count;
		}
	}
}
