/*
 * Configures Entity Framework Code First migrations for the Caldevan provider, in a generic form
 * tied to a context type and a non-generic form whose context type is assigned later. Both look
 * for migrations in the assembly and namespace of the concrete configuration subclass and use the
 * Psql migration code generator. When a connection string named after the context type's short
 * name exists and is non-empty, a connection is built from it and the provider manifest token it
 * reports is written to the static CaldevanEntityMigrationSqlGenerator.EmptyText. Because that
 * field is shared, the most recent configuration to run this lookup decides the value the SQL
 * generator sees.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Configuration;
using Caldevan.Data.SqlClient;
using Caldevan.Data.SqlClient.Entity;

namespace Caldevan.Data.SqlClient.Entity.Migrations
{
    public class CaldevanDbMigrationsConfiguration<TContext> : DbMigrationsConfiguration<TContext> where TContext : DbContext
    {
        public CaldevanDbMigrationsConfiguration() : base()
        {
            if (ConfigurationManager.ConnectionStrings[typeof(TContext).Name] != null)
            {
                string connectionString = ConfigurationManager.ConnectionStrings[typeof(TContext).Name].ConnectionString;
                if (connectionString.Length > 0)
                {
                    using (PsqlConnection connection = new PsqlConnection(connectionString))
                    {
                        // The connection is disposed as soon as the token is read; it exists only
                        // so the provider services can report which manifest token applies.
                        CaldevanEntityMigrationSqlGenerator.EmptyText = System.Data.Common.DbProviderServices.GetProviderServices(connection).GetProviderManifestToken(connection);
                    }
                }
            }

            ContextType = typeof(TContext);
            
            // Find migrations in the same namespace as this configuration
            MigrationsAssembly = GetType().Assembly;
            MigrationsNamespace = GetType().Namespace;

            // Use the Caldevan migration code generator
            CodeGenerator = new SqlGen.PsqlMigrationCodeGenerator();

            AutomaticMigrationsEnabled = base.AutomaticMigrationsEnabled;
            CommandTimeout = base.CommandTimeout;
        }

        protected override void Seed(TContext context) 
        {
        }
    }

    public class CaldevanDbMigrationsConfiguration : DbMigrationsConfiguration
    {
        private Type contextType;
        /// <summary>
        /// Hides the base ContextType rather than overriding it, so an assignment made through a
        /// DbMigrationsConfiguration reference skips the manifest token lookup below.
        /// </summary>
        public Type ContextType 
        {
            get { return contextType; }
            set
            {
                contextType = value;
                base.ContextType = value;
                if (ConfigurationManager.ConnectionStrings[contextType.Name] != null)
                {
                    string connectionString = ConfigurationManager.ConnectionStrings[contextType.Name].ConnectionString;
                    if (connectionString.Length > 0)
                    {
                        using (PsqlConnection connection = new PsqlConnection(connectionString))
                        {
                            CaldevanEntityMigrationSqlGenerator.EmptyText = System.Data.Common.DbProviderServices.GetProviderServices(connection).GetProviderManifestToken(connection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the generic form, this sets no context type and reads no manifest token; the
        /// token lookup runs only once ContextType is assigned on this type.
        /// </summary>
        public CaldevanDbMigrationsConfiguration() : base()
        { 
            // Find migrations in the same namespace as this configuration
            MigrationsAssembly = GetType().Assembly;
            MigrationsNamespace = GetType().Namespace;

            // Use the Caldevan migration code generator
            CodeGenerator = new SqlGen.PsqlMigrationCodeGenerator();

            AutomaticMigrationDataLossAllowed = base.AutomaticMigrationDataLossAllowed;
            AutomaticMigrationsEnabled = base.AutomaticMigrationsEnabled;
            CommandTimeout = base.CommandTimeout;
        }
    }
}
