/*
 * Produces the Psql database creation script as one block marked "$DQB$" and enclosed in braces,
 * in which two temporary stored procedures do the work. The first drops existing foreign keys and
 * tables using PsqlSqlGenerator.BuildDropScript. The second runs the base class's create script.
 * Each procedure is created, called and then dropped, and all text is written through the
 * PsqlSqlGenerator that CreateWriter supplies.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Metadata.Edm;
using System.Data.Entity;
using System.Data.Common;
using MiviTra.Common.Entity;

namespace Caldevan.Data.SqlClient.Entity.SqlGen
{
    class PsqlDatabaseScriptGenerator : ScriptGeneratorBase
    {
        internal PsqlDatabaseScriptGenerator(PsqlProviderManifest providerManifest)
            : base(providerManifest)
        {
        }

        /// <summary>
        /// Writer cast to PsqlSqlGenerator, or null when Writer is some other kind of writer.
        /// </summary>
        internal PsqlSqlGenerator PsqlWriter { get { return Writer as PsqlSqlGenerator; } }

        internal override SqlScriptWriter CreateWriter() { return new PsqlSqlGenerator(Provider); }

        /// <summary>
        /// Clears the pool of the given connection; a connection that is not a PsqlConnection
        /// throws InvalidCastException on the cast.
        /// </summary>
        internal override void PrepareConnection(DbConnection connection)
        {
            PsqlConnection.ClearPool((PsqlConnection)connection);
        }

        internal override IEnumerable<string> ListStoreObjectNames(StoreItemCollection tablesCollection)
        {
            var objectNames = base.ListStoreObjectNames(tablesCollection);
            return objectNames;
        }

        internal override IEnumerable<string> GetDropScripts(string Constraintstatements, StoreItemCollection tablesCollection)
        {
            var dropScripts = base.GetDropScripts(Constraintstatements, tablesCollection);
            return dropScripts;
        }

        /// <summary>
        /// Keeps only ASCII digits, letters, '.' and '_', so a negative instance hash loses its
        /// minus sign: "PSQLDRP_-42_7" becomes "PSQLDRP_42_7".
        /// </summary>
        private string SanitizeName(string name)
        {
            var sb = new StringBuilder();
            foreach (var ch in name)
            {
                if ((ch >= '0' && ch <= '9') || (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || ch == '.' || ch == '_')
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        internal override string BuildFullScript(StoreItemCollection tablesCollection, bool generateForeignKeys)
        {
            StringBuilder script = null;
            string result;
            try
            {
                script = new StringBuilder(8000);
                // The procedure names combine the hash codes of this instance and of the current
                // time; Math.Abs keeps the time part non-negative, and SanitizeName cleans the
                // instance part.
                var instanceId = GetHashCode().ToString();
                var timeId = Math.Abs(DateTime.Now.GetHashCode()).ToString();
                var createProcedure = SanitizeName("PSQLCRT_" + instanceId + "_" + timeId);
                var dropProcedure = SanitizeName("PSQLDRP_" + instanceId + "_" + timeId);

                // drop existing constraints and tables inside a temporary procedure
                Writer.AppendLine(script, "$DQB$");
                Writer.AppendLine(script, "{");
                Writer.AppendLine(script, " CREATE PROCEDURE " + dropProcedure + "() AS");
                Writer.AppendLine(script, " BEGIN ATOMIC");
                // The variable's length of 20 matches the MaxIdentifierLength that
                // PsqlSqlGenerator applies to table names.
                Writer.AppendLine(script, "DECLARE :tableName varchar(20)");
                // The drop script ends with " END; ", which closes the BEGIN ATOMIC above, so the
                // CALL and DROP PROCEDURE that follow lie outside the procedure body.
                Writer.AppendText(script, PsqlWriter.BuildDropScript(tablesCollection));
                Writer.AppendNewLine(script);
                Writer.AppendText(script, " CALL " + dropProcedure + "();");
                Writer.AppendNewLine(script);
                Writer.AppendText(script, " DROP PROCEDURE " + dropProcedure + "; ");
                Writer.AppendNewLine(script);

                // create the tables inside a second temporary procedure
                Writer.AppendLine(script, " CREATE PROCEDURE " + createProcedure + "() AS");
                Writer.AppendLine(script, " BEGIN ATOMIC");
                // The base create script is placed inside the second procedure's BEGIN ATOMIC
                // block and closed by the END written just below.
                var createScript = base.BuildFullScript(tablesCollection, generateForeignKeys);
                Writer.AppendLine(script, createScript);
                Writer.AppendLine(script, " END; ");
                Writer.AppendLine(script, " CALL " + createProcedure + "();");
                Writer.AppendLine(script, " DROP PROCEDURE " + createProcedure + ";");
                Writer.AppendLine(script, "}");
                result = script.ToString();
            }
            finally
            {
                // The builder is cleared only after ToString has already copied its text into
                // result.
                if (script != null)
                {
                    script.Clear();
                }
            }
            return result;
        }
    }
}
