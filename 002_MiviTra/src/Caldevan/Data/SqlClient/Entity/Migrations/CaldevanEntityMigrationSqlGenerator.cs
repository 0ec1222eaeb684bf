using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data.Entity.Migrations.Sql;
using System.Data.Entity.Migrations.Model;
using System.Data.Spatial;
using System.Data.Entity.Migrations.Utilities;
using System.Data.Entity.Migrations.Builders;
using System.Data.Entity.Design.PluralizationServices;
using System.Data.Common.CommandTrees;
using System.Threading;
using MiviTra.Common.Entity;
using Caldevan.Data.SqlClient.Entity.Migrations;

namespace Caldevan.Data.SqlClient.Entity.Migrations
{
    public sealed partial class CaldevanEntityMigrationSqlGenerator : MigrationSqlGenerator
    {
        internal ProviderManifest ProviderManifest;
        private List<MigrationStatement> statements;
        internal static string EmptyText = string.Empty;
        public CaldevanEntityMigrationSqlGenerator()
            : base()
        {
        }

        /// <summary>
        /// Creates a new DbConnection object for this provider.
        /// </summary>
        /// <returns>A new DbConnection object for this provider.</returns>
        protected DbConnection CreateConnection()
        {
            return new PsqlConnection();
        }

        /// <summary>
        /// Generates SQL statemnets that will be executed against the database by the Migrations API.
        /// </summary>
        /// <param name="migrationOperations">Operations to be performed.</param>
        /// <param name="providerManifestToken">The provider manifest for the target provider.</param>
        /// <returns>Set of SQL statements to be performed</returns>
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            // The list is replaced on every call, so statements never carry over between runs.
            this.statements = new List<MigrationStatement>();
            // The connection only serves to reach the provider services and is disposed before any
            // SQL is built. No database is contacted while statements are generated.
            using (DbConnection connection = CreateConnection())
            {
                this.ProviderManifest = (ProviderManifest)DbProviderServices.GetProviderServices(connection).GetProviderManifest(providerManifestToken);
            }
            // Dynamic dispatch picks the Generate overload that matches each operation's runtime
            // type. Statements are appended in the same order as the operations, so a table is
            // created before any key that refers to it.
            migrationOperations.ForEach<dynamic>(o => Generate(o));
            return statements;
        }

        /// <summary>
        /// Add SQL statement. Registered statements will then be executed as part of Migration Run Method execution.
        /// </summary>
        /// <param name="writer">SQL commands as IndentedTextWriter</param>
        protected void Statement(IndentedTextWriter writer)
        {
            // The writer always wraps a StringWriter from Writer(), so its text is the whole
            // statement built so far.
            Statement(writer.InnerWriter.ToString());
        }

        /// <summary>
        /// Add SQL string. SQL string will then be added to the list of all statements to be executed as part of Migration Run Method execution.
        /// </summary>
        /// <param name="sql">SQL commmand</param>
        protected void Statement(string sql, bool suppressTransaction = false)
        {
            // SuppressTransaction defaults to false, so statements run inside the migration
            // transaction unless a caller says otherwise.
            var statement = new MigrationStatement();
            statement.Sql = sql;
            statement.SuppressTransaction = suppressTransaction;

            statements.Add(statement);
        }

        /// <summary>
        /// Create IndentedTextWriter
        /// </summary>
        /// <returns>IndentedTextWriter</returns>
        protected static IndentedTextWriter Writer()
        {
            return new IndentedTextWriter(new StringWriter());
        }

        #region migration operations

