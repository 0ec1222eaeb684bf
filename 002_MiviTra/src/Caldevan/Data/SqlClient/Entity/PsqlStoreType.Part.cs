/*
 * Renders this store type's name with its facets, and renders values of its kind as SQL literal
 * text.
 */
using System;
using System.Data.Metadata.Edm;
using System.Globalization;

namespace Caldevan.Data.SqlClient.Entity {

    internal partial class PsqlStoreType {

        internal override MiviTra.Common.Entity.EntityColumn FromTypeUsage(TypeUsage usage) {
            return CopyWithFacets(usage);
        }

        /// <summary>
        /// name(length) or name(precision,scale); the name alone without facets.
        /// </summary>
        internal override String FormatTypeName(Nullable<int> length, Nullable<byte> precision, Nullable<byte> scale) {
            // Length takes priority over precision. For example, precision 10 with no scale gives
            // Name(10,0).
            if (length.HasValue) {
                return Name + "(" + length.Value.ToString(CultureInfo.InvariantCulture) + ")";
            }
            if (precision.HasValue) {
                return Name + "(" + precision.Value.ToString(CultureInfo.InvariantCulture) + ","
                    + (scale ?? 0).ToString(CultureInfo.InvariantCulture) + ")";
            }
            return Name;
        }

        /// <summary>
        /// A value as an SQL literal of this type.
        /// </summary>
        internal override String FormatValue(Object value) {
            // Null and DBNull both become the NULL keyword before the kind is checked.
            if (value == null || value is DBNull) {
                return "NULL";
            }
            switch (Kind) {
                case PrimitiveTypeKind.String:
                    return QuoteString(Convert.ToString(value, CultureInfo.InvariantCulture), false);
                case PrimitiveTypeKind.Boolean:
                    // Booleans are written as 1 and 0, not as keywords.
                    return (bool)value ? "1" : "0";
                case PrimitiveTypeKind.DateTime:
                    // Seconds are the finest part kept, so fractions of a second are dropped from
                    // the literal.
                    return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
                case PrimitiveTypeKind.Time:
                    return "'" + ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture) + "'";
                case PrimitiveTypeKind.Guid:
                    return "'" + value.ToString() + "'";
                case PrimitiveTypeKind.Binary:
                    return "0x" + MiviTra.Common.Entity.RenderContext.ToHex((byte[])value);
                default:
                    // Other kinds use invariant formatting, so a decimal 1.5 is written with a dot
                    // whatever the current culture.
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
