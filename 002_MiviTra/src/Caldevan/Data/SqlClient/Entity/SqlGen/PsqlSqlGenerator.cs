/*
 * Writes Psql DDL for the shared script writer, passing table, column, schema and constraint names
 * through a 20-character limit. It formats column types, nullability, identity, primary and
 * foreign keys and quoted literals. BuildDropScript makes the body of the drop procedure that
 * PsqlDatabaseScriptGenerator wraps. That body holds guarded ALTER TABLE ... DROP CONSTRAINT
 * statements for each association, then guarded DROP TABLE statements for each entity set, and
 * ends with the END that closes the procedure. BuildForeignKeyQuery lists the existing constraint
 * names from the server's foreign key function.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.Entity;
using System.Data.Common;
using System.Data.Metadata.Edm;
using System.Data.Common.CommandTrees;
using System.Data.Metadata;

namespace Caldevan.Data.SqlClient.Entity.SqlGen
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics.Contracts;
    using System.Linq;

    using MiviTra.Common;
    using MiviTra.Common.Entity;

    internal class PsqlSqlGenerator : SqlScriptWriter
    {
        /// <summary>
        /// The limit passed to MaxBrackets for every table, schema, column, key and constraint name
        /// written by this class.
        /// </summary>
        private const int MaxIdentifierLength = 20;

        private bool isConfigDesign;

        /// <summary>
        /// Provider cast to PsqlProviderManifest, or null when the manifest is of another type.
        /// </summary>
        internal PsqlProviderManifest PsqlProvider { get { return Provider as PsqlProviderManifest; } }

        internal bool IsConfigDesign
        {
            get { return isConfigDesign; }
            set { isConfigDesign = value; }
        }

        internal PsqlSqlGenerator(ProviderManifest providerManifest) : base(providerManifest) { }

        /// <summary>
        /// The schema is ignored; only the table identifier is wrapped in single quotes.
        /// </summary>
        protected override string QuoteValue(string schema, string table)
        {
            return "'" + GetIdentifier(table) + "'";
        }

        /// <summary>
        /// The owner is ignored; table and column are joined with a dot and passed as one
        /// identifier, so "Orders" and "Id" become the identifier for "Orders.Id".
        /// </summary>
        protected override string QualifyName(string table, string owner, string column)
        {
            return GetIdentifier(table + "." + column);
        }

        /// <summary>
        /// A typed null, so the string columns of a union still get a VARCHAR type where a bare
        /// NULL would carry none.
        /// </summary>
        protected override string NullStringLiteral { get { return "CAST(NULL AS VARCHAR(20))"; } }

        internal override string NullLiteral { get { return "NULL"; } }

        /// <summary>
        /// Nullable columns get no clause at all; only non-nullable columns get " NOT NULL".
        /// </summary>
        protected override void AppendNullability(StringBuilder sb, Boolean isNullable)
        {
            var s1 = isNullable ? "" : " NOT NULL";
            AppendText(sb, s1);
        }

        protected override void AppendIdentityClause(StringBuilder sb)
        {
            AppendText(sb, " IDENTITY ");
        }

        /// <summary>
        /// Single requires exactly one referential constraint on the association and throws
        /// InvalidOperationException otherwise. The principal and dependent ends are looked up by
        /// role name, and the constraint is dropped from the dependent table. It returns false
        /// without writing anything when either end's entity set comes from a defining query.
        /// </summary>
        internal override bool AppendDropForeignKey(StringBuilder sb, AssociationSet constraint)
        {
            var referentialConstraint = constraint.ElementType.ReferentialConstraints.Single();
            var principal = constraint.AssociationSetEnds[referentialConstraint.FromRole.Name];
            var dependent = constraint.AssociationSetEnds[referentialConstraint.ToRole.Name];

            if ((principal.EntitySet.MetadataProperties["DefiningQuery"].Value != null) || (dependent.EntitySet.MetadataProperties["DefiningQuery"].Value != null))
            {
                return false; // if any one is a defining query, no alter statement
            }

            // Begin
            AppendText(sb, "ALTER TABLE ");
            AppendTableName(sb, dependent.EntitySet);
            AppendText(sb, " DROP CONSTRAINT ");
            AppendQuotedName(sb, GetConstraintName(constraint));
            return true;
        }

        /// <summary>
        /// The checks run in order: an Identity store-generated pattern writes only " IDENTITY "
        /// and no type name. Otherwise, with no fitting store type, the EDM type name is written
        /// upper-cased, so "int" becomes "INT". Key columns of the char family use FormatUsage with
        /// true, and all other columns use FitSchemaProperty. Nullability is appended in every
        /// case.
        /// </summary>
        protected override void AppendColumnType(StringBuilder sb, EntitySet set, EdmProperty column)
        {
            var typeUsage = column.TypeUsage;
            var edmTypeName = typeUsage.EdmType.Name;
            var dbskeytype = Provider.FitProperty(typeUsage);
            if (column.TypeUsage.Facets.Contains("StoreGeneratedPattern") && column.TypeUsage.Facets["StoreGeneratedPattern"].Value.ToString() == "Identity")
            {
                AppendIdentityClause(sb);
            }
            else if (dbskeytype == null)
            {
                AppendText(sb, edmTypeName.ToUpperInvariant());
            }
            else if (set.ElementType.KeyMembers.Contains(column.Name))
            {
                // Primary Key contained in the table (and not a foreign key constraint) may need to get a specific length.
                int size;
                SqlTypeHelper.TryGetKeySize(typeUsage, out size);

                if ((typeUsage.EdmType.Name == "nvarchar") || (typeUsage.EdmType.Name == "varchar") || (typeUsage.EdmType.Name == "nchar") || (typeUsage.EdmType.Name == "char"))
                {
                    AppendText(sb, ((PsqlStoreType)dbskeytype).FormatUsage(typeUsage, true));
                }
                else
                {
                    AppendText(sb, dbskeytype.FitSchemaProperty(typeUsage));
                }
            }
            else
            {
                AppendText(sb, dbskeytype.FitSchemaProperty(typeUsage));
            }

            // Set Nullable to Table's column
            AppendNullability(sb, column.Nullable);
        }

        /// <summary>
        /// Writes " PRIMARY KEY (" followed by the key member names joined by ", " and a closing ")
        /// "; it returns true in every case.
        /// </summary>
        internal override bool AppendPrimaryKey(StringBuilder sb, EntitySet set)
        {
            AppendText(sb, " PRIMARY KEY (");
            Action<EdmMember> EdmMemberAction = delegate (EdmMember property) { AppendQuotedName(sb, SqlTypeHelper.MaxBrackets(property.Name, MaxIdentifierLength)); };
            AppendJoined(sb, set.ElementType.KeyMembers, EdmMemberAction, ", ");
            AppendText(sb, ") ");
            return true;
        }

        /// <summary>
        /// Writes only the column list and " REFERENCES "; the referenced table and its columns are
        /// left for the caller to append.
        /// </summary>
        internal override bool AppendForeignKeyReferences(StringBuilder sb, IEnumerable<EdmProperty> foreignMemberProperties)
        {
            AppendText(sb, " FOREIGN KEY (");
            Action<EdmProperty> EdmPropertyAction = delegate (EdmProperty property) { AppendQuotedName(sb, SqlTypeHelper.MaxBrackets(property.Name, MaxIdentifierLength)); };
            AppendJoined(sb, foreignMemberProperties, EdmPropertyAction, ", ");
            AppendText(sb, ") REFERENCES ");
            return true;
        }

        protected override int AppendUnionCounts(StringBuilder sb, StoreItemCollection storeItems)
        {
            int errors = base.AppendUnionCounts(sb, storeItems);
            return errors;
        }

        /// <summary>
        /// Each row yields one distinct foreign key name wrapped in double quotes under the column
        /// ConstraintId; the "--DDQ:SForeignKeys" comment line comes first in the query.
        /// </summary>
        protected override string BuildForeignKeyQuery()
        {
            var sb = new StringBuilder();

            AppendText(sb, " --DDQ:SForeignKeys");
            AppendNewLine(sb);

            AppendText(sb, " SELECT ");
            AppendText(sb, " DISTINCT CONCAT('\"', CONCAT(FK_NAME, '\"')) \"ConstraintId\"");

            AppendText(sb, " FROM ");
            AppendText(sb, " DBO.FSQLFOREIGNKEYS (NULL, '%', NULL) ");

            return sb.ToString();
        }

        /// <summary>
        /// Within each container, associations and entity sets are taken in name order, and the
        /// constraint and table statements are collected in two builders. All constraint drops come
        /// before any table drop, so foreign keys are gone before the tables they link are dropped.
        /// Each statement runs only when its count query finds exactly one match. The result ends
        /// with " END; ", which closes the BEGIN ATOMIC block opened by
        /// PsqlDatabaseScriptGenerator.
        /// </summary>
        internal string BuildDropScript(StoreItemCollection storeItems)
        {
            var constraintScripts = new StringBuilder();
            var tableScripts = new StringBuilder();

            var AllEntitySets = from entitycontainer in storeItems.GetItems<EntityContainer>()
                                let entitysets = entitycontainer.BaseEntitySets.OfType<EntitySet>().OrderBy(set => set.Name)
                                let associations = entitycontainer.BaseEntitySets.OfType<AssociationSet>().OrderBy(set => set.Name)
                                select new { associations, entitysets };

            foreach (var entitycontainer in AllEntitySets)
            {
                // Prefixes of the existence checks; the constraint check is completed with the
                // table name and constraint name, and the table check with the table name and
                // closing brackets.
                var constraintExists = "IF ((SELECT COUNT(*) FROM dbo.fSQLForeignKeys( NULL, NULL,";
                var tableExists = " IF ((SELECT COUNT(*) FROM DBO.FSQLTABLES( NULL, NULL, NULL) WHERE (TABLE_NAME =  ";

                // DELETE ALL THE FKs
                foreach (var entityassociation in entitycontainer.associations)
                {
                    var referentialConstraint = entityassociation.ElementType.ReferentialConstraints.Single();
                    // The end matching the constraint's ToRole is the dependent side, whose table
                    // holds the constraint being dropped.
                    var descendantEntityAssociationSetEnd = (from end in entityassociation.AssociationSetEnds
                                                             where end.CorrespondingAssociationEndMember == referentialConstraint.ToRole
                                                             select end).Single();

                    // Uses the private overload, which takes the name of the type that declares
                    // the FromRole end and applies the 20-character limit.
                    var constraintName = GetConstraintName(referentialConstraint);
                    var tableName = GetTableName(descendantEntityAssociationSetEnd.EntitySet);

                    // For table Orders and constraint FK1 this writes "IF ((SELECT COUNT(*) FROM
                    // dbo.fSQLForeignKeys( NULL, NULL,'Orders') WHERE FK_NAME = 'FK1'", then ") =
                    // 1) THEN", the quoted ALTER TABLE ... DROP CONSTRAINT statement and "; END
                    // IF; " on separate lines.
                    AppendText(constraintScripts, constraintExists);
                    AppendUnicodeLiteral(constraintScripts, tableName);
                    AppendText(constraintScripts, ") WHERE FK_NAME = ");
                    AppendUnicodeLiteral(constraintScripts, constraintName);
                    AppendNewLine(constraintScripts);
                    AppendText(constraintScripts, ") = 1) ");
                    AppendNewLine(constraintScripts);
                    AppendText(constraintScripts, " THEN ");
                    AppendNewLine(constraintScripts);
                    AppendText(constraintScripts, "ALTER TABLE ");
                    AppendQuotedName(constraintScripts, tableName);
                    AppendText(constraintScripts, " DROP CONSTRAINT ");
                    AppendQuotedName(constraintScripts, constraintName);
                    AppendNewLine(constraintScripts);
                    AppendText(constraintScripts, "; END IF; ");
                    AppendNewLine(constraintScripts);
                }

                // DELETE ALL THE TABLES
                foreach (var entitySet in entitycontainer.entitysets)
                {
                    var entityTable = GetTableName(entitySet);

                    AppendText(tableScripts, tableExists);
                    AppendUnicodeLiteral(tableScripts, entityTable);
                    AppendText(tableScripts, ")");
                    AppendNewLine(tableScripts);
                    AppendText(tableScripts, ") = 1) ");
                    AppendNewLine(tableScripts);
                    AppendText(tableScripts, " THEN ");
                    AppendNewLine(tableScripts);
                    AppendText(tableScripts, "DROP TABLE ");
                    AppendQuotedName(tableScripts, entityTable);
                    AppendNewLine(tableScripts);
                    AppendText(tableScripts, "; END IF; ");
                    AppendNewLine(tableScripts);
                }
            } // all entitycontainer

            // Table drops are appended after all constraint drops, and the END closes the
            // procedure body opened by the caller.
            constraintScripts.Append(tableScripts);
            constraintScripts.Append(" END; ");
            AppendNewLine(tableScripts);
            return constraintScripts.ToString();
        }

        /// <summary>
        /// Wraps the value in single quotes and doubles any embedded quote, so O'Brien becomes
        /// 'O''Brien'.
        /// </summary>
        internal override void AppendUnicodeLiteral(StringBuilder sb, string identifier)
        {
            AppendText(sb, "'" + identifier.Replace("'", "''") + "'");
        }

        /// <summary>
        /// The name of the type that declares the FromRole end, passed through the 20-character
        /// limit.
        /// </summary>
        private string GetConstraintName(ReferentialConstraint constraint)
        {
            return SqlTypeHelper.MaxBrackets(constraint.FromRole.DeclaringType.Name, MaxIdentifierLength);
        }

        /// <summary>
        /// This override and the three below apply the same 20-character MaxBrackets limit to the
        /// names the base writer produces.
        /// </summary>
        internal override string GetSchemaName(EntitySet tableSet)
        {
            return SqlTypeHelper.MaxBrackets(base.GetSchemaName(tableSet), MaxIdentifierLength);
        }

        internal override string GetTableName(EntitySet tableSet)
        {
            return SqlTypeHelper.MaxBrackets(base.GetTableName(tableSet), MaxIdentifierLength);
        }

        internal override string GetColumnName(EdmProperty edmproperty)
        {
            return SqlTypeHelper.MaxBrackets(base.GetColumnName(edmproperty), MaxIdentifierLength);
        }

        internal override string GetConstraintName(AssociationSet associationSet)
        {
            return SqlTypeHelper.MaxBrackets(base.GetConstraintName(associationSet), MaxIdentifierLength);
        }
    }
}