        /// <summary>
        /// Generate SQL for a CreateTableOperation. Used when a new table needing to be created.
        /// </summary>
        /// <param name="createTableOperation">CreationTableOperation object.</param>
        protected void Generate(CreateTableOperation createTableOperation)
        {
            using (var writer = Writer())
            {
                writer.WriteLine("CREATE TABLE " + Name(createTableOperation.Name) + " (");
                writer.Indent++;
                // A table with no columns still produces its parentheses and, if present, the key
                // constraint.
                int numberOfColumns = createTableOperation.Columns.Count();

                for (int i = 0; i < numberOfColumns; i++)
                {
                    ColumnModel columnModel = createTableOperation.Columns[i];

                    // Primary-key string columns get their length capped: 126 for fixed-length and
                    // 254 otherwise. A nvarchar(400) key column becomes 254. This writes back into
                    // the operation's own ColumnModel, so later users of that object see the
                    // capped length.
                    if (createTableOperation.PrimaryKey != null
                        && createTableOperation.PrimaryKey.Columns.Where(item => item.Contains(columnModel.Name)).Count() > 0
                        && columnModel.Type.ToString().ToLower() == "string")
                    {
                        int? maxLength = columnModel.MaxLength;
                        bool isFixedLength;
                        SqlTypeHelper.TryGetIsFixedLength(EdmTypeUsage(columnModel), out isFixedLength);

                        if (isFixedLength && maxLength > 126)
                        {
                            columnModel.MaxLength = 126;
                        }
                        else if (maxLength > 254)
                        {
                            columnModel.MaxLength = 254;
                        }
                    }

                    Generate(columnModel, writer);
                    // Identity columns never receive NOT NULL here. A null IsNullable also leaves
                    // nullability to the server default.
                    if (!columnModel.IsIdentity)
                    {
                        if (columnModel.IsNullable != null && !((bool)columnModel.IsNullable))
                        {
                            writer.Write(" NOT NULL");
                        }
                    }
                    if (i < numberOfColumns - 1)
                    {
                        writer.WriteLine(",");
                    }
                }

                // The comma is written before the constraint because the column loop leaves no
                // trailing comma after the last column.
                if (createTableOperation.PrimaryKey != null)
                {
                    writer.WriteLine(",");
                    writer.Write("CONSTRAINT ");
                    // The key name loses any "dbo." text and is then quoted, which includes the
                    // 20-character abbreviation.
                    writer.Write(Quote(createTableOperation.PrimaryKey.Name.Replace("dbo.", "")));
                    writer.Write(" PRIMARY KEY (");

                    // Key columns are listed in operation order, which sets the column order of
                    // the key.
                    int i = 0;
                    foreach (string str in createTableOperation.PrimaryKey.Columns)
                    {
                        if (i != 0)
                        {
                            writer.Write(", ");
                        }
                        writer.Write(Name(str));
                        i++;
                    }
                    writer.WriteLine(")");
                }
                else
                {
                    writer.WriteLine();
                }
                writer.Indent--;
                writer.Write(")");
                Statement(writer);
            }
        }

        /// <summary>
        /// Generate SQL for AddForeignKeyOperation. Used when a foreign key needs to be added.
        /// </summary>
        /// <param name="addForeignKeyOperation">AddForeignKeyOperation object.</param>
        protected void Generate(AddForeignKeyOperation addForeignKeyOperation)
        {
            PluralizationService pluralizationService = PluralizationService.CreateService(Thread.CurrentThread.CurrentCulture);
            using (var writer = Writer())
            {
                writer.Write("ALTER TABLE ");
                writer.Write(Name(addForeignKeyOperation.DependentTable));
                writer.Write(" ADD CONSTRAINT ");
                // The constraint name is derived, not taken from the operation. "dbo.Orders"
                // referencing "dbo.Customers" gives "Order_Customer". The drop path rebuilds the
                // same name, so the two must stay in step. Singularization follows the current
                // thread culture, so the same model could yield a different name under another
                // culture.
                writer.Write(Quote(pluralizationService.Singularize(GetTableName(addForeignKeyOperation.DependentTable)) + "_" + pluralizationService.Singularize(GetTableName(addForeignKeyOperation.PrincipalTable))));
                writer.Write(" FOREIGN KEY (");

                int i = 0;
                foreach (string str in addForeignKeyOperation.DependentColumns)
                {
                    if (i != 0)
                    {
                        writer.Write(", ");
                    }
                    writer.Write(Name(str));
                    i++;
                }

                writer.Write(") REFERENCES ");
                writer.Write(Name(addForeignKeyOperation.PrincipalTable));
                writer.Write(" (");

                i = 0;
                foreach (string str in addForeignKeyOperation.PrincipalColumns)
                {
                    if (i != 0)
                    {
                        writer.Write(", ");
                    }
                    writer.Write(Name(str));
                    i++;
                }

                writer.Write(")");

                // Without CascadeDelete no ON DELETE clause is written, so the server's default
                // rule applies.
                if (addForeignKeyOperation.CascadeDelete)
                {
                    writer.Write(" ON DELETE CASCADE");
                }

                Statement(writer);
            }
        }

