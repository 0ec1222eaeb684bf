/*
 * Creates, checks, deletes and scripts a database for an Entity Framework provider by taking the
 * ProviderManifest for the connection's token and handing DDL generation to its
 * ScriptGeneratorBase. Each connection-level step runs through RunInOpenConnection, which opens a
 * closed connection only for that step and puts back the connection string afterwards.
 * ExecuteScripts runs a command sequence and can either ignore or rethrow failures. Subclasses can
 * change behaviour through UsesSingleCreationScript and the two Run…InConnection hooks.
 */
namespace MiviTra.Common.Entity
{
   using System;
   using System.Collections.Generic;
   using System.Data;
   using System.Data.Common;
   using System.Data.Entity;
   using System.Data.Metadata.Edm;

   internal abstract class EntityProviderServices : DbProviderServices
   {
      /// <summary>
      /// Defaults to true, so DbCreateDatabase runs one combined script unless a subclass overrides
      /// this.
      /// </summary>
      internal virtual bool UsesSingleCreationScript { get { return true; } }
      protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
      {
         ArgumentCheck.RequireNotNull(connection, "connection");
         ArgumentCheck.RequireNotNull(storeItemCollection, "storeItemCollection");

         // The cast requires GetDbProviderManifest to return this assembly's ProviderManifest; any
         // other manifest type throws InvalidCastException.
         ProviderManifest manifest = (ProviderManifest)GetDbProviderManifest(GetDbProviderManifestToken(connection));
         ScriptGeneratorBase ddlGenerator = manifest.CreateScriptGenerator();
         // When UsesSingleCreationScript is true, the whole creation script runs as one command; otherwise the
         // drop scripts run first with errors ignored, then the object scripts run with errors
         // rethrown.
         if (UsesSingleCreationScript)
         {
            // BuildFullScript gets true here but false in DbCreateDatabaseScript, so the executed
            // script and the returned text may differ.
            RunInConnection(connection, (DbConnection conn) => { CreateCommand(conn, ddlGenerator.BuildFullScript(storeItemCollection, true), commandTimeout).ExecuteNonQuery(); return true; });
         }
         else
         {
            IEnumerable<string> createDbCommands = ddlGenerator.GetDropScripts(ddlGenerator.GetDatabaseName(connection), storeItemCollection);
            // Each script group runs in its own RunInConnection call, so a connection that was
            // closed on entry is opened and closed once per group.
            RunInConnection(connection, (DbConnection conn) => { this.ExecuteScripts(conn, createDbCommands, commandTimeout, false); return true; });

            IEnumerable<string> createDbObjectsCommands = ddlGenerator.ListStoreObjectNames(storeItemCollection);
            RunInConnection(connection, (DbConnection conn) => { this.ExecuteScripts(conn, createDbObjectsCommands, commandTimeout, true); return true; });
         }
      }

      /// <summary>
      /// The timeout is set only when a value is given; otherwise the command keeps the provider's
      /// default CommandTimeout.
      /// </summary>
      private static DbCommand CreateCommand(DbConnection connection, string commandText, int? commandTimeout)
      {
         DbCommand cr = connection.CreateCommand();
         cr.CommandText = commandText;
         if (commandTimeout.HasValue)
         {
            cr.CommandTimeout = commandTimeout.Value;
         }
         return cr;
      }

      /// <summary>
      /// One DbCommand is reused, with only its text replaced for each script. With throwOnError
      /// false, a failing script is skipped and the loop goes on. With true, the first failure
      /// stops the remaining scripts and rethrows the original exception. An empty sequence runs
      /// nothing.
      /// </summary>
      protected void ExecuteScripts(DbConnection connection, IEnumerable<string> commands, int? commandTimeout, bool throwOnError)
      {
         DbCommand cr = connection.CreateCommand();
         if (commandTimeout.HasValue)
         {
            cr.CommandTimeout = commandTimeout.Value;
         }
         foreach (string i in commands)
         {
            cr.CommandText = i;
            try
            {
               cr.ExecuteNonQuery();
            }
            catch
            {
               if (throwOnError)
               {
                  throw;
               }
            }
         }
      }

