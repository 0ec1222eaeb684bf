/*
 * Turns command trees into provider commands and builds typed provider parameters. CreateCommand
 * takes its text from the SQL generator, the modification builder or the function's store name,
 * depending on the tree kind. It then adds a typed input parameter for each tree parameter,
 * followed by any parameters the builder returned. Last, it rewrites the generators' parameter
 * markers into named parameters. CreateParameter maps the parameter mode to a direction and takes
 * size, precision and scale from GetPsqlDbType.
 */
using MiviTra.Common.Entity;
using System.Data.Metadata.Edm;

namespace Caldevan.Data.SqlClient.Entity
{
   using System;
   using System.Collections.Generic;
   using System.Data;
   using System.Data.Common;
   using System.Data.Common.CommandTrees;
   using System.Text.RegularExpressions;

   internal partial class PsqlProviderServices
   {
      /// <summary>
      /// The generators write a parameter as !!name!!; the provider binds @name by name.
      /// </summary>
      private static readonly Regex ParameterMarker = new Regex("!!(\\w+)!!", RegexOptions.CultureInvariant);

      /// <summary>
      /// The store command of a command tree: query text from the SQL generator, INSERT/UPDATE/
      /// DELETE text from the modification command builder, or the store procedure of a
      /// function import; with a typed parameter for every parameter of the tree.
      /// </summary>
      internal DbCommand CreateCommand(PsqlProviderManifest manifest, DbCommandTree commandTree)
      {
         var command = new PsqlCommandEntity();
         List<DbParameter> parameters = null;

         var queryTree = commandTree as DbQueryCommandTree;
         var modificationTree = commandTree as DbModificationCommandTree;
         var functionTree = commandTree as DbFunctionCommandTree;
         if (queryTree != null)
         {
            Dictionary<string, TypeUsage> parameterTypes;
            command.CommandText = manifest.CreateSqlGenerator().GenerateSql(queryTree, out parameterTypes);
         }
         else if (modificationTree != null)
         {
            var builder = (ModificationCommandBuilder)manifest.CreateFunctionGenerator();
            command.CommandText = builder.GenerateSql(modificationTree, manifest, out parameters);
         }
         else if (functionTree != null)
         {
            MetadataProperty storeName;
            command.CommandType = CommandType.StoredProcedure;
            // A StoreFunctionNameAttribute with a non-null value names the store procedure;
            // otherwise the model function's own name is used.
            command.CommandText = functionTree.EdmFunction.MetadataProperties.TryGetValue("StoreFunctionNameAttribute", false, out storeName) && storeName.Value != null
               ? (string)storeName.Value : functionTree.EdmFunction.Name;
         }
         else
         {
            // Any other tree kind is rejected before parameters are built.
            throw EntityExceptionFactory.CreateUnsupportedExpressionException(commandTree.GetType().FullName);
         }

         // Tree parameters are added as inputs whose value is DBNull. A parameter whose type has
         // no store mapping throws before any command is returned.
         foreach (KeyValuePair<string, TypeUsage> queryParameter in commandTree.Parameters)
         {
            EntityColumn storeType = manifest.GetPrimitiveStoreType(queryParameter.Value);
            if (storeType == null)
            {
               throw EntityExceptionFactory.CreateStoreTypeNotFoundException(queryParameter.Value, SqlTypeHelper.GetPrimitiveTypeKind(queryParameter.Value));
            }
            command.Parameters.Add(manifest.CreateTypedParameter(queryParameter.Key, storeType.CreateForUsage(queryParameter.Value), ParameterMode.In, DBNull.Value));
         }
         // Parameters from the modification builder are added after the tree's own, so they follow
         // them in the collection.
         if (parameters != null)
         {
            foreach (DbParameter parameter in parameters)
            {
               command.Parameters.Add(parameter);
            }
         }

         // This runs after every branch, so markers in query, modification and procedure text all
         // become named parameters; for example !!p0!! becomes @p0.
         command.CommandText = ParameterMarker.Replace(command.CommandText, "@$1");
         return command;
      }

      /// <summary>
      /// A parameter of the store type of a column, with the provider type, size, precision and
      /// scale that type takes.
      /// </summary>
      internal static EntityParameterBase CreateParameter(string name, EntityColumn column, ParameterMode mode, object value, ServerVersionLevel version)
      {
         var parameter = new PsqlEntityParameter(name, value);
         // Out, InOut and ReturnValue map to their own directions; In and any other mode become
         // Input.
         parameter.Direction = mode == ParameterMode.Out ? ParameterDirection.Output
            : mode == ParameterMode.InOut ? ParameterDirection.InputOutput
            : mode == ParameterMode.ReturnValue ? ParameterDirection.ReturnValue
            : ParameterDirection.Input;

         int? size;
         byte? precision;
         byte? scale;
         // The second argument is true for every direction except Input.
         parameter.PsqlDbType = GetPsqlDbType(column.StoreTypeUsage, parameter.Direction != ParameterDirection.Input, version, out size, out precision, out scale);
         // A size of zero or less leaves the parameter's own size in place.
         if (size.HasValue && size.Value > 0)
         {
            parameter.Size = size.Value;
         }
         if (precision.HasValue)
         {
            parameter.Precision = precision.Value;
         }
         if (scale.HasValue)
         {
            parameter.Scale = scale.Value;
         }
         return parameter;
      }
   }
}
