using System;
using System.Data.Metadata.Edm;

namespace MiviTra.Common.Entity {

    /// <summary>
    /// A store type of the manifest, or one usage of it with its facet values.
    /// </summary>
    internal abstract partial class EntityColumn {

        protected EntityColumn(ProviderManifest manifest, string name, PrimitiveTypeKind kind) {
            provider = manifest;
            Name = name;
            this.kind = kind;
            clrType = ToClrType(kind);
        }

        /// <summary>
        /// A store type mapping from the configuration section.
        /// </summary>
        protected EntityColumn(ProviderManifest manifest, StoreEdmMappingElement element)
            : this(manifest, element.StoreTypeName, element.PrimitiveTypeKind) {
            isPreferred = element.IsDefaultEdmMapping ?? false;
            precision = element.MaximumPrecision;
            minScale = element.MinimumScale;
            maxScale = element.MaximumScale;
            scale = element.MaximumScale;
            minLength = element.MinimumLength;
            maxLength = element.MaximumLength;
            PrimitiveType storeType;
            if (manifest.TryGetStorePrimitiveType(element.StoreTypeName, out storeType)) {
                primitiveType = storeType;
            }
        }

        internal Nullable<byte> Scale {
            get { return scale; }
            set { scale = value; }
        }

        internal Nullable<bool> IsUnicode {
            get { return isUnicode; }
            set { isUnicode = value; }
        }

        internal bool IsFixedLength {
            get { return isFixedLength; }
            set { isFixedLength = value; }
        }

        /// <summary>
        /// A copy of this store type that carries the facet values of the usage.
        /// </summary>
        internal EntityColumn CreateForUsage(TypeUsage usage) {
            return FromTypeUsage(usage);
        }

        /// <summary>
        /// A member-wise copy whose facets are taken from the usage where it sets them.
        /// </summary>
        protected EntityColumn CopyWithFacets(TypeUsage usage) {
            EntityColumn column = (EntityColumn)MemberwiseClone();
            column.typeUsage = null;
            column.baseColumn = this;
            int lengthValue;
            if (SqlTypeHelper.TryGetMaxLength(usage, out lengthValue)) column.maxLength = lengthValue;
            byte byteValue;
            if (SqlTypeHelper.TryGetPrecision(usage, out byteValue)) column.precision = byteValue;
            if (SqlTypeHelper.TryGetScale(usage, out byteValue)) column.scale = byteValue;
            bool flag;
            if (SqlTypeHelper.TryGetIsUnicode(usage, out flag) && SupportsUnicode()) column.isUnicode = flag;
            if (SqlTypeHelper.TryGetIsFixedLength(usage, out flag)) column.isFixedLength = flag;
            return column;
        }

        /// <summary>
        /// A store type usage names this type (the name before any "_as_" suffix is the lookup key).
        /// </summary>
        internal bool MatchesStoreType(TypeUsage storeTypeUsage) {
            return String.Equals(storeTypeUsage.EdmType.Name, name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A model type usage fits this store type: for strings and binaries the unicode and
        /// fixed-length facets must agree where the usage sets them.
        /// </summary>
        internal bool MatchesEdmType(TypeUsage edmTypeUsage) {
            bool flag;
            if (kind == PrimitiveTypeKind.String && SqlTypeHelper.TryGetIsUnicode(edmTypeUsage, out flag)
                && flag != (isUnicode ?? false)) {
                return false;
            }
            if ((kind == PrimitiveTypeKind.String || kind == PrimitiveTypeKind.Binary)
                && SqlTypeHelper.TryGetIsFixedLength(edmTypeUsage, out flag) && flag != isFixedLength) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unicode types hold half as many characters in the same record space.
        /// </summary>
        internal bool HasReducedLength(TypeUsage usage) {
            bool unicode;
            if (SqlTypeHelper.TryGetIsUnicode(usage, out unicode)) {
                return unicode;
            }
            return isUnicode ?? false;
        }

        internal string GetTypeName(TypeUsage usage) {
            return name;
        }

        /// <summary>
        /// The type as written in a column definition, with length or precision and scale.
        /// </summary>
        internal string FitSchemaProperty(TypeUsage usage) {
            Nullable<int> length;
            Nullable<byte> precisionValue, scaleValue;
            GetFacetValues(this, usage, out length, out precisionValue, out scaleValue);
            if (!length.HasValue && !precisionValue.HasValue) {
                return GetTypeName(usage);
            }
            return FormatTypeName(length, precisionValue, scaleValue);
        }

        /// <summary>
        /// The length, precision and scale of a usage of the column's type: the usage's own facet
        /// values, else the column's, for the facets the store type takes.
        /// </summary>
        internal static void GetFacetValues(EntityColumn column, TypeUsage usage, out Nullable<int> length, out Nullable<byte> precision, out Nullable<byte> scale) {
            length = null;
            precision = null;
            scale = null;
            switch (column.kind) {
                case PrimitiveTypeKind.String:
                case PrimitiveTypeKind.Binary:
                    int lengthValue;
                    if (SqlTypeHelper.TryGetMaxLength(usage, out lengthValue)) {
                        length = lengthValue;
                    }
                    else if (column.maxLength.HasValue) {
                        length = column.maxLength;
                    }
                    else if (!column.SupportsMaxLength()) {
                        length = column.DefaultMaxLength;
                    }
                    break;
                case PrimitiveTypeKind.Decimal:
                    byte byteValue;
                    precision = SqlTypeHelper.TryGetPrecision(usage, out byteValue) ? byteValue : column.precision;
                    scale = SqlTypeHelper.TryGetScale(usage, out byteValue) ? byteValue : column.scale;
                    break;
            }
        }

        /// <summary>
        /// A usage of the store primitive type with this column's facet values.
        /// </summary>
        protected TypeUsage CreateTypeUsage() {
            PrimitiveType storeType = primitiveType;
            if (storeType == null) {
                storeType = provider.GetStorePrimitiveType(name);
            }
            switch (kind) {
                case PrimitiveTypeKind.String:
                    if (maxLength.HasValue)
                        return TypeUsage.CreateStringTypeUsage(storeType, isUnicode ?? false, isFixedLength, maxLength.Value);
                    return TypeUsage.CreateStringTypeUsage(storeType, isUnicode ?? false, isFixedLength);
                case PrimitiveTypeKind.Binary:
                    if (maxLength.HasValue)
                        return TypeUsage.CreateBinaryTypeUsage(storeType, isFixedLength, maxLength.Value);
                    return TypeUsage.CreateBinaryTypeUsage(storeType, isFixedLength);
                case PrimitiveTypeKind.Decimal:
                    if (precision.HasValue && scale.HasValue)
                        return TypeUsage.CreateDecimalTypeUsage(storeType, precision.Value, scale.Value);
                    return TypeUsage.CreateDecimalTypeUsage(storeType);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(storeType);
            }
        }
    }
}
