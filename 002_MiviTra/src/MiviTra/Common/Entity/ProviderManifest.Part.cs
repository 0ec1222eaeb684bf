namespace MiviTra.Common.Entity
{
    using System;
    using System.Collections.Generic;
    using System.Data.Metadata.Edm;

    internal abstract partial class ProviderManifest
    {
        /// <summary>
        /// A usage of the store type of that name (a "_as_" suffix names the same type).
        /// </summary>
        internal TypeUsage CreateStoreTypeUsage(string storeTypeName)
        {
            string baseName = storeTypeName;
            int asIndex = storeTypeName.IndexOf("_as_", StringComparison.OrdinalIgnoreCase);
            if (asIndex != -1)
            {
                baseName = storeTypeName.Substring(0, asIndex);
            }
            return TypeUsage.CreateDefaultTypeUsage(GetStorePrimitiveType(baseName));
        }

        /// <summary>
        /// Fills the type maps from the manifest's store types, then adds the store type mappings of
        /// the configuration. Within a kind the first entry is the default, so a mapping marked as
        /// the default EDM mapping goes first.
        /// </summary>
        protected void PopulateTypes()
        {
            foreach (PrimitiveType storeType in StoreTypeNameToStorePrimitiveType.Values)
            {
                EntityColumn column = CreateStoreType(storeType.Name, storeType.PrimitiveTypeKind);
                column.StorePrimitiveType = storeType;
                foreach (FacetDescription description in storeType.FacetDescriptions)
                {
                    if (description.FacetName == SqlTypeHelper.UnicodeFacet && description.DefaultValue is bool)
                        column.IsUnicode = (bool)description.DefaultValue;
                    else if (description.FacetName == SqlTypeHelper.FixedLengthFacet && description.DefaultValue is bool)
                        column.IsFixedLength = (bool)description.DefaultValue;
                }
                AddType(column, false);
            }

            StoreEdmMappingCollection mappings = CommonSettings.StoreEdmMappings;
            if (mappings != null)
            {
                foreach (StoreEdmMappingElement element in mappings)
                {
                    AddType(CreateStoreType(element), element.IsDefaultEdmMapping ?? false);
                }
            }
        }

        /// <summary>
        /// A store type from a configured mapping.
        /// </summary>
        internal abstract EntityColumn CreateStoreType(StoreEdmMappingElement element);

        private void AddType(EntityColumn column, bool first)
        {
            string key = column.Name.ToLowerInvariant();
            int asIndex = key.IndexOf("_as_", StringComparison.Ordinal);
            string baseName = asIndex == -1 ? key : key.Substring(0, asIndex);

            storeTypesByName[column.Name] = column;
            edmTypesByName[key] = column;

            List<EntityColumn> byName;
            if (!typesByNamespaceName.TryGetValue(baseName, out byName))
                typesByNamespaceName[baseName] = byName = new List<EntityColumn>();
            byName.Add(column);

            List<EntityColumn> byKind;
            if (!primitiveTypesByKind.TryGetValue(column.Kind, out byKind))
                primitiveTypesByKind[column.Kind] = byKind = new List<EntityColumn>();
            if (first)
                byKind.Insert(0, column);
            else
                byKind.Add(column);
        }
    }
}
