using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Metadata.Edm;
using System.Data.Common;
using System.Linq;
using System.Data.SqlClient;
using System.Transactions;

namespace MiviTra.Common.Entity
{   
	/// <summary>
	/// Builds store creation and deletion scripts from store metadata
	/// </summary>
	internal abstract class ScriptGeneratorBase
	{
		#region .ctor
		/// <summary>
		/// Shared by every Build* method. Each one clears the writer's buffer first, so a returned
		/// string must be taken before the next Build* call.
		/// </summary>
		protected SqlScriptWriter Writer;
		
		protected readonly ProviderManifest Provider;

		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="provider"></param>
		internal ScriptGeneratorBase(ProviderManifest provider)
		{
			Provider = provider;
			// The writer is created after Provider is assigned. An override of CreateWriter may
			// read Provider, but it still runs before any field initialisers of the inheriting
			// class have taken effect for its constructor body.
			Writer = CreateWriter();
		}

		/// <summary>
		/// provider specific inheritor overrides
		/// </summary>
		internal abstract SqlScriptWriter CreateWriter();

		#endregion .ctor

		#region methods
		
		internal abstract void PrepareConnection(System.Data.Common.DbConnection connection);

		/// <summary>
		/// Used to retrieve creation scripts of schemas, tables and foreign keys from specified store item collection (ssdl containter)
		/// Override in inheritors for provider specific processing
		/// </summary>
		/// <param name="storeItemCollection"></param>
		/// <returns>A sequence of non-empty scripts</returns>
		internal virtual IEnumerable<string> ListStoreObjectNames(System.Data.Metadata.Edm.StoreItemCollection storeItemCollection)
		{
			// Stays null when the collection has no entity containers, so callers get null rather
			// than an empty sequence.
			System.Collections.Generic.IEnumerable<string> statements = null;

			foreach (var container in storeItemCollection.GetItems<System.Data.Metadata.Edm.EntityContainer>())
			{
				//
				// determine schemas
				//
				var schemaSets = container.BaseEntitySets
					.OfType<System.Data.Metadata.Edm.EntitySet>()
					.OrderBy(r => r.Name);
				// The HashSet removes duplicates, so each schema is emitted once even when many
				// sets share it. Its iteration order is not the sorted set order.
				var distinctSchemas = new System.Collections.Generic.HashSet<string>(schemaSets.Select(es => Writer.GetSchemaName(es)));
				// Nothing is written here. NonEmptyNameSequence calls BuildSchemaStatement only
				// during enumeration and drops empty results. With the base writer every schema
				// statement is empty.
				IEnumerable<string> schemas = new NonEmptyNameSequence<string>(distinctSchemas, BuildSchemaStatement);
				//
				// determine tables
				//
				var entitySets = container.BaseEntitySets
					.OfType<System.Data.Metadata.Edm.EntitySet>()
					.OrderBy(r => r.Name);
				// Enumerating this sequence runs AppendCreateTable, which records query-backed
				// sets in the writer's skipped list. The foreign-key sequence below consults that
				// list, so tables must be enumerated before foreign keys.
				IEnumerable<string> tables = new NonEmptyNameSequence<System.Data.Metadata.Edm.EntitySet>(entitySets, BuildCreateTableScript);
				//
				//determine foreign keys
				//
				var associationSetq = container.BaseEntitySets
					.OfType<System.Data.Metadata.Edm.AssociationSet>()
					.OrderBy(r => r.Name);
				// Concatenation keeps the order schemas, then tables, then foreign keys. A
				// constraint then references tables that already exist, and the skipped list is
				// filled before any constraint is built.
				IEnumerable<string> foreignKeysq = new NonEmptyNameSequence<System.Data.Metadata.Edm.AssociationSet>(associationSetq, BuildAddForeignKeyScript);

				if (statements == null)
				{
					statements = schemas.Concat(
						tables.Concat(foreignKeysq));
				}
				else
				{
					// Each further container's statements are appended after the earlier ones. The
					// whole chain stays lazy until the caller enumerates it.
					statements = statements.Concat(
						schemas.Concat(
							tables.Concat(foreignKeysq)));
				}
			}
			return statements;
		}

