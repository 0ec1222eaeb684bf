using System;
using System.Data.Entity.Migrations.Model;
using Edm = System.Data.Metadata.Edm;

namespace Caldevan.Data.SqlClient.Entity.Migrations
{
    public sealed partial class CaldevanEntityMigrationSqlGenerator
    {
        /// <summary>
        /// The store type of a column as written in a column definition, with its length or
        /// precision and scale, from the provider manifest.
        /// </summary>
        private string BuildColumnType(ColumnModel column)
        {
            Edm.TypeUsage usage = EdmTypeUsage(column);
            return ProviderManifest.FitProperty(usage).FitSchemaProperty(usage);
        }

        /// <summary>
        /// The column's model type with its facets, as the framework's own metadata (the provider
        /// manifest is written against it, the migration model against the package's).
        /// </summary>
        private static Edm.TypeUsage EdmTypeUsage(ColumnModel column)
        {
            Edm.PrimitiveTypeKind kind = (Edm.PrimitiveTypeKind)Enum.Parse(typeof(Edm.PrimitiveTypeKind), column.Type.ToString());
            Edm.PrimitiveType type = Edm.PrimitiveType.GetEdmPrimitiveType(kind);
            switch (kind)
            {
                case Edm.PrimitiveTypeKind.String:
                    return column.MaxLength.HasValue
                        ? Edm.TypeUsage.CreateStringTypeUsage(type, column.IsUnicode ?? true, column.IsFixedLength ?? false, column.MaxLength.Value)
                        : Edm.TypeUsage.CreateStringTypeUsage(type, column.IsUnicode ?? true, column.IsFixedLength ?? false);
                case Edm.PrimitiveTypeKind.Binary:
                    return column.MaxLength.HasValue
                        ? Edm.TypeUsage.CreateBinaryTypeUsage(type, column.IsFixedLength ?? false, column.MaxLength.Value)
                        : Edm.TypeUsage.CreateBinaryTypeUsage(type, column.IsFixedLength ?? false);
                case Edm.PrimitiveTypeKind.Decimal:
                    return column.Precision.HasValue
                        ? Edm.TypeUsage.CreateDecimalTypeUsage(type, column.Precision.Value, column.Scale ?? 0)
                        : Edm.TypeUsage.CreateDecimalTypeUsage(type);
                default:
                    return Edm.TypeUsage.CreateDefaultTypeUsage(type);
            }
        }
    }
}
