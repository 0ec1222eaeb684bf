/*
 * Abstract description of one store column type: its name, primitive kind, facets, CLR mapping,
 * literal quoting and lazily built TypeUsage. Subclasses supply value formatting, type-name
 * formatting and reverse lookup from a TypeUsage. FormatWithLength and FormatWithPrecision both
 * route into FormatTypeName with the unused facets passed as null. The static converters map
 * between PrimitiveTypeKind and CLR types in both directions, but the two directions do not cover
 * the same set of types.
 */
using System;
using System.Data.Metadata.Edm;

namespace MiviTra.Common.Entity {
    
    internal abstract partial class EntityColumn {
        
        protected ProviderManifest provider;
        
        private bool isAliased;
        
        private string name;
        
        private Nullable<bool> isUnicode;
        
        private Type clrType;
        
        private EntityColumn baseColumn;
        
        protected TypeUsage typeUsage;
        
        private PrimitiveTypeKind kind;
        
        private bool isPreferred;
        
        private bool isIdentity;
        
        private bool isFixedLength;
        
        private Nullable<byte> precision;

        private Nullable<byte> scale;

        private Nullable<byte> minScale;

        private Nullable<byte> maxScale;

        private Nullable<Int32> maxLength;

        private Nullable<Int32> minLength;
        private string createParameters;

        private string literalPrefix;

        private bool isSearchable;

        private PrimitiveType primitiveType;
        
        internal abstract string FormatValue(object value);

        internal abstract string FormatTypeName(Nullable<Int32> length, Nullable<byte> precision, Nullable<byte> scale);

        internal abstract EntityColumn FromTypeUsage(TypeUsage usage);

        /// <summary>
        /// Doubles every single quote and wraps the result. "O'Brien" becomes 'O''Brien', or
        /// N'O''Brien' when unicode is true. A null value throws at Replace.
        /// </summary>
        protected virtual String QuoteString(String value, Boolean unicode) {
            return (((unicode ? "N\'" : "\'") 
                        + (value.Replace("\'", "\'\'") + "\'")));
        }
        
        internal Boolean IsAliased {
            get {
                return isAliased;;
            }
        }
        
        /// <summary>
        /// Setting the name recomputes IsAliased, which is true when the name contains "_as_", as
        /// in "x_as_y". This setter is the only place that changes the flag, and assigning null
        /// throws at Contains.
        /// </summary>
        internal String Name {
            get {
                return name;;
            }
            set {
                name = value;
                isAliased = name.Contains("_as_");
            }
        }
        
        internal PrimitiveTypeKind Kind {
            get {
                return kind;;
            }
            set {
                kind = value;;
            }
        }
        
        internal Boolean IsPreferred {
            get {
                return isPreferred;;
            }
            set {
                isPreferred = value;;
            }
        }
        
        internal Nullable<byte> Precision {
            get {
                return precision;;
            }
            set {
                precision = value;;
            }
        }
        
        internal Nullable<Int32> MaxLength {
            get {
                return maxLength;;
            }
            set {
                maxLength = value;;
            }
        }
        
        /// <summary>
        /// Subclasses get 4096 unless they override this.
        /// </summary>
        internal virtual Nullable<Int32> DefaultMaxLength {
            get {
                return 4096;
            }
        }

        internal virtual Boolean SupportsUnicode() {
            return true;
        }
        
        internal virtual Boolean SupportsMaxLength() {
            return true;
        }
        
        internal Type ClrType {
            set {
                clrType = value;;
            }
        }

        internal PrimitiveType StorePrimitiveType {
            get {
                return primitiveType;;
            }
            set {
                primitiveType = value;;
            }
        }
        
        internal EntityColumn BaseColumn {
            set {
                baseColumn = value;;
            }
        }
        
