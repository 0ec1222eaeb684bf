/*
 * Supplies the Entity Framework provider services for Psql servers through a shared Instance, and
 * the constructor loads the provider settings. To get a manifest token, it opens the connection if
 * needed and stores the connection's PvTranslate value in a static field. It then maps the server
 * version to a token such as "Psql10", and closes the connection only if it opened it.
 * GetDbProviderManifest turns a token into a PsqlProviderManifest, and command trees are built
 * into command definitions against that manifest. The private helpers map an EDM primitive type
 * and its facets to a PsqlDbType plus an optional size, precision and scale.
 */
using MiviTra.Common.Entity;
using System.Data.Metadata.Edm;
using System.Diagnostics.Contracts;

namespace Caldevan.Data.SqlClient.Entity
{
   using System;
   using System.Data;
   using System.Data.Common;
   using System.Data.Common.CommandTrees;
   using System.Linq.Expressions;


   using MiviTra.Common;

   // <summary>
   // Singleton Entity Framework Provider for Psql server
   // </summary>
   internal partial class PsqlProviderServices : EntityProviderServices
   {
      /// <summary>
      ///  A singleton PsqlProviderServices instance
      /// </summary>
      internal static readonly PsqlProviderServices Instance =
         new PsqlProviderServices();

      /// <summary>
      /// The PvTranslate value of the connection last used to resolve the manifest token
      /// </summary>
      internal static string CurrentTranslate;

      /// <summary>
      /// Private, so code outside the class reaches the services through Instance, whose creation
      /// runs LoadSettings2.
      /// </summary>
      private PsqlProviderServices()
      {
         PsqlEntitySettings.LoadSettings2();
      }

      protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest,
         DbCommandTree commandTree)
      {
         // The tree is traced before the manifest check, so with logging enabled even a tree that
         // then fails on a wrong manifest is logged.
         if (CommonSettings.EnableLoggingApplicationBlock)
         {
            CommandTreeTracer.LogCommandTree(commandTree);
         }

         // Only a PsqlProviderManifest can drive CreateCommand; any other manifest, and null,
         // throws WrongManifestType here.
         if (!(manifest is PsqlProviderManifest))
         {
            throw EntityErrors.WrongManifestType(typeof(PsqlProviderManifest));
         }

         var command = CreateCommand((PsqlProviderManifest)manifest, commandTree);
         return CreateCommandDefinition(command);
      }

      protected override string GetDbProviderManifestToken(DbConnection connection)
      {
         if (null == connection)
         {
            throw Errors.ArgumentNull("connection");
         }

         PsqlConnection sqlConnection = (PsqlConnection)connection;

         if (null == sqlConnection)
         {
            throw EntityErrors.WrongConnectionType(typeof(PsqlConnection));
         }

         // A null or empty connection string gives no server to ask, so it is rejected before any
         // open is tried.
         if (String.IsNullOrEmpty(
             sqlConnection.ConnectionString))
         {
            throw EntityErrors.InvalidProviderManifestToken();
         }

         // Records whether this call opened the connection, so the finally block closes only a
         // connection it opened and leaves a caller's open connection open.
         bool connectionOpened = false;

         try
         {
            if (ConnectionState.Open != sqlConnection.State)
            {
               sqlConnection.Open();
               connectionOpened = true;
            }

            // CurrentTranslate is static and shared by all callers, so it holds the value from
            // whichever connection resolved a token last.
            CurrentTranslate = sqlConnection.PvTranslate;
            ServerVersionLevel psqlversion = ServerVersions.GetServerVersion(sqlConnection);

            // A version string starting with "09" yields Level900 and gives "Psql9" here; other
            // levels go through GetManifestToken, so "11.x" becomes "Psql11".
            if (psqlversion == ServerVersionLevel.Level900)
            {
               return "Psql9";
            }

            return ServerVersions.GetManifestToken(psqlversion);
         }
         finally
         {
            if (connectionOpened)
            {
               sqlConnection.Close();
            }
         }
      }

      /// <summary>
      /// Any non-empty hint reaches the PsqlProviderManifest constructor unchanged; this method
      /// does not compare it with the known tokens.
      /// </summary>
      protected override DbProviderManifest GetDbProviderManifest(string versionHint)
      {
         if (String.IsNullOrEmpty(versionHint))
         {
            throw EntityErrors.InvalidProviderManifestToken();
         }

         return new PsqlProviderManifest(versionHint);
      }