      protected override string DbCreateDatabaseScript(string providerManifestToken, StoreItemCollection storeItemCollection)
      {
         ArgumentCheck.RequireNotNull(providerManifestToken, "providerManifestToken");
         ArgumentCheck.RequireNotNull(storeItemCollection, "storeItemCollection");

         ProviderManifest manifest = (ProviderManifest)GetDbProviderManifest(providerManifestToken);
         ScriptGeneratorBase ddlGenerator = manifest.CreateScriptGenerator();

         // Only returns script text; no connection is opened and no database is changed.
         return ddlGenerator.BuildFullScript(storeItemCollection, false);
      }

      protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
      {
         ArgumentCheck.RequireNotNull(connection, "connection");
         ArgumentCheck.RequireNotNull(storeItemCollection, "storeItemCollection");

         ProviderManifest manifest = (ProviderManifest)GetDbProviderManifest(GetDbProviderManifestToken(connection));
         ScriptGeneratorBase ddlGenerator = manifest.CreateScriptGenerator();
         // The existence test is left entirely to the script generator.
         return ddlGenerator.ExecuteAndVerify(connection, commandTimeout, storeItemCollection);
      }

      protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
      {
         ArgumentCheck.RequireNotNull(connection, "connection");
         ArgumentCheck.RequireNotNull(storeItemCollection, "storeItemCollection");

         ProviderManifest manifest = (ProviderManifest)GetDbProviderManifest(GetDbProviderManifestToken(connection));
         ScriptGeneratorBase ddlGenerator = manifest.CreateScriptGenerator();
         IEnumerable<string> dropDatabaseDdl = ddlGenerator.GetDropScripts(ddlGenerator.GetDatabaseName(connection), storeItemCollection);
         // The drop scripts are built before PrepareConnection runs, and PrepareConnection is
         // called outside RunDeleteInConnection.
         ddlGenerator.PrepareConnection(connection);
         // Unlike the drop step during creation, deletion passes throwOnError true, so the first
         // failing drop script aborts the delete.
         RunDeleteInConnection(connection, (DbConnection conn) => { ExecuteScripts(conn, dropDatabaseDdl, commandTimeout, true); return true; });
      }

      protected virtual bool RunInConnection(DbConnection connection, Func<DbConnection, bool> action)
      {
         return RunInOpenConnection(connection, action);
      }

      internal static bool RunInOpenConnection(DbConnection connection, Func<DbConnection, bool> action)
      {
         string cs = connection.ConnectionString;
         // Only a connection found closed is opened here and closed again; an already open
         // connection is left open for the caller.
         bool enlistInTransaction = connection.State == ConnectionState.Closed;

         if (enlistInTransaction)
         {
            connection.Open();
         }
         try
         {
            return action(connection);
         }
         finally
         {
            // The state check skips Close when the action has already closed the connection.
            if (enlistInTransaction && connection.State == ConnectionState.Open)
            {
               connection.Close();
            }
            // The action may change the connection string. Restoring it in finally hands the
            // caller back its original string, even when the action throws.
            if (connection.ConnectionString != cs)
            {
               connection.ConnectionString = cs;
            }
         }
      }

      /// <summary>
      /// A separate hook for deletion, so a subclass can treat it differently from creation; by
      /// default it behaves the same.
      /// </summary>
      protected virtual bool RunDeleteInConnection(DbConnection connection, Func<DbConnection, bool> action)
      {
         return RunInOpenConnection(connection, action);
      }

      internal static bool InvokeInConnection(DbConnection connection, Func<DbConnection, bool> action)
      {
         return RunInOpenConnection(connection, action);
      }
   }
}
