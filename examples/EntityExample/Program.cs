// Example of using the provider under the framework's own Entity Framework (System.Data.Entity): queries, First,
// Take and DatabaseExists (23), insert/update/delete through SaveChanges (24), the database script and the
// migrations SQL generator (25). The provider is registered in App.config.
// Usage: EntityExample.exe [host] [port]  (default localhost 1583)
using System;
using System.Collections.Generic;
using System.Data.EntityClient;
using System.Data.Entity.Migrations.Model;
using System.Data.Mapping;
using System.Data.Metadata.Edm;
using System.Data.Objects;
using System.IO;
using System.Linq;
using System.Xml;
using Caldevan.Data.SqlClient;
using Caldevan.Data.SqlClient.Entity.Migrations;
using ColumnKind = System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind;

// The entity type of the model below (matched to the model's Billing by name). The provider reads
// DECIMAL(n,0) columns such as Registrar_ID as BIGINT (Int64).
public class Billing
{
    /// <summary>
    /// Student_ID and Transaction_Number form the composite key and are Nullable='false' in Csdl,
    /// so they are plain value types. Every other property has no Nullable attribute in the model,
    /// which leaves it nullable there, so it is nullable here as well.
    /// </summary>
    public int Student_ID { get; set; }
    public short Transaction_Number { get; set; }
    public DateTime? Log { get; set; }
    public decimal? Amount_Owed { get; set; }
    public decimal? Amount_Paid { get; set; }
    public long? Registrar_ID { get; set; }
    /// <summary>
    /// A string covers the model's non-Unicode, variable-length String of at most 300 characters
    /// (varchar(300) in Ssdl). Nothing here enforces that length.
    /// </summary>
    public string Comments { get; set; }
}

static class Program
{
    /// <summary>
    /// This is the conceptual model. Its container name DemoEntities and its entity set Billing
    /// must match the CdmEntityContainer and EntitySetMapping names in Msl. Each Property name must
    /// equal a property of the Billing class.
    /// </summary>
    const string Csdl = @"<Schema Namespace='DemoModel' Alias='Self' xmlns='http://schemas.microsoft.com/ado/2008/09/edm'>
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
    /// This is the store model. The Provider attribute is the invariant name Entity Framework uses
    /// to find the provider's services. The ProviderManifestToken 'Psql12' is the same token later
    /// passed to the migrations generator. Its store types (integer, smallint, bigint, varchar) are
    /// the provider's names for the column types.
    /// </summary>
    const string Ssdl = @"<Schema Namespace='DemoModel.Store' Alias='Self' Provider='Caldevan.Data.SqlClient' ProviderManifestToken='Psql12' xmlns='http://schemas.microsoft.com/ado/2009/02/edm/ssdl'>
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
    /// The mapping joins the store container DemoStore to the conceptual DemoEntities and maps each
    /// property to the column of the same name. A name that is missing on either side makes the
    /// StorageMappingItemCollection in Connect fail to build.
    /// </summary>
    const string Msl = @"<Mapping Space='C-S' xmlns='http://schemas.microsoft.com/ado/2008/09/mapping/cs'>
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