        /// <summary>
        /// Generate SQL for AddPrimaryKeyOperation. This is used for adding PK constraits to a table.
        /// </summary>
        /// <param name="addPrimaryKeyOperation">AddPrimaryKeyOperation object.</param>
        protected void Generate(AddPrimaryKeyOperation addPrimaryKeyOperation)
        {
            using (var writer = Writer())
            {
                writer.Write("ALTER TABLE ");
                writer.Write(Name(addPrimaryKeyOperation.Table));
                writer.Write(" ADD CONSTRAINT ");
                writer.Write(Name(addPrimaryKeyOperation.Name));
                writer.Write(" PRIMARY KEY (");

                int i = 0;
                foreach (string str in addPrimaryKeyOperation.Columns)
                {
                    if (i != 0)
                    {
                        writer.Write(", ");
                    }
                    writer.Write(Name(str));
                    i++;
                }

                writer.Write(")");
                Statement(writer);
            }
        }

        /// <summary>
        /// Generate SQL for a DropForeignKeyOperation. Used when dropping foreign keys from a table.
        /// </summary>
        /// <param name="dropForeignKeyOperation">DropForeignKeyOperation object.</param>
        protected void Generate(DropForeignKeyOperation dropForeignKeyOperation)
        {
            PluralizationService pluralizationService = PluralizationService.CreateService(Thread.CurrentThread.CurrentCulture);
            using (var writer = Writer())
            {
                // When dependent columns are given, the name is rebuilt exactly as AddForeignKey
                // builds it, so the operation's own Name is ignored. Only an operation without
                // columns uses its stored Name.
                if (dropForeignKeyOperation.DependentColumns.Count > 0)
                {
                    writer.Write("ALTER TABLE ");
                    writer.Write(Name(dropForeignKeyOperation.DependentTable));
                    writer.Write(" DROP CONSTRAINT ");
                    writer.Write(Quote(pluralizationService.Singularize(GetTableName(dropForeignKeyOperation.DependentTable)) + "_" + pluralizationService.Singularize(GetTableName(dropForeignKeyOperation.PrincipalTable))));
                    Statement(writer);
                }
                else
                {
                    writer.Write("ALTER TABLE ");
                    writer.Write(Name(dropForeignKeyOperation.DependentTable));
                    writer.Write(" DROP CONSTRAINT ");
                    writer.Write(Name(dropForeignKeyOperation.Name));
                    Statement(writer);
                }

            }
        }

        /// <summary>
        ///  Generate SQL for a CreateIndexOperation. This is usually used for creating indexes. Support for Caldevan for this operation is not enabled.
        /// </summary>
        /// <param name="createIndexOperation">CreateIndexOperation object.</param>
        protected void Generate(CreateIndexOperation createIndexOperation)
        {
        }

        /// <summary>
        ///  Generate SQL for a DropIndexOperation. This is usually used for dropping indexes. Support for Caldevan for this operation is not enabled.
        /// </summary>
        /// <param name="dropIndexOperation">DropIndexOperation object.</param>
        protected void Generate(DropIndexOperation dropIndexOperation)
        {
        }