      /// <summary>
      /// All three out values start as null, and only the Binary, String, Decimal and Int64 cases
      /// set any of them. Time, DateTimeOffset and DateTime all map to DateTime, and any kind not
      /// listed throws UnsupportedType.
      /// </summary>
      private static PsqlDbType GetPsqlDbType(TypeUsage typeUsage, bool isOutParam, ServerVersionLevel version,
         out Nullable<int> size, out Nullable<byte> precision, out Nullable<byte> scale
          )
      {
         PrimitiveTypeKind typeKind = SqlTypeHelper.GetPrimitiveTypeKind(typeUsage);

         size = default(Int32?);
         precision = default(Byte?);
         scale = default(Byte?);

         switch (typeKind)
         {
            case PrimitiveTypeKind.Binary:
               size = GetMaxLength(typeUsage, isOutParam);
               return GetBinaryDbType(typeUsage);

            case PrimitiveTypeKind.Boolean:
               return PsqlDbType.Bit;

            case PrimitiveTypeKind.Byte:
               return PsqlDbType.UTinyInt;

            case PrimitiveTypeKind.Time:
               return PsqlDbType.DateTime;

            case PrimitiveTypeKind.DateTimeOffset:
               return PsqlDbType.DateTime;

            case PrimitiveTypeKind.DateTime:
               return PsqlDbType.DateTime;

            case PrimitiveTypeKind.Decimal:
               // Null is passed as the default, so a decimal without a precision facet leaves
               // precision null; scale is null without its facet too.
               precision = GetPrecision(typeUsage, null);
               scale = GetScale(typeUsage);
               return PsqlDbType.Numeric;

            case PrimitiveTypeKind.Double:
               return PsqlDbType.Double;

            case PrimitiveTypeKind.Guid:
               return PsqlDbType.Guid;

            case PrimitiveTypeKind.Int16:
               return PsqlDbType.SmallInt;

            case PrimitiveTypeKind.Int32:
               return PsqlDbType.Integer;

            case PrimitiveTypeKind.Int64:
               // Int64 always gets precision 20 and scale 0, whatever its facets say.
               precision = (byte)20;
               scale = (byte)0;
               return PsqlDbType.BigInt;

            case PrimitiveTypeKind.SByte:
               return PsqlDbType.TinyInt;

            case PrimitiveTypeKind.Single:
               return PsqlDbType.Real;

            case PrimitiveTypeKind.String:
               size = GetMaxLength(typeUsage, isOutParam);
               return GetStringDbType(typeUsage);

            default:
               throw EntityErrors.UnsupportedType(typeKind);
         }
      }

      /// <summary>
      /// Returns the MaxLength facet when it is present; without one the result is null for in and
      /// out parameters alike.
      /// </summary>
      private static Int32? GetMaxLength(TypeUsage typeUsage, Boolean isOutParam)
      {
         Int32 maxLength;
         if (SqlTypeHelper.TryGetMaxLength(typeUsage, out maxLength))
         {
            return maxLength;
         }

         if (isOutParam)
         {
            return default(Int32?);
         }
         else
         {
            return default(Int32?);
         }
      }

      private static Byte? GetPrecision(TypeUsage typeUsage, Byte? defaultPrecision)
      {
         Byte precision;
         if (SqlTypeHelper.TryGetPrecision(typeUsage, out precision))
         {
            return precision;
         }

         return defaultPrecision;
      }

      private static Byte? GetScale(TypeUsage typeUsage)
      {
         Byte scale;
         if (SqlTypeHelper.TryGetScale(typeUsage, out scale))
         {
            return scale;
         }

         return default(Byte?);
      }

      /// <summary>
      /// A missing IsVariableLength facet counts as fixed length; for example variable and Unicode
      /// gives NVarChar, while fixed and non-Unicode gives Char.
      /// </summary>
      private static PsqlDbType GetStringDbType(TypeUsage typeUsage)
      {
         PsqlDbType dbType;
         Boolean isVariableLength;
         if (!SqlTypeHelper.TryGetIsVariableLength(typeUsage, out isVariableLength))
         {
            isVariableLength = false;
         }

         Boolean isUnicode;
         SqlTypeHelper.TryGetIsUnicode(typeUsage, out isUnicode);

         if (isVariableLength)
         {
            dbType = isUnicode ? PsqlDbType.NVarChar : PsqlDbType.VarChar;
         }
         else
         {
            dbType = isUnicode ? PsqlDbType.NChar : PsqlDbType.Char;
         }

         return dbType;
      }

      /// <summary>
      /// Returns Binary whatever the facets say; the size for binary values comes separately from
      /// GetMaxLength.
      /// </summary>
      private static PsqlDbType GetBinaryDbType(TypeUsage typeUsage)
      {
         Boolean isVariableLength;
         if (!SqlTypeHelper.TryGetIsVariableLength(typeUsage, out isVariableLength))
         {
            isVariableLength = false;
         }

         return PsqlDbType.Binary;
      }
   }
}
