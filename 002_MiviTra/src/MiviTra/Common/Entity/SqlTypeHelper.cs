using System;
using System.Data.Metadata.Edm;

namespace MiviTra.Common.Entity
{
    /// <summary>
    /// Reads primitive kinds and facets of type usages, and cuts names to the store's length.
    /// </summary>
    internal static class SqlTypeHelper
    {
        internal const string MaxLengthFacet = "MaxLength";
        internal const string PrecisionFacet = "Precision";
        internal const string ScaleFacet = "Scale";
        internal const string UnicodeFacet = "Unicode";
        internal const string FixedLengthFacet = "FixedLength";

        /// <summary>
        /// Cuts a name to at most maxLength characters.
        /// </summary>
        internal static string MaxBrackets(string name, int maxLength)
        {
            if (name == null || name.Length <= maxLength)
                return name;
            return name.Substring(0, maxLength);
        }

        /// <summary>
        /// The primitive kind of a type usage; false when it is not primitive.
        /// </summary>
        internal static bool TryGetPrimitiveTypeKind(TypeUsage type, out PrimitiveTypeKind kind)
        {
            var primitive = type == null ? null : type.EdmType as PrimitiveType;
            if (primitive == null)
            {
                kind = default(PrimitiveTypeKind);
                return false;
            }
            kind = primitive.PrimitiveTypeKind;
            return true;
        }

        internal static PrimitiveTypeKind GetPrimitiveTypeKind(TypeUsage type)
        {
            PrimitiveTypeKind kind;
            if (!TryGetPrimitiveTypeKind(type, out kind))
                throw EntityExceptionFactory.CreateUnsupportedEdmTypeException(type);
            return kind;
        }

        internal static bool IsPrimitiveType(TypeUsage type)
        {
            return type != null && type.EdmType is PrimitiveType;
        }

        internal static bool IsPrimitiveType(EdmMember member)
        {
            return IsPrimitiveType(member.TypeUsage);
        }

        internal static bool IsTableValuedFunctionStoreType(TypeUsage type)
        {
            var collection = type.EdmType as CollectionType;
            return collection != null && collection.TypeUsage.EdmType is RowType;
        }

        /// <summary>
        /// True when the facet's value is fixed by the type (for example a type without a length).
        /// </summary>
        internal static bool IsFacetConstant(TypeUsage type, string facetName)
        {
            var primitive = type.EdmType as PrimitiveType;
            if (primitive == null)
                return true;
            foreach (FacetDescription description in primitive.FacetDescriptions)
            {
                if (description.FacetName == facetName)
                    return description.IsConstant;
            }
            return true;
        }

        /// <summary>
        /// Whether a string type is unicode; types without the facet count as unicode.
        /// </summary>
        internal static bool IsUnicode(TypeUsage type, out bool isUnicode)
        {
            if (!TryGetIsUnicode(type, out isUnicode))
                isUnicode = true;
            return isUnicode;
        }

        internal static bool TryGetMaxLength(TypeUsage type, out int maxLength)
        {
            return TryGetFacet(type, MaxLengthFacet, out maxLength);
        }

        internal static bool TryGetKeySize(TypeUsage type, out int size)
        {
            return TryGetMaxLength(type, out size);
        }

        internal static bool TryGetPrecision(TypeUsage type, out byte precision)
        {
            return TryGetFacet(type, PrecisionFacet, out precision);
        }

        internal static bool TryGetScale(TypeUsage type, out byte scale)
        {
            return TryGetFacet(type, ScaleFacet, out scale);
        }

        internal static bool TryGetIsUnicode(TypeUsage type, out bool isUnicode)
        {
            return TryGetFacet(type, UnicodeFacet, out isUnicode);
        }

        internal static bool TryGetIsFixedLength(TypeUsage type, out bool isFixedLength)
        {
            return TryGetFacet(type, FixedLengthFacet, out isFixedLength);
        }

        internal static bool TryGetIsVariableLength(TypeUsage type, out bool isVariableLength)
        {
            bool isFixedLength;
            if (TryGetIsFixedLength(type, out isFixedLength))
            {
                isVariableLength = !isFixedLength;
                return true;
            }
            isVariableLength = false;
            return false;
        }

        /// <summary>
        /// A facet's value when the usage holds it with a value of type T (an unbounded facet
        /// does not count).
        /// </summary>
        internal static bool TryGetFacet<T>(TypeUsage type, string facetName, out T value)
        {
            Facet facet;
            if (type != null && type.Facets.TryGetValue(facetName, false, out facet) && facet.Value is T)
            {
                value = (T)facet.Value;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
