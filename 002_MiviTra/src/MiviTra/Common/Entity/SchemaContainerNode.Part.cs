using System.Collections.Generic;
using System.Data.Metadata.Edm;

namespace MiviTra.Common.Entity
{
    /// <summary>
    /// The alias of a join: Items are the join's inputs, FlattenedItems the extents of nested
    /// joins, ItemsByName the inputs by name. IsComplete marks a join that is nested in a
    /// SELECT of its own.
    /// </summary>
    internal sealed partial class SchemaContainerNode
    {
        internal SchemaContainerNode(string name, TypeUsage type, List<SchemaNode> extents)
            : base(name, type)
        {
            itemsByName = new Dictionary<string, SchemaNode>(System.StringComparer.OrdinalIgnoreCase);
            items = new List<SchemaNode>(extents.Count);
            foreach (SchemaNode symbol in extents)
            {
                itemsByName[symbol.Name] = symbol;
                items.Add(symbol);
            }
        }

        internal List<SchemaNode> FlattenedItems
        {
            get { return secondaryItems ?? (secondaryItems = new List<SchemaNode>()); }
            set { secondaryItems = value; }
        }

        /// <summary>The output columns of a nested join.</summary>
        internal List<SchemaNode> ColumnList
        {
            get { return additionalItems ?? (additionalItems = new List<SchemaNode>()); }
            set { additionalItems = value; }
        }
    }
}