		/// <summary>
		/// This is the store object creation portion of DDL
		/// </summary>
		/// <param name="esq"></param>
		/// <returns></returns>
		internal virtual string BuildCreateTableScript(System.Data.Metadata.Edm.EntitySet esq)
		{
			var sb = Writer.ClearScriptBuffer();
			Writer.AppendCreateTable(sb, esq);
			// ToString copies the buffer, so the returned script survives the next
			// ClearScriptBuffer.
			return sb.ToString();
		}

		internal virtual string BuildDropTableScript(System.Data.Metadata.Edm.EntitySet esq)
		{
			// Query-backed sets give an empty string here, and NonEmptyNameSequence drops it.
			var sb = Writer.ClearScriptBuffer();
			//
			// drop tables that are not query backed
			//
			Writer.AppendDropTable(sb, esq);
			return sb.ToString();
		}

		internal virtual string BuildSchemaStatement(string schemaName)
		{
			var sb = Writer.ClearScriptBuffer();
			Writer.AppendSchemaIfNeeded(sb, schemaName);
			return sb.ToString();
		}

		internal virtual string BuildNameStatement(string name)
		{
			var sb = Writer.ClearScriptBuffer();
			// With the base writer TryAppendName writes nothing, so every entry of the name
			// sequence is filtered out.
			Writer.TryAppendName(sb, name);
			return sb.ToString();
		}

		internal virtual string BuildAddForeignKeyScript(System.Data.Metadata.Edm.AssociationSet associationSet)
		{
			// AppendAddForeignKey returns nothing for sets whose ends were recorded as skipped.
			// That list is filled only while tables are being created.
			var sb = Writer.ClearScriptBuffer();
			//
			//xref http://en.wikipedia.org/wiki/Foreign_key
			//
			Writer.AppendAddForeignKey(sb, associationSet);
			return sb.ToString();
		}

		internal virtual string BuildDropForeignKeyScript(System.Data.Metadata.Edm.AssociationSet associationSet)
		{
			var sb = Writer.ClearScriptBuffer();
			//
			// drop constraints
			//
			Writer.AppendDropForeignKey(sb, associationSet);
			return sb.ToString();
		}

		/// <summary>
		/// Retrieves ddl for dropping foreign keys, store tables and schema names
		/// </summary>
		/// <param name="databaseName"></param>
		/// <param name="storeItemCollection"></param>
		/// <returns></returns>
		internal virtual IEnumerable<string> GetDropScripts(string databaseName, System.Data.Metadata.Edm.StoreItemCollection storeItemCollection)
		{
			// Null when there are no containers, as in ListStoreObjectNames.
			IEnumerable<string> instructions = null;
			foreach (var container in storeItemCollection.GetItems<System.Data.Metadata.Edm.EntityContainer>())
			{
				var associationSetq = container.BaseEntitySets
				.OfType<System.Data.Metadata.Edm.AssociationSet>()
				.OrderBy(r => r.Name);
				// Drop order is the reverse of creation: constraints first, then tables, then
				// schemas. A table is not dropped while a constraint still references it.
				IEnumerable<string> foreignKeysq = new NonEmptyNameSequence<System.Data.Metadata.Edm.AssociationSet>(associationSetq, BuildDropForeignKeyScript);

				var entitySets = container.BaseEntitySets
					.OfType<System.Data.Metadata.Edm.EntitySet>()
					.OrderBy(r => r.Name);
				IEnumerable<string> tables = new NonEmptyNameSequence<System.Data.Metadata.Edm.EntitySet>(entitySets, BuildDropTableScript);

				var schemaSets = container.BaseEntitySets
					.OfType<System.Data.Metadata.Edm.EntitySet>()
					.OrderBy(r => r.Name);
				// Schema names are de-duplicated the same way as in creation, so each name
				// statement is built at most once per container.
				var distinctSchemas = new System.Collections.Generic.HashSet<string>(schemaSets.Select(es => Writer.GetSchemaName(es)));
				IEnumerable<string> names = new NonEmptyNameSequence<string>(distinctSchemas, BuildNameStatement);

				if (instructions == null)
				{
					instructions = foreignKeysq.Concat(tables.Concat(names));
				}
				else
				{
					instructions = instructions.Concat(
						foreignKeysq.Concat(tables.Concat(names)));
				}
			}
			return instructions;
		}

