using System.Collections.Generic;
using System.Globalization;
using MiviTra.Common.Entity;

namespace Caldevan.Data.SqlClient.Entity.SqlGen
{
	internal sealed partial class GeneratedEntity
	{
		/// <summary>
		/// Writes the SELECT statement. FROM aliases that an outer statement already uses are
		/// renamed first, so a correlated subquery refers to the right extent.
		/// </summary>
		internal override void Accept(ScriptWriter writer, RenderContext context)
		{
			List<string> outerExtentAliases = null;
			if (OuterNodes.Count > 0)
			{
				outerExtentAliases = new List<string>();
				foreach (SchemaNode outerExtent in OuterNodes.Keys)
				{
					var joinSymbol = outerExtent as SchemaContainerNode;
					if (joinSymbol != null)
					{
						foreach (SchemaNode symbol in joinSymbol.FlattenedItems)
							outerExtentAliases.Add(symbol.Alias);
					}
					else
					{
						outerExtentAliases.Add(outerExtent.Alias);
					}
				}
			}

			List<SchemaNode> extentList = JoinNodes ?? FromNodes;
			foreach (SchemaNode fromAlias in extentList)
			{
				if (outerExtentAliases != null && outerExtentAliases.Contains(fromAlias.Name))
				{
					int i = context.AllExtentNames[fromAlias.Name];
					string newName;
					do
					{
						++i;
						newName = fromAlias.Name + i.ToString(CultureInfo.InvariantCulture);
					} while (context.AllExtentNames.ContainsKey(newName));
					context.AllExtentNames[fromAlias.Name] = i;
					fromAlias.Alias = newName;
					context.AllExtentNames[newName] = 0;
				}
				if (outerExtentAliases == null)
					outerExtentAliases = new List<string>();
				outerExtentAliases.Add(fromAlias.Alias);
			}

			writer.Indent += 1;
			writer.Write("SELECT ");
			if (IsDistinct)
				writer.Write("DISTINCT ");
			if (Limit != null)
				Limit.Accept(writer, context);
			if (SelectPart.IsEmpty)
				writer.Write("*");
			else
				SelectPart.Accept(writer, context);

			writer.WriteLine();
			writer.Write("FROM ");
			FromPart.Accept(writer, context);

			if (!WherePart.IsEmpty)
			{
				writer.WriteLine();
				writer.Write("WHERE ");
				WherePart.Accept(writer, context);
			}
			if (!GroupByPart.IsEmpty)
			{
				writer.WriteLine();
				writer.Write("GROUP BY ");
				GroupByPart.Accept(writer, context);
			}
			// An ORDER BY is kept only where it decides the result: the outermost statement or
			// one limited by TOP.
			if (!OrderByPart.IsEmpty && (IsMarked || Limit != null))
			{
				writer.WriteLine();
				writer.Write("ORDER BY ");
				OrderByPart.Accept(writer, context);
			}
			--writer.Indent;
		}
	}

	internal partial class FlaggedEntity
	{
		/// <summary>
		/// Writes "TOP n " before the select list.
		/// </summary>
		internal override void Accept(ScriptWriter writer, RenderContext context)
		{
			writer.Write("TOP ");
			Content.Accept(writer, context);
			writer.Write(" ");
		}
	}
}
