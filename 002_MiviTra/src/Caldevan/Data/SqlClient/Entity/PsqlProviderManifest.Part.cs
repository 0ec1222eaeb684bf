/*
 * Converts type usages between model and store form for this provider, and creates its parameters
 * and store type entries. GetStoreType maps a model usage to the entry returned by
 * GetPrimitiveStoreType and throws when none matches. GetEdmType works the other way: it takes the
 * primitive kind from the matching store entry, or from the usage itself, and rebuilds length,
 * fixed-length, Unicode, precision and scale facets from the store usage.
 */
using System;
using System.Data;
using System.Data.Metadata.Edm;

namespace Caldevan.Data.SqlClient.Entity {

    internal partial class PsqlProviderManifest {

        /// <summary>
        /// The store type usage for a model type usage.
        /// </summary>
        public override TypeUsage GetStoreType(TypeUsage edmType) {
            MiviTra.Common.Entity.EntityColumn storeType = GetPrimitiveStoreType(edmType);
            // With no store type for the usage, the kind is looked up only to build the exception.
            if (storeType == null) {
                PrimitiveTypeKind kind;
                MiviTra.Common.Entity.SqlTypeHelper.TryGetPrimitiveTypeKind(edmType, out kind);
                throw MiviTra.Common.Entity.EntityExceptionFactory.CreateStoreTypeNotFoundException(edmType, kind);
            }
            return storeType.CreateForUsage(edmType).StoreTypeUsage;
        }

        /// <summary>
        /// The model type usage for a store type usage, with its facets.
        /// </summary>
        public override TypeUsage GetEdmType(TypeUsage storeType) {
            MiviTra.Common.Entity.EntityColumn column = FindStoreTypeByUsage(storeType);
            // When no store entry matches, the usage's own EdmType is cast to PrimitiveType to get
            // the kind.
            PrimitiveTypeKind kind = column != null ? column.Kind : ((PrimitiveType)storeType.EdmType).PrimitiveTypeKind;
            PrimitiveType edmPrimitiveType = PrimitiveType.GetEdmPrimitiveType(kind);

            int maxLength;
            bool hasMaxLength = MiviTra.Common.Entity.SqlTypeHelper.TryGetMaxLength(storeType, out maxLength);
            bool isFixedLength;
            // A fixed-length facet on the store usage wins. Otherwise the matched entry's setting
            // applies, and with no entry the type is variable length.
            if (!MiviTra.Common.Entity.SqlTypeHelper.TryGetIsFixedLength(storeType, out isFixedLength)) {
                isFixedLength = column != null && column.IsFixedLength;
            }
            switch (kind) {
                case PrimitiveTypeKind.String:
                    bool isUnicode;
                    if (!MiviTra.Common.Entity.SqlTypeHelper.TryGetIsUnicode(storeType, out isUnicode)) {
                        // Unicode falls back the same way, ending at false when neither the usage
                        // nor an entry sets it.
                        isUnicode = column != null && (column.IsUnicode ?? false);
                    }
                    return hasMaxLength
                        ? TypeUsage.CreateStringTypeUsage(edmPrimitiveType, isUnicode, isFixedLength, maxLength)
                        : TypeUsage.CreateStringTypeUsage(edmPrimitiveType, isUnicode, isFixedLength);
                case PrimitiveTypeKind.Binary:
                    return hasMaxLength
                        ? TypeUsage.CreateBinaryTypeUsage(edmPrimitiveType, isFixedLength, maxLength)
                        : TypeUsage.CreateBinaryTypeUsage(edmPrimitiveType, isFixedLength);
                case PrimitiveTypeKind.Decimal:
                    byte precision, scale;
                    // Precision and scale are used only as a pair; if either is missing, the
                    // decimal gets default facets.
                    if (MiviTra.Common.Entity.SqlTypeHelper.TryGetPrecision(storeType, out precision)
                        && MiviTra.Common.Entity.SqlTypeHelper.TryGetScale(storeType, out scale)) {
                        return TypeUsage.CreateDecimalTypeUsage(edmPrimitiveType, precision, scale);
                    }
                    return TypeUsage.CreateDecimalTypeUsage(edmPrimitiveType);
                case PrimitiveTypeKind.DateTime:
                    // The date and time kinds are all built with a null precision.
                    return TypeUsage.CreateDateTimeTypeUsage(edmPrimitiveType, null);
                case PrimitiveTypeKind.Time:
                    return TypeUsage.CreateTimeTypeUsage(edmPrimitiveType, null);
                case PrimitiveTypeKind.DateTimeOffset:
                    return TypeUsage.CreateDateTimeOffsetTypeUsage(edmPrimitiveType, null);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edmPrimitiveType);
            }
        }

        /// <summary>
        /// Only name, size and direction are set here; the provider type and value are left as the
        /// new parameter has them.
        /// </summary>
        internal override MiviTra.Common.Entity.EntityParameterBase CreateParameter(string name, int size, ParameterDirection direction) {
            var parameter = new PsqlEntityParameter();
            parameter.ParameterName = name;
            parameter.Size = size;
            parameter.Direction = direction;
            return parameter;
        }

        internal override MiviTra.Common.Entity.EntityColumn CreateStoreType(MiviTra.Common.StoreEdmMappingElement element) {
            return new PsqlStoreType(this, element);
        }
    }
}
