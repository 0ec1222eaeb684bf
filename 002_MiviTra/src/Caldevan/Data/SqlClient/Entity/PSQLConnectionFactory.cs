using System;
using Caldevan.Data.SqlClient;
using System.Data.Common;
using System.Data.Entity.Infrastructure;

using MiviTra.Common.Entity;

namespace Caldevan.Data.SqlClient.Entity
{
   /// <summary>
   /// A PsqlConnection Factory class that issues PsqlConnections from our PsqlFactory.
   /// </summary>
   public class PSQLConnectionFactory : CommonEntityConnectionFactory
   {
      /// <summary>
      /// Default constructor.
      /// </summary>
      public PSQLConnectionFactory() { }
      

      /// <summary>
      /// This constructor can be used when deriving from our factory to specify a base connection string for all connections,
      /// otherwise all connection strings MUST be fully defined when a PsqlConnection is constructed in EF.
      /// </summary>
      /// <param name="baseConnectionString">Base connection string for all connections.</param>
      public PSQLConnectionFactory(string baseConnectionString): base(baseConnectionString)
      {
      }

      /// <summary>
      /// Gets the PsqlFactory instance that PsqlConnections will be issued from.
      /// </summary>
      /// <value>The factory.</value>
      protected override DbProviderFactory Factory
      {
         get
         {
            return PsqlFactory.Instance;
         }
      }

      /// <summary>
      /// Returns the given value when it is a connection string
      /// </summary>
      /// <param name="nameOrConnectionString">
      /// connection string
      /// </param>
      /// <returns>core connection string</returns>
      protected override string GetConnectionString(string nameOrConnectionString)
      {
         // Any value that contains '=' is taken as a full connection string; names are not looked
         // up, so a plain name throws.
         if (nameOrConnectionString.Contains("="))
         {
            // This appears to be a proper connection string, not a name:
            return nameOrConnectionString;
         }

         throw EntityErrors.InvalidArgument("nameOrConnectionString must be a valid ConnectionString");

      }



   }
}
