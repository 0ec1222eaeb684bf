/*
 * Exercises the provider's Entity Framework support in two ways. An ObjectContext built by hand
 * from three inline model documents runs LINQ queries and SaveChanges against the DEMODATA
 * database of the shared test server. The migration SQL generator is called directly on operation
 * objects, and its output is either run against ENTITYDB or compared as text. Context assembles a
 * metadata workspace for each test and wraps a PsqlConnection in an EntityConnection. Sql turns
 * migration operations into statement strings for the 'Psql12' manifest token. The static
 * constructor installs a resource resolver before any schema is loaded.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations.Model;
using System.Data.EntityClient;
using System.Data.Mapping;
using System.Data.Metadata.Edm;
using System.Data.Objects;
using System.IO;
using System.Linq;
using System.Xml;
using Caldevan.Data.SqlClient;
using Caldevan.Data.SqlClient.Entity.Migrations;
using Xunit;
using ColumnKind = System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind;

namespace BackEnd.Tests
{
    /// <summary>The entity type of the model below (matched to the model's Billing by name).</summary>
    public class Billing
    {
        /// <summary>
        /// Student_ID and Transaction_Number form the composite key in both the conceptual and the
        /// store model, so a row is identified only by the pair.
        /// </summary>
        public int Student_ID { get; set; }
        public short Transaction_Number { get; set; }
        public DateTime? Log { get; set; }
        /// <summary>
        /// Both amount columns are decimal(7,2) in the models, so a value must fit five integer
        /// digits and two decimals, at most 99999.99.
        /// </summary>
        public decimal? Amount_Owed { get; set; }
        public decimal? Amount_Paid { get; set; }
        public long? Registrar_ID { get; set; }   // the provider reads DECIMAL(n,0) as BIGINT
        public string Comments { get; set; }
    }

    /// <summary>
    /// The provider's Entity Framework services through the framework's own Entity Framework (System.Data.Entity) on the provider,
    /// against the stand-in server. The provider is registered in the test project's App.config.
    /// </summary>
    [Collection("server")]
    public class EntityTests
    {
        /// <summary>
        /// Each Property here needs a member of the same name and a compatible type on the Billing
        /// class. Nullable='false' on the key pair matches the non-nullable int and short there.
        /// </summary>
        private const string Csdl = @"<Schema Namespace='DemoModel' Alias='Self' xmlns='http://schemas.microsoft.com/ado/2008/09/edm'>
  <EntityContainer Name='DemoEntities'><EntitySet Name='Billing' EntityType='DemoModel.Billing' /></EntityContainer>
  <EntityType Name='Billing'>
    <Key><PropertyRef Name='Student_ID' /><PropertyRef Name='Transaction_Number' /></Key>
    <Property Name='Student_ID' Type='Int32' Nullable='false' />
    <Property Name='Transaction_Number' Type='Int16' Nullable='false' />
    <Property Name='Log' Type='DateTime' />
    <Property Name='Amount_Owed' Type='Decimal' Precision='7' Scale='2' />
    <Property Name='Amount_Paid' Type='Decimal' Precision='7' Scale='2' />
    <Property Name='Registrar_ID' Type='Int64' />
    <Property Name='Comments' Type='String' MaxLength='300' Unicode='false' FixedLength='false' />
  </EntityType>
</Schema>";

        /// <summary>
        /// Provider and ProviderManifestToken select the provider's services and its 'Psql12'
        /// manifest, the same token that Sql passes to the migration generator. Store type names
        /// such as integer, smallint and varchar must be ones that manifest knows.
        /// </summary>
        private const string Ssdl = @"<Schema Namespace='DemoModel.Store' Alias='Self' Provider='Caldevan.Data.SqlClient' ProviderManifestToken='Psql12' xmlns='http://schemas.microsoft.com/ado/2009/02/edm/ssdl'>
  <EntityContainer Name='DemoStore'><EntitySet Name='Billing' EntityType='DemoModel.Store.Billing' /></EntityContainer>
  <EntityType Name='Billing'>
    <Key><PropertyRef Name='Student_ID' /><PropertyRef Name='Transaction_Number' /></Key>
    <Property Name='Student_ID' Type='integer' Nullable='false' />
    <Property Name='Transaction_Number' Type='smallint' Nullable='false' />
    <Property Name='Log' Type='datetime' />
    <Property Name='Amount_Owed' Type='decimal' Precision='7' Scale='2' />
    <Property Name='Amount_Paid' Type='decimal' Precision='7' Scale='2' />
    <Property Name='Registrar_ID' Type='bigint' />
    <Property Name='Comments' Type='varchar' MaxLength='300' />
  </EntityType>
</Schema>";

        /// <summary>
        /// Maps each conceptual property to the store column of the same name.
        /// StorageEntityContainer and CdmEntityContainer must equal DemoStore and DemoEntities from
        /// the two schemas for the mapping collection to accept it.
        /// </summary>
        private const string Msl = @"<Mapping Space='C-S' xmlns='http://schemas.microsoft.com/ado/2008/09/mapping/cs'>
  <EntityContainerMapping StorageEntityContainer='DemoStore' CdmEntityContainer='DemoEntities'>
    <EntitySetMapping Name='Billing'><EntityTypeMapping TypeName='DemoModel.Billing'><MappingFragment StoreEntitySet='Billing'>
      <ScalarProperty Name='Student_ID' ColumnName='Student_ID' />
      <ScalarProperty Name='Transaction_Number' ColumnName='Transaction_Number' />
      <ScalarProperty Name='Log' ColumnName='Log' />
      <ScalarProperty Name='Amount_Owed' ColumnName='Amount_Owed' />
      <ScalarProperty Name='Amount_Paid' ColumnName='Amount_Paid' />
      <ScalarProperty Name='Registrar_ID' ColumnName='Registrar_ID' />
      <ScalarProperty Name='Comments' ColumnName='Comments' />
    </MappingFragment></EntityTypeMapping></EntitySetMapping>
  </EntityContainerMapping>
</Mapping>";

        /// <summary>
        /// Server fixture shared by every test in the "server" collection; it supplies connection
        /// strings per database name.
        /// </summary>
        private readonly StandInServer _server;

        /// <summary>
        /// Runs once, before the first EntityTests instance and so before any Context call loads
        /// the schemas.
        /// </summary>
        static EntityTests()
        {
            // Mono's System.Data.Entity.dll lacks its embedded schema files; EntityFramework.dll carries the same ones.
            var schemaFiles = typeof(System.Data.Entity.DbContext).Assembly;
            // For a requested manifest resource, returns the EntityFramework assembly when that
            // assembly has a resource of that name, and null otherwise so resolution continues as
            // if unhandled.
            AppDomain.CurrentDomain.ResourceResolve += (s, e) => schemaFiles.GetManifestResourceInfo(e.Name) != null ? schemaFiles : null;
        }

        public EntityTests(StandInServer server) { _server = server; }

        /// <summary>
        /// Builds a new workspace on every call, so no metadata is shared between tests. The
        /// mapping collection is built from the edm and store collections already created, which
        /// fixes the order of the steps. The empty ObjectItemCollection lets
        /// CreateObjectSet&lt;Billing&gt; load the CLR type on first use.
        /// </summary>
        private ObjectContext Context()
        {
            var workspace = new MetadataWorkspace();
            var edm = new EdmItemCollection(new[] { Xml(Csdl) });
            var store = new StoreItemCollection(new[] { Xml(Ssdl) });
            workspace.RegisterItemCollection(edm);
            workspace.RegisterItemCollection(store);
            workspace.RegisterItemCollection(new StorageMappingItemCollection(edm, store, new[] { Xml(Msl) }));
            workspace.RegisterItemCollection(new ObjectItemCollection());
            return new ObjectContext(new EntityConnection(workspace, new PsqlConnection(_server.ConnectionString("DEMODATA"))));
        }

        /// <summary>
        /// Each call returns a new reader over the text, because every item collection reads
        /// through the reader it is given.
        /// </summary>
        private static XmlReader Xml(string text) => XmlReader.Create(new StringReader(text));

        /// <summary>
        /// Generate runs as soon as Sql is called; only the projection of each statement to its Sql
        /// text is deferred until enumeration.
        /// </summary>
        private static IEnumerable<string> Sql(params MigrationOperation[] operations) =>
            new CaldevanEntityMigrationSqlGenerator().Generate(operations, "Psql12").Select(s => s.Sql);

        [Fact]
        public void QueryBecomesProviderSqlAndReturnsRows()
        {
            using (var context = Context())
            {
                // The query is only composed here; nothing is sent until ToTraceString or
                // enumeration.
                var query = context.CreateObjectSet<Billing>().Where(b => b.Amount_Owed > 1000m).OrderBy(b => b.Student_ID);
                // ToTraceString gives the generated SQL without running it; the check pins the
                // quoted table name and the Extent1 alias.
                Assert.Contains("FROM \"Billing\" AS \"Extent1\"", ((ObjectQuery)query).ToTraceString());
                // Expects the DEMODATA rows with Amount_Owed over 1000 in ascending Student_ID
                // order.
                Assert.Equal(new[] { 100062607, 100101100, 100119924 }, query.Select(b => b.Student_ID).ToArray());
                Assert.Equal(100062607, query.First().Student_ID);   // SELECT TOP 1 in a subquery
            }
        }

        [Fact]
        public void SaveChangesInsertsUpdatesAndDeletes()
        {
            using (var context = Context())
            {
                var billing = context.CreateObjectSet<Billing>();
                // The row is deleted again at the end, so DEMODATA ends as it began when every
                // step succeeds.
                var row = new Billing { Student_ID = 424242, Transaction_Number = 1, Amount_Owed = 10.25m, Comments = "from EF" };
                billing.AddObject(row);
                // SaveChanges returns the number of entries written, one INSERT here.
                Assert.Equal(1, context.SaveChanges());
                row.Comments = "updated";
                // The context tracks the added object, so changing a property is enough for this
                // SaveChanges to write one UPDATE.
                Assert.Equal(1, context.SaveChanges());
                Assert.Equal(new[] { "updated" }, billing.Where(b => b.Student_ID == 424242).Select(b => b.Comments).ToArray());
                billing.DeleteObject(row);
                Assert.Equal(1, context.SaveChanges());
                // Count runs a fresh query, showing the DELETE reached the table rather than only
                // the context.
                Assert.Equal(0, billing.Count(b => b.Student_ID == 424242));
            }
        }

        [Fact]
        public void DatabaseScriptAndMigrationsSqlAreGenerated()
        {
            using (var context = Context())
            {
                // CreateDatabaseScript writes DDL from the store model, where Registrar_ID is
                // declared bigint.
                Assert.Contains("\"Registrar_ID\" bigint,", context.CreateDatabaseScript());
                Assert.True(context.DatabaseExists());   // counts the model's tables and columns in DBO.FSQLTABLES/FSQLCOLUMNS
            }

            // Create, alter and drop run in that order on one connection, so the table exists only
            // inside the using block below.
            var create = new CreateTableOperation("dbo.EntityMigrated");
            create.Columns.Add(new ColumnModel(ColumnKind.Int32) { Name = "Id", IsNullable = false });
            create.PrimaryKey = new AddPrimaryKeyOperation { Columns = { "Id" } };
            var add = new AddColumnOperation("dbo.EntityMigrated", new ColumnModel(ColumnKind.Decimal) { Name = "Fee", Precision = 7, Scale = 2 });
            using (var connection = new PsqlConnection(_server.ConnectionString("ENTITYDB")))
            {
                connection.Open();
                // Each generated statement is executed as its own command.
                foreach (string sql in Sql(create, add, new DropTableOperation("dbo.EntityMigrated")))
                    new PsqlCommand(sql, connection).ExecuteNonQuery();
            }
            // For the add alone, the 'dbo.' prefix is dropped, names are double-quoted, and
            // precision 7 with scale 2 gives decimal(7,2).
            Assert.Equal("ALTER TABLE \"EntityMigrated\" ADD \"Fee\" decimal(7,2)", Sql(add).Single());
        }

        [Theory]   // string key columns are capped: 126 when fixed-length, else 254
        [InlineData(false, 400, "nvarchar(254)")]
        [InlineData(true, 200, "nchar(126)")]
        [InlineData(false, 100, "nvarchar(100)")]
        public void MigrationsCapStringKeyLength(bool fixedLength, int length, string expected)
        {
            // Code is the primary key, so the cap applies. For example, MaxLength 400 without
            // fixed length becomes nvarchar(254), 200 with fixed length becomes nchar(126), and
            // 100 stays 100.
            var create = new CreateTableOperation("dbo.Keyed");
            create.Columns.Add(new ColumnModel(ColumnKind.String) { Name = "Code", MaxLength = length, IsFixedLength = fixedLength, IsNullable = false });
            create.PrimaryKey = new AddPrimaryKeyOperation { Columns = { "Code" } };
            Assert.Contains("\"Code\" " + expected + " NOT NULL", Sql(create).Single());
        }

        [Fact]
        public void MigrationsRefuseMoveTable()
        {
            // Generation and the ToList enumeration both run inside the lambda, so Assert.Throws
            // catches the NotSupportedException wherever in that chain it is thrown.
            Assert.Throws<NotSupportedException>(() => Sql(new MoveTableOperation("dbo.A", "other")).ToList());
        }

        [Fact]   // decimal mappings that differ only in precision are two mappings
        public void StoreMappingsDifferingInPrecisionBothKept()
        {
            // The two elements share the store type name and primitive kind and differ only in
            // precision range, 1–18 against 19–38. A count of 2 shows the collection does not
            // treat them as one.
            var mappings = new MiviTra.Common.StoreEdmMappingCollection();
            mappings.Add(new MiviTra.Common.StoreEdmMappingElement { StoreTypeName = "decimal", PrimitiveTypeKind = PrimitiveTypeKind.Decimal, MinimumPrecision = 1, MaximumPrecision = 18 });
            mappings.Add(new MiviTra.Common.StoreEdmMappingElement { StoreTypeName = "decimal", PrimitiveTypeKind = PrimitiveTypeKind.Decimal, MinimumPrecision = 19, MaximumPrecision = 38 });
            Assert.Equal(2, mappings.Count);
        }
    }
}