    static int Main(string[] args)
    {
        // Missing arguments fall back to localhost and 1583. A non-numeric port makes int.Parse
        // throw here, before the try block, so that error is not turned into exit code 1.
        string host = args.Length > 0 ? args[0] : "localhost";
        int port = args.Length > 1 ? int.Parse(args[1]) : 1583;

        // Mono's System.Data.Entity.dll lacks its embedded schema files (csdl/ssdl/msl/manifest XSDs);
        // EntityFramework.dll (6.x) carries the same files under the same names.
        var schemaFiles = typeof(System.Data.Entity.DbContext).Assembly;
        // The handler answers only for resource names that EntityFramework.dll really contains.
        // For any other name it returns null, so the usual missing-resource failure still happens.
        AppDomain.CurrentDomain.ResourceResolve += (s, e) => schemaFiles.GetManifestResourceInfo(e.Name) != null ? schemaFiles : null;

        try
        {
            // The context owns the EntityConnection built by Connect, and disposing the context at
            // the end of the block also closes that connection.
            using (var context = new ObjectContext(Connect($"Host={host};Port={port};Database=DEMODATA;")))
            {
                // CreateObjectSet<Billing> without a name finds the one entity set of type Billing
                // in DemoEntities. It only works because the container has exactly one such set.
                var billing = context.CreateObjectSet<Billing>();

                // 23. a query becomes SQL through the provider's generator
                var query = billing.Where(b => b.Amount_Owed > 1000m).OrderBy(b => b.Student_ID);
                // ToTraceString shows the SQL the provider generates without running it. The cast
                // works because LINQ operators on an ObjectSet return ObjectQuery<Billing>
                // instances at run time.
                Console.WriteLine("Query: " + ((ObjectQuery)query).ToTraceString());
                // The query is sent to the server only here, when it is enumerated.
                foreach (var b in query)
                    Console.WriteLine($"  {b.Student_ID} {b.Transaction_Number} {b.Amount_Owed,8} {b.Comments}");
                // First throws InvalidOperationException on an empty table. The outer catch then
                // prints it and returns 1.
                var first = billing.OrderBy(b => b.Student_ID).First();
                Console.WriteLine($"First: {first.Student_ID} {first.Transaction_Number} {first.Comments}");
                // ToList runs the Take(2) query on the server, and the Select after it formats the
                // two rows in memory.
                Console.WriteLine("Take(2): " + string.Join(", ", billing.OrderBy(b => b.Student_ID).Take(2).ToList().Select(b => $"{b.Student_ID} {b.Transaction_Number}")));
                Console.WriteLine($"DatabaseExists: {context.DatabaseExists()}");

                // 24. insert, update, delete through SaveChanges (the provider's modification commands)
                var row = new Billing { Student_ID = 999, Transaction_Number = 1, Amount_Owed = 10.25m, Comments = "from EF" };
                // AddObject only marks the row as Added. No SQL is sent until SaveChanges.
                billing.AddObject(row);
                // SaveChanges returns the number of state entries written, 1 here. If a row with
                // key 999/1 is already in the table, for example after an earlier run stopped
                // midway, the insert fails and the program ends through the catch.
                Console.WriteLine($"Insert: {context.SaveChanges()} row(s)");
                // Billing raises no change notifications. The edit is found because SaveChanges
                // compares tracked snapshots before saving, which its default options do.
                row.Comments = "updated";
                // Indexing [0] assumes the fresh query finds the row just saved. An empty result
                // would throw ArgumentOutOfRangeException.
                Console.WriteLine($"Update: {context.SaveChanges()} row(s), now '{billing.Where(b => b.Student_ID == 999).Select(b => b.Comments).ToList()[0]}'");
                billing.DeleteObject(row);
                // Count with a predicate becomes a server-side count. After the delete it should
                // be 0.
                Console.WriteLine($"Delete: {context.SaveChanges()} row(s), left {billing.Count(b => b.Student_ID == 999)}");

                // 25. the database script for the model
                Console.WriteLine("CreateDatabaseScript:");
                // The provider produces this DDL from the store model. It is only printed and
                // never executed.
                Console.WriteLine(context.CreateDatabaseScript());
            }

            // 25. the migrations SQL generator
            var students = new CreateTableOperation("dbo.Students");
            // Id is NOT NULL and becomes the primary key below. Name is a nullable string limited
            // to 50 characters.
            students.Columns.Add(new ColumnModel(ColumnKind.Int32) { Name = "Id", IsNullable = false });
            students.Columns.Add(new ColumnModel(ColumnKind.String) { Name = "Name", MaxLength = 50 });
            students.PrimaryKey = new AddPrimaryKeyOperation { Columns = { "Id" } };
            // The order matters. The add and drop column steps need the table, and the last drop
            // puts the database back as it was, so the example can be run again.
            var operations = new List<MigrationOperation>
            {
                students,
                new AddColumnOperation("dbo.Students", new ColumnModel(ColumnKind.Decimal) { Name = "Fee", Precision = 7, Scale = 2 }),
                new DropColumnOperation("dbo.Students", "Fee"),
                new DropTableOperation("dbo.Students"),
            };
            Console.WriteLine("Migrations (each statement run on the server):");
            // A plain provider connection is used because the generated statements are raw SQL and
            // bypass the entity model.
            using (var connection = new PsqlConnection($"Host={host};Port={port};Database=DEMODATA;"))
            {
                connection.Open();
                // Generate turns each operation into one or more statements. The token must be one
                // the provider recognises; here it is the same 'Psql12' as in Ssdl.
                foreach (var statement in new CaldevanEntityMigrationSqlGenerator().Generate(operations, "Psql12"))
                {
                    // Newlines are flattened only for the printed copy. The SQL that is executed
                    // keeps them.
                    Console.WriteLine("  " + statement.Sql.Replace(Environment.NewLine, " "));
                    // Statements run one by one outside any transaction. If one fails, for example
                    // because dbo.Students already exists, the earlier ones stay applied and the
                    // catch returns 1.
                    new PsqlCommand(statement.Sql, connection).ExecuteNonQuery();
                }
            }
            return 0;
        }
        catch (Exception e)
        {
            // Printing the whole exception shows its type, inner exceptions and stack. Any failure
            // in the block gives exit code 1 and success gives 0.
            Console.WriteLine("Error: " + e);
            return 1;
        }
    }

    // An EntityConnection over the model above and a provider connection.
    static EntityConnection Connect(string connectionString)
    {
        // Order of registration matters. The conceptual and store collections must exist before
        // the mapping collection, which is built from both.
        var workspace = new MetadataWorkspace();
        var edm = new EdmItemCollection(new[] { Xml(Csdl) });
        var store = new StoreItemCollection(new[] { Xml(Ssdl) });
        workspace.RegisterItemCollection(edm);
        workspace.RegisterItemCollection(store);
        workspace.RegisterItemCollection(new StorageMappingItemCollection(edm, store, new[] { Xml(Msl) }));
        // An ObjectItemCollection is registered so that CLR types such as Billing can be loaded
        // and matched to the model's entity types by name.
        workspace.RegisterItemCollection(new ObjectItemCollection());
        // The provider connection is handed over unopened. The context opens it when a query or
        // SaveChanges needs it.
        return new EntityConnection(workspace, new PsqlConnection(connectionString));
    }

    /// <summary>
    /// Each call makes a new reader because a reader is read forward once by the item collection
    /// that consumes it.
    /// </summary>
    static XmlReader Xml(string text) => XmlReader.Create(new StringReader(text));
}