        /// <summary>
        /// Time maps to TimeSpan, and any kind not listed here maps to object rather than throwing.
        /// </summary>
        internal static Type ToClrType(PrimitiveTypeKind primitiveKind) {
            PrimitiveTypeKind kindValue = primitiveKind;
            switch (kindValue) {
                case PrimitiveTypeKind.Binary:
                    return typeof(System.Byte[]);
                case PrimitiveTypeKind.Boolean:
                    return typeof(System.Boolean);
                case PrimitiveTypeKind.Byte:
                    return typeof(System.Byte);
                case PrimitiveTypeKind.DateTime:
                    return typeof(System.DateTime);
                case PrimitiveTypeKind.DateTimeOffset:
                    return typeof(System.DateTimeOffset);
                case PrimitiveTypeKind.Decimal:
                    return typeof(System.Decimal);
                case PrimitiveTypeKind.Double:
                    return typeof(System.Double);
                case PrimitiveTypeKind.Guid:
                    return typeof(System.Guid);
                case PrimitiveTypeKind.Int16:
                    return typeof(System.Int16);
                case PrimitiveTypeKind.Int32:
                    return typeof(System.Int32);
                case PrimitiveTypeKind.Int64:
                    return typeof(System.Int64);
                case PrimitiveTypeKind.SByte:
                    return typeof(System.SByte);
                case PrimitiveTypeKind.Single:
                    return typeof(System.Single);
                case PrimitiveTypeKind.String:
                    return typeof(System.String);
                case PrimitiveTypeKind.Time:
                    return typeof(System.TimeSpan);
                default:
                    return typeof(System.Object);
            }
        }
        
        /// <summary>
        /// The check is by TypeCode first, and char maps to String. For TypeCode.Object, only
        /// DateTimeOffset, byte[] and char[] are recognized. So Guid, TimeSpan, nullable types and
        /// unsigned integers throw even though ToClrType produces Guid and TimeSpan. A null type
        /// gives TypeCode.Empty and also throws.
        /// </summary>
        internal static PrimitiveTypeKind ToPrimitiveKind(Type type) {
            System.TypeCode typeCode = Type.GetTypeCode(type);
            switch (typeCode) {
                case System.TypeCode.Boolean:
                    return PrimitiveTypeKind.Boolean;
                case System.TypeCode.Byte:
                    return PrimitiveTypeKind.Byte;
                case System.TypeCode.Char:
                    return PrimitiveTypeKind.String;
                case System.TypeCode.DateTime:
                    return PrimitiveTypeKind.DateTime;
                case System.TypeCode.Decimal:
                    return PrimitiveTypeKind.Decimal;
                case System.TypeCode.Double:
                    return PrimitiveTypeKind.Double;
                case System.TypeCode.Int16:
                    return PrimitiveTypeKind.Int16;
                case System.TypeCode.Int32:
                    return PrimitiveTypeKind.Int32;
                case System.TypeCode.Int64:
                    return PrimitiveTypeKind.Int64;
                case System.TypeCode.SByte:
                    return PrimitiveTypeKind.SByte;
                case System.TypeCode.Single:
                    return PrimitiveTypeKind.Single;
                case System.TypeCode.String:
                    return PrimitiveTypeKind.String;
                case System.TypeCode.Object:
                    if ((type == typeof(System.DateTimeOffset))) {
                        return PrimitiveTypeKind.DateTimeOffset;
                    }
                    else {
                        if ((type == typeof(System.Byte[]))) {
                            return PrimitiveTypeKind.Binary;
                        }
                        else {
                            if ((type == typeof(System.Char[]))) {
                                return PrimitiveTypeKind.String;
                            }
                        }
                    }
                    
                    break;
                default:
                    break;
            }
            throw EntityExceptionFactory.CreateArgumentException(("Unable to determine PrimitiveTypeKind for Type " + type));
        }

        /// <summary>
        /// Drops precision and scale, so a subclass's FormatTypeName sees only the length.
        /// </summary>
        internal virtual String FormatWithLength(Nullable<Int32> length) {
            return FormatTypeName(length, null, null);
        }
        
        internal virtual String FormatWithPrecision(Nullable<byte> precision, Nullable<byte> scale) {
            return FormatTypeName(null, precision, scale);
        }
        
        /// <summary>
        /// Built on first read and kept in the protected field. A subclass that sets typeUsage
        /// directly skips CreateTypeUsage.
        /// </summary>
        internal TypeUsage StoreTypeUsage {
            get {
                if ((typeUsage == null)) {
                    typeUsage = CreateTypeUsage();
                }
                return typeUsage;;
            }
        }
    }
}