        /// <summary>
        /// Generate SQL for a DropPrimaryKeyOperation. Used when dropping primary key from a table.
        /// </summary>
        /// <param name="dropPrimaryKeyOperation">DropPrimaryKeyOperation object.</param>
        protected void Generate(DropPrimaryKeyOperation dropPrimaryKeyOperation)
        {
            using (var writer = Writer())
            {
                writer.Write("ALTER TABLE ");
                writer.Write(Name(dropPrimaryKeyOperation.Table));
                writer.Write(" DROP CONSTRAINT ");
                writer.Write(Name(dropPrimaryKeyOperation.Name));
                Statement(writer);
            }
        }

        /// <summary>
        /// Generate SQL for an AddColumnOperation. Used when need to add a new column to a table.
        /// </summary>
        /// <param name="addColumnOperation">AddColumnOperation object.</param>
        protected void Generate(AddColumnOperation addColumnOperation)
        {
            using (var writer = Writer())
            {
                writer.Write("ALTER TABLE ");
                writer.Write(Name(addColumnOperation.Table));
                writer.Write(" ADD ");

                var column = addColumnOperation.Column;
                Generate(column, writer);

                if (column.DefaultValue != null && !string.IsNullOrWhiteSpace(column.DefaultValueSql) && column.IsIdentity == false)
                {
                    writer.Write(" DEFAULT ");
                    dynamic defaultValue;
                    if (column.DefaultValue != null)
                    {
                        defaultValue = Generate((dynamic)column.DefaultValue);
                    }
                    else
                    {
                        defaultValue = column.DefaultValueSql;
                    }

                    writer.Write(defaultValue);
                }

                if (!column.IsNullable != null && !(bool)column.IsNullable)
                {
                    writer.Write(" NOT NULL");
                }

                Statement(writer);

            }
        }

        /// <summary>
        /// Generate SQL for a DropColumnOperation. Used when need to remove/drop a column from a table.
        /// </summary>
        /// <param name="dropColumnOperation">DropColumnOperation object.</param>
        protected void Generate(DropColumnOperation dropColumnOperation)
        {
            using (var writer = Writer())
            {
                writer.Write("ALTER TABLE ");
                writer.Write(Name(dropColumnOperation.Table));
                writer.Write(" DROP COLUMN ");
                writer.Write(Name(dropColumnOperation.Name));
                Statement(writer);
            }
        }

        /// <summary>
        /// Generate SQL for AlterColumnOperation. Used when need to modify/alter a column property.
        /// </summary>
        /// <param name="alterColumnOperation">AlterColumnOperation object.</param>
        protected void Generate(AlterColumnOperation alterColumnOperation)
        {            
            ColumnModel alterColumn = alterColumnOperation.Column;

            using (var writer = Writer())
            {
                // Identity columns produce no statement at all, so altering one is a silent no-op.
                if (alterColumn.IsIdentity == false)
                {
                    writer.Write("ALTER TABLE ");
                    writer.Write(Name(alterColumnOperation.Table));
                    writer.Write(" MODIFY ");

                    writer.Write(Name(alterColumn.Name));
                    writer.Write(" ");
                    writer.Write(BuildColumnType(alterColumn));

                    // Either form of default is accepted here. An object default wins over
                    // DefaultValueSql, and dynamic dispatch chooses its literal formatter.
                    if (alterColumn.DefaultValue != null || !string.IsNullOrWhiteSpace(alterColumn.DefaultValueSql))
                    {
                        dynamic defaultValue;
                        writer.Write(" DEFAULT ");

                        if (alterColumn.DefaultValue != null)
                        {
                            defaultValue = Generate((dynamic)alterColumn.DefaultValue);
                        }
                        else
                        {
                            defaultValue = alterColumn.DefaultValueSql;                        
                        }

                        writer.Write(defaultValue);
                    }

                    if (alterColumn.IsNullable != null)
                    {
                        if (!(bool)alterColumn.IsNullable)
                        {
                            writer.Write(" NOT NULL");
                        }
                    }

                    Statement(writer);
                }
            }

        }

