/*
 * Quotes identifiers in generated C# migration code with double quotes and drops a leading dbo
 * schema.
 */
using MiviTra.Common.Entity;

namespace Caldevan.Data.SqlClient.Entity.SqlGen
{
   using System.Data.Entity.Migrations.Design;
   using System;
   using MiviTra.Common;
   using Caldevan.Data.SqlClient.Entity;

   class PsqlMigrationCodeGenerator : CSharpMigrationCodeGenerator
   {

      internal PsqlMigrationCodeGenerator()
         : base()
      {
      }

      /// <summary>
      /// For example, "dbo.Orders" and "DBO.Orders" both give Orders in double quotes, while
      /// "sales.Orders" keeps its schema and is quoted whole.
      /// </summary>
      protected override string Quote(string identifier)
      {

         var components = identifier.Split(new char[] { '.' });

         if (components.Length > 1 && components[0].Equals("dbo", StringComparison.InvariantCultureIgnoreCase))
         {
            return "\"" + components[1] + "\"";
         }
         else
         {
            return "\"" + identifier + "\"";
         }
      }
   }
}
