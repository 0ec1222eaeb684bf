/*
 * Turns a connection's reported product version into a server level, and a level into a manifest
 * token string.
 */
using MiviTra.Common.Entity;

namespace Caldevan.Data.SqlClient.Entity
{
   using System;
   using System.Data;
   using System.Data.Common;

   /// <summary>
   /// Resolves the server version level and its provider manifest token
   /// </summary>
   internal static class ServerVersions
   {
      /// <summary>
      /// The version is read from the normalized product version column of the first row of the
      /// data source information schema.
      /// </summary>
      internal static ServerVersionLevel GetServerVersion(PsqlConnection connection)
      {
         DataTable information = connection.GetSchema(DbMetaDataCollectionNames.DataSourceInformation);
         string version = information.Rows[0][DbMetaDataColumnNames.DataSourceProductVersionNormalized] as string;
         return ParseServerVersion(version);
      }

      /// <summary>
      /// Matching is by ordinal prefix only: "10.00.0123" gives Level1000 and "09.50" gives
      /// Level900. Anything else, such as "13.00" or "9.5", falls through to Level1200.
      /// </summary>
      internal static ServerVersionLevel ParseServerVersion(string version)
      {
         if (version.StartsWith("11", StringComparison.Ordinal))
         {
            return ServerVersionLevel.Level1100;
         }

         if (version.StartsWith("10", StringComparison.Ordinal))
         {
            return ServerVersionLevel.Level1000;
         }

         if (version.StartsWith("09", StringComparison.Ordinal))
         {
            return ServerVersionLevel.Level900;
         }

         return ServerVersionLevel.Level1200;
      }

      internal static string GetManifestToken(ServerVersionLevel version)
      {
         switch (version)
         {
            case ServerVersionLevel.Level900:
               return "Psql9";

            case ServerVersionLevel.Level1000:
               return "Psql10";

            case ServerVersionLevel.Level1100:
               return "Psql11";

            case ServerVersionLevel.Level1200:
               return "Psql12";

            default:
               throw EntityErrors.InvalidProviderManifestToken();
         }
      }

      /// <summary>
      /// True exactly for the four levels that GetManifestToken turns into a token.
      /// </summary>
      internal static bool IsSupported(ServerVersionLevel version)
      {
         switch (version)
         {
            case ServerVersionLevel.Level900:
            case ServerVersionLevel.Level1000:
            case ServerVersionLevel.Level1100:
               return true;
         }

         return version == ServerVersionLevel.Level1200;
      }
   }
}