        /// <summary>
        /// Generate SQL for a DropTableOperation. Used when need to drop/remove a table.
        /// </summary>
        /// <param name="dropTableOperation">DropTableOperation object.</param>
        protected void Generate(DropTableOperation dropTableOperation)
        {
            using (var writer = Writer())
            {
                writer.Write("DROP TABLE ");
                writer.Write(Name(dropTableOperation.Name));
                Statement(writer);
            }
        }
        #endregion

        /// <summary>
        /// Generate SQL for a SqlOperation. Used when needs to run a sql script. 
        /// Note: SqlOperation's are never suppressed by the System since it's the Customer's responsibility to care about their sql script's validity.(i.e., it should just work).
        /// </summary>
        /// <param name="sqlOperation">SqlOperation object.</param>
        protected void Generate(SqlOperation sqlOperation)
        {
            // Script text is passed through exactly as given, with no quoting or splitting.
            Statement(sqlOperation.Sql);
        }

        /// <summary>
        /// Generate SQL for the given default value specification.
        /// </summary>
        /// <param name="defaultValue">Default value specification</param>
        /// <returns>Corresponding default value in SQL</returns> 
        protected string Generate(object defaultValue)
        {
            // This is the fallback for value types without their own overload. It relies on
            // ToString, which formats numbers by the current culture.
            return defaultValue.ToString();
        }

        protected string Generate(string defaultValue)
        {
            // This is a quoted SQL string literal with embedded quotes doubled. O'Brien becomes
            // 'O''Brien', and null becomes ''.
            return "\'" + (defaultValue ?? string.Empty).Replace("'", "''") + "\'";
        }

        protected void Generate(RenameColumnOperation renameColumnOperation)
        {
            using (var writer = Writer())
            {
                writer.Write("call psp_rename ('" + Name(renameColumnOperation.Table) + "." + Name(renameColumnOperation.Name) + "', '" + Name(renameColumnOperation.NewName) + "', 'COLUMN')");
                // A column rename is sent outside a transaction, while a table rename runs inside
                // one.
                Statement(writer.InnerWriter.ToString(), true);
            }
        }

        protected void Generate(RenameTableOperation renameTableOperation)
        {
            using (var writer = Writer())
            {
                // The names are quoted inside a string literal, so a name containing a single
                // quote would end the literal.
                writer.Write("call psp_rename ('" + Name(renameTableOperation.Name) + "', '" + Name(renameTableOperation.NewName) + "', 'TABLE')");
                Statement(writer);
            }
        }

        protected void Generate(MoveTableOperation moveTableOperation)
        {
            // Any MoveTableOperation stops the whole Generate call, and no statements are returned
            // for that batch.
            throw new NotSupportedException("MoveTableOperation is not supported.");
        }

        #region utility methods

        /// <summary>
        /// Writes one column definition without a trailing comma or nullability, so each caller
        /// adds those itself. An identity column gets the IDENTITY keyword in place of its built
        /// type. A raw DefaultValueSql is written only when no DefaultValue object is set;
        /// AddColumn and AlterColumn emit the object form themselves.
        /// </summary>
        private void Generate(ColumnModel column, IndentedTextWriter writer)
        {
            writer.Write(Name(column.Name));
            writer.Write(" ");

            if (column.IsIdentity)
            {
                writer.Write(" IDENTITY ");
            }
            else
            {
                writer.Write(BuildColumnType(column));
            }

            if (column.DefaultValue == null && !string.IsNullOrWhiteSpace(column.DefaultValueSql))
            {                
                writer.Write(" DEFAULT ");
                writer.Write(column.DefaultValueSql);
            }
        }

