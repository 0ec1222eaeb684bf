// Stand-in: the history operations of the pre-6 EntityFramework migrations package
// (InsertHistoryOperation, DeleteHistoryOperation), which EntityFramework 6 no longer has.
// Only the members the migrations SQL generator uses, on EntityFramework 6's MigrationOperation.
namespace System.Data.Entity.Migrations.Model
{
    /// <summary>Adds the row of an applied migration to the migrations history table.</summary>
    public class InsertHistoryOperation : MigrationOperation
    {
        public InsertHistoryOperation(string table, string migrationId, byte[] model, string productVersion, object anonymousArguments = null)
            : base(anonymousArguments)
        {
            Table = table;
            MigrationId = migrationId;
            Model = model;
            ProductVersion = productVersion;
        }

        public string Table { get; private set; }
        public string MigrationId { get; private set; }
        public byte[] Model { get; private set; }
        public string ProductVersion { get; private set; }

        public override bool IsDestructiveChange { get { return false; } }
    }

    /// <summary>Removes the row of a reverted migration from the migrations history table.</summary>
    public class DeleteHistoryOperation : MigrationOperation
    {
        public DeleteHistoryOperation(string table, string migrationId, object anonymousArguments = null)
            : base(anonymousArguments)
        {
            Table = table;
            MigrationId = migrationId;
        }

        public string Table { get; private set; }
        public string MigrationId { get; private set; }

        public override bool IsDestructiveChange { get { return true; } }
    }
}
