/*
 * A named node in a schema tree that renders through EntityOptions. It carries child nodes keyed
 * by name, an alias, a resolved flag and the EDM TypeUsage the node maps to.
 */
using System;
using System.Collections.Generic;
using System.Data.Metadata.Edm;

namespace MiviTra.Common.Entity
{
    internal partial class SchemaNode : EntityOptions
    {
        private Dictionary<string, SchemaNode> children;
        private bool isResolved;
        private bool isQualified;
        private string name;
        private string alias;
        private TypeUsage typeUsage;

        protected SchemaNode()
        {
        }

        internal Dictionary<string, SchemaNode> Children
        {
            get
            {
                if (children == null)
                {
                    // Created on first access with an ordinal case-insensitive comparer. "Orders"
                    // and "ORDERS" therefore hit the same entry, and adding both with Add throws.
                    children = new Dictionary<string, SchemaNode>(StringComparer.OrdinalIgnoreCase);
                }
                return children;
            }
        }

        internal bool IsResolved
        {
            get { return isResolved; }
            set { isResolved = value; }
        }

        public string Name
        {
            get { return name; }
        }

        public string Alias
        {
            get { return alias; }
            set { alias = value; }
        }

        internal TypeUsage TypeUsage
        {
            get { return typeUsage; }
            set { typeUsage = value; }
        }
    }
}