        /// <summary>
        /// Shortens a name that is longer than size. It keeps a prefix, then adds "_" and the
        /// unsigned hash of the full name, so the result is exactly size characters long. With size
        /// 20 and a 10-digit hash, 9 characters are kept: 9 + 1 + 10 = 20. A shorter hash keeps
        /// more of the prefix. Two long names that share the kept prefix differ only by hash.
        /// Renaming this logic changes every truncated identifier, so existing constraints or
        /// tables could no longer be matched.
        /// </summary>
        private string Abbreviate(string value, int size)
        {
            if (value.Length > size)
            {
                string uniqueID = ((uint)value.GetHashCode()).ToString();
                value = value.Substring(0, size - (uniqueID.Length + 1)) + "_" + uniqueID;
            }
            return value;
        }

        /// <summary>
        /// Generate SQL for a InsertHistoryOperation. Used by Entity Migrations to store the information about migrations being applied to the database to a "System" table "__MigrationHistory".
        /// </summary>
        /// <param name="insertHistoryOperation">InsertHistoryOperation object.</param>
        protected void Generate(InsertHistoryOperation insertHistoryOperation)
        {
            using (var writer = Writer())
            {
                writer.Write("INSERT INTO ");
                // The history table name is quoted as given, without Name or Abbreviate. A dotted
                // or longer name is therefore written unchanged, whereas the delete path runs it
                // through Name.
                writer.Write("\"" + insertHistoryOperation.Table + "\"");
                writer.Write(" (\"MigrationId\", \"Model\", \"ProductVersion\")");
                writer.Write(" VALUES (");
                // All three values go through the string overload, so quotes inside the model text
                // are doubled.
                writer.Write(Generate(insertHistoryOperation.MigrationId));
                writer.Write(", ");
                writer.Write(Generate(insertHistoryOperation.Model));
                writer.Write(", ");
                writer.Write(Generate(insertHistoryOperation.ProductVersion));
                writer.Write(")");
                Statement(writer);
            }
        }

        /// <summary>
        /// Generate SQL for a DeleteHistoryOperation. Used by Entity Migrations to remove the information about migrations being applied to the database to a "System" table "__MigrationHistory".
        /// </summary>
        /// <param name="deleteHistoryOperation">DeleteHistoryOperation object.</param>
        protected void Generate(DeleteHistoryOperation deleteHistoryOperation)
        {
            using (var writer = Writer())
            {
                writer.Write("DELETE FROM ");
                writer.Write(Name(deleteHistoryOperation.Table));
                writer.Write(" WHERE \"MigrationId\" = ");
                writer.Write(Generate(deleteHistoryOperation.MigrationId));
                Statement(writer);
            }
        }

        /// <summary>
        /// Generates a hex representation for a byte array.
        /// </summary>
        /// <param name="defaultValue">Byte array</param>
        /// <returns>Hex representation of a byte array</returns>
        protected string Generate(byte[] defaultValue)
        {
            // Each byte is written as two upper-case hex digits inside quotes. { 0x0A, 0xFF }
            // gives '0AFF', and an empty array gives ''.
            StringBuilder builder = new StringBuilder();

            builder.Append("'");
            foreach (byte b in defaultValue)
            {
                builder.Append(b.ToString("X2"));
            }
            builder.Append("'");

            return builder.ToString();
        }

        /// <summary>
        /// Generates the SQL representation of a Boolean value.
        /// True is represented in SQL '1', false as '0'.
        /// </summary>
        /// <param name="defaultValue">Boolean value</param>
        /// <returns>Boolean statement as a string</returns>
        protected string Generate(bool defaultValue)
        {
            // Booleans are written as the bare digits 1 and 0, without quotes.
            return defaultValue ? "1" : "0";
        }

