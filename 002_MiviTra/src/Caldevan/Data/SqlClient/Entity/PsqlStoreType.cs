/*
 * Store type for this provider. It reports support for both Unicode and maximum length, and it
 * renders type names with the length facet clamped to fixed limits. FormatUsage reads the facets
 * through the shared EntityColumn helper. It only reformats when a length facet is present;
 * otherwise it falls back to GetTypeName.
 */
using System;
using System.Data.Metadata.Edm;

namespace Caldevan.Data.SqlClient.Entity {

    internal partial class PsqlStoreType : MiviTra.Common.Entity.EntityColumn {
        
        internal PsqlStoreType(PsqlProviderManifest manifest, String name, PrimitiveTypeKind kind) 
                : 
                base(manifest, name, kind) {
        }
        
        internal PsqlStoreType(PsqlProviderManifest manifest, MiviTra.Common.StoreEdmMappingElement element) 
                : 
                base(manifest, element) {
        }
        
        internal override Boolean SupportsUnicode() {
            return true;
        }
        
        internal override Boolean SupportsMaxLength() {
            return true;
        }

        internal String FormatUsage(TypeUsage usage, Boolean withFacets) {
            if (withFacets) {
                Nullable<int> length;
                Nullable<byte> precision, scale;
                MiviTra.Common.Entity.EntityColumn.GetFacetValues(this, usage, out length, out precision, out scale);
                // Only the length facet changes the output here. In this branch, precision and
                // scale are read but not passed to FormatTypeName.
                if (length.HasValue) {
                    Boolean reduced = HasReducedLength(usage);
                    // Reduced-length types are capped at 126, or at 127 when the EDM type name is
                    // exactly "char". For example, "char" with length 200 becomes 127, another
                    // reduced type with 200 becomes 126, and 100 stays 100.
                    if (reduced) {
                        Nullable<int> reducedLength = length;
                        if (((reducedLength.GetValueOrDefault() > 126) 
                                    && reducedLength.HasValue)) {
                            if ((usage.EdmType.Name == "char")) {
                                length = new System.Nullable<int>(127);
                            }
                            else {
                                length = new System.Nullable<int>(126);
                            }
                        }
                    }
                    // Types that are not reduced are capped at 254. For example, 300 becomes 254
                    // and 254 stays unchanged.
                    if (!reduced) {
                        Nullable<int> fullLength = length;
                        if (((fullLength.GetValueOrDefault() > 254) 
                                    && fullLength.HasValue)) {
                            length = new System.Nullable<int>(254);
                        }
                    }

                    return FormatTypeName(length, null, null);
                }

                return GetTypeName(usage);
            }
            else {
                return GetTypeName(usage);
            }
        }
    }
}
