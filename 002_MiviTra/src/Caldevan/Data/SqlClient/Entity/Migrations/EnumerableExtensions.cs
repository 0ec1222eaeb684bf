/*
 * Runs a callback on every element of a sequence in enumeration order; one form also passes each
 * element's zero-based position, and another ignores the callback's result.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;

namespace Caldevan.Data.SqlClient.Entity.Migrations
{
   internal static class EnumerableExtensions
   {
      public static void ForEach<T>(this IEnumerable<T> xs, Action<T, int> action)
      {
         var index = 0;
         foreach (var x in xs)
         {
            // Post-increment gives the first element 0 and the second 1.
            var indexClosure = index++;
            action(x, indexClosure);
         }
      }

      public static void ForEach<T>(this IEnumerable<T> xs, Action<T> action)
      {
         foreach (var x in xs)
         {
            action(x);
         }
      }

      public static void InvokeEach<T, T2>(this IEnumerable<T> xs, Func<T, T2> action)
      {
         foreach (var x in xs)
         {
            // The returned value is discarded.
            action(x);
         }
      }
   }

}