        /// <summary>
        /// Generate time statement. Used by some of Entity Migrations operations.
        /// Zone component of time statements is ignored.
        /// </summary>
        /// <param name="defaultValue">Date and time value</param>
        /// <returns>Time statement as a string</returns>
        protected string Generate(DateTime defaultValue)
        {
            // Fractional seconds and Kind are dropped. 2:05:09.750 PM is written as '… 14:05:09'.
            return "'" + defaultValue.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        protected string Generate(DateTimeOffset defaultValue)
        {
            // Unlike DateTime, this keeps milliseconds and the offset, for example
            // 'yyyy-MM-ddT14:05:09.750+02:00'.
            return "'" + defaultValue.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>
        /// Generate SQL literal for a time span.
        /// </summary>
        /// <param name="defaultValue">The time span to convert.</param>
        /// <returns>The resulting SQL literal.</returns>
        protected string Generate(TimeSpan defaultValue)
        {
            // This uses TimeSpan's default format, so 1h30m is written as '01:30:00' and a one-day
            // span as '1.00:00:00'.
            return "'" + defaultValue + "'";
        }

        protected string Generate(DbGeography defaultValue)
        {
            // Spatial defaults throw, which ends generation of the whole batch.
            throw new NotSupportedException("DbGeography is not supported.");
        }

        protected string Generate(DbGeometry defaultValue)
        {
            throw new NotSupportedException("DbGeometry is not supported.");
        }

        /// <summary>
        /// Generate SQL for a CreateSchemaOperation. Not supported for Caldevan. Used by Entity Migrations to created DB Schema.
        /// Currently there is no use case.
        /// </summary>
        protected void GenerateCreateSchema(string schema)
        {
        }

        /// <summary>
        /// Generate SQL for a MakeSystemTable. Not supported for Caldevan. Used by Entity Migrations modifying System Tables.
        /// </summary>
        protected void GenerateMakeSystemTable(CreateTableOperation createTableOperation)
        {
            throw new NotSupportedException("MakeSystemTable operation is not supported.");
        }

        /// <summary>
        /// Maps a possibly schema-qualified name to a quoted identifier. The name is split at the
        /// first dot only. "dbo.Users" gives "Users" quoted, so the dbo schema is dropped. A prefix
        /// that merely contains "dbo", such as "mydbo.Users", becomes "MY" + "Users" quoted as one
        /// identifier. Any other schema, such as "sales.Orders", stays as an unquoted upper-case
        /// prefix: SALES."Orders". Only the part after the dot passes through the 20-character
        /// abbreviation. A null name throws.
        /// </summary>
        protected string Name(string name)
        {
            char[] charSeparators = new char[] { '.' };
            string[] result = name.Split(charSeparators, 2);

            if (result.Length > 1)
            {
                if (!result[0].Equals("dbo", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (result[0].ToLower().Contains("dbo"))
                    {
                        return Quote(result[0].ToUpper().Replace("DBO", "") + result[1]);
                    }
                    else
                        return result[0].ToUpper() + "." + Quote(result[1]);
                }
                else
                {                    
                    return Quote(result[1]);
                }
            }
            return Quote(name);
        }

        /// <summary>
        /// Quote a DB literal name (table name, column name etc.) if needed to escape namespace collisions / fix invalid syntax.
        /// </summary>
        /// <param name="identifier">Name to quote</param>
        /// <returns>Quoted name</returns>
        protected string Quote(string identifier)
        {
            // Every identifier goes through a 20-character limit, so names longer than that come
            // out hashed by Abbreviate.
            return "\"" + Abbreviate(identifier, 20) + "\"";
        }

        /// <summary>
        /// Extract the table name from namespace/schema components.
        /// </summary>
        /// <param name="name">Qualified name</param>
        /// <returns>Table name</returns>
        protected string GetTableName(string name)
        {
            // Only the first dot splits the name. "a.b.c" gives "b.c", and a name without a dot is
            // returned whole.
            char[] charSeparators = new char[] { '.' };
            string[] result = name.Split(charSeparators, 2);

            if (result.Length > 1)
            {
                return result[1];
            }

            return name;
        }
        #endregion
    }
}
