/*
 * Extends SchemaNode into a container holding a lazily created list of child items, a name-keyed
 * lookup and a completion flag.
 */
using System.Collections.Generic;

namespace MiviTra.Common.Entity
{
    internal sealed partial class SchemaContainerNode : SchemaNode
    {
        private List<SchemaNode> items;
        private List<SchemaNode> secondaryItems;
        private List<SchemaNode> additionalItems;
        private Dictionary<string, SchemaNode> itemsByName;
        private bool isComplete;

        internal List<SchemaNode> Items
        {
            get
            {
                // The list is created on first read, so Items never returns null, even after it
                // has been set to null.
                if (items == null)
                {
                    items = new List<SchemaNode>();
                }
                return items;
            }
            set { items = value; }
        }

        internal Dictionary<string, SchemaNode> ItemsByName
        {
            // Unlike Items, this is not created lazily. The getter returns the field as it is,
            // which can be null.
            get { return itemsByName; }
        }

        internal bool IsComplete
        {
            get { return isComplete; }
            set { isComplete = value; }
        }
    }
}