		/// <summary>
		/// Override in inheritors
		/// Retrieves all ddl creation commands for entity containers
		/// </summary>
		/// <param name="dbContext"></param>
		/// <param name="excludeForeignKeys"></param>
		/// <returns></returns>
		internal virtual string BuildFullScript(System.Data.Metadata.Edm.StoreItemCollection dbContext, bool excludeForeignKeys)
		{
			// Everything below appends to this one shared buffer, which is returned as a single
			// script.
			var sb = Writer.ClearScriptBuffer();
			foreach (System.Data.Metadata.Edm.EntityContainer container in dbContext.GetItems<System.Data.Metadata.Edm.EntityContainer>())
			{
				var baseEntitySets = container.BaseEntitySets
					.OfType<System.Data.Metadata.Edm.EntitySet>()
					.OrderBy(r => r.Name);

				var distinctEntitySets = new System.Collections.Generic.HashSet<string>(
					baseEntitySets.Select(r => Writer.GetSchemaName(r)));
				foreach (var item in distinctEntitySets)
				{
					// A statement terminator is written only when something was appended, so no
					// lone ";" lines appear.
					if (Writer.AppendSchemaIfNeeded(sb, item))
					{
						Writer.AppendStatementEnd(sb);
					}
				}

				//
				// create tables
				//
				var script = sb.ToString();
				script += this.BuildContainerScript(container, excludeForeignKeys);
				sb = Writer.ClearScriptBuffer();
				sb.Append(script);

				//
				//xref http://en.wikipedia.org/wiki/Foreign_key
				//
				var associationSetq = container.BaseEntitySets
					.OfType<System.Data.Metadata.Edm.AssociationSet>()
					.OrderBy(r => r.Name);

				// Constraints for sets recorded as skipped while creating tables produce nothing
				// and get no terminator.
				foreach (var item in associationSetq)
				{
					if (Writer.AppendAddForeignKey(sb, item))
						Writer.AppendStatementEnd(sb);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Retrieves table creation commands for an entity container
		/// </summary>
		/// <param name="container"></param>
		/// <param name="excludeForeignKeys"></param>
		/// <returns></returns>
		internal virtual string BuildContainerScript(System.Data.Metadata.Edm.EntityContainer container, bool excludeForeignKeys)
		{
			var sb = Writer.ClearScriptBuffer();
			// Sorted by name so the script is stable across runs for the same metadata.
			var tq = container.BaseEntitySets
				.OfType<System.Data.Metadata.Edm.EntitySet>()
				.OrderBy(r => r.Name);

			foreach (System.Data.Metadata.Edm.EntitySet item in tq)
			{
				if (Writer.AppendCreateTable(sb, item))
					Writer.AppendStatementEnd(sb);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Retrieves commands to run before the store objects are created
		/// </summary>
		/// <param name="commandName"></param>
		/// <returns></returns>
		internal virtual string GetPrerequisiteScript(string commandName)
		{
			//
			// no default implementation
			//
			return string.Empty;
		}

		/// <summary>
		/// Checks that the count of created store objects matches the store metadata.
		/// Override in inheritors
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="timeOut"></param>
		/// <param name="dbCtx"></param>
		/// <returns></returns>
		internal virtual Boolean ExecuteAndVerify(System.Data.Common.DbConnection connection, int? timeOut, System.Data.Metadata.Edm.StoreItemCollection dbCtx)
		{
			var storeObjectCountClauseSb = Writer.ClearScriptBuffer();
			// Writes the count query into the buffer and returns how many store objects the
			// metadata expects. Both come from the same traversal, so they stay consistent.
			var storeObjectsCount = Writer.AppendCountQuery(storeObjectCountClauseSb, dbCtx);

			return EntityProviderServices.RunInOpenConnection(connection, (k) =>
			{
				var command = k.CreateCommand();
				// The text is read inside the callback, after the buffer is filled. Another Build*
				// call on this generator before then would replace it.
				command.CommandText = storeObjectCountClauseSb.ToString();
				if(timeOut.HasValue)
					command.CommandTimeout = timeOut.Value;
				using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
				{
					// An empty result or any mismatch in the count counts as failure. GetInt32
					// requires the server to return the count as a 32-bit integer.
					if (reader.Read() && reader.GetInt32(0) == storeObjectsCount)
						return true;
					else
						return false;
				}
			});
		}

		internal virtual String GetDatabaseName(System.Data.Common.DbConnection connection)
		{
			return connection.Database; 
		}
		#endregion methods
	}
}
