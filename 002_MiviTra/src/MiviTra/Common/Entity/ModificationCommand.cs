/*
 * Turns an insert, update or delete command tree into SQL text plus its list of parameters.
 * GenerateSql picks the branch by tree type and writes the keywords and column lists itself. It
 * asks the manifest for a translator that shares the same StringBuilder, so the translator's
 * visits append the target, values and predicates in place between those keywords. The translator
 * turns each constant into a new parameter named by its position, and that list is handed back to
 * the caller. Expression types without their own Visit overload stop translation with an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.Text;

namespace MiviTra.Common.Entity
{
    /// <summary>
    /// The text and the parameters of one INSERT, UPDATE or DELETE command.
    /// </summary>
    internal abstract class ModificationCommand : ExpressionVisitorBase
    {
        /// <summary>
        /// The builder that writes the keywords shares this StringBuilder, and visits append to it,
        /// so the order of Accept calls is the order of the text.
        /// </summary>
        protected readonly StringBuilder commandText;
        protected readonly DbModificationCommandTree commandTree;
        /// <summary>
        /// This list is filled only through CreateParameter, so its count gives the next parameter
        /// name.
        /// </summary>
        private readonly List<DbParameter> parameters = new List<DbParameter>();

        protected ModificationCommand(StringBuilder commandText, DbModificationCommandTree commandTree)
        {
            this.commandText = commandText;
            this.commandTree = commandTree;
        }

        internal string CommandText { get { return commandText.ToString(); } }

        internal List<DbParameter> Parameters { get { return parameters; } }
    }

    /// <summary>
    /// Writes the parts of a modification tree (target, columns, values, predicate) into the
    /// command text; every constant becomes a parameter.
    /// </summary>
    internal abstract class ModificationCommandTranslator : ModificationCommand
    {
        private readonly RenderContext context;
        private readonly ProviderManifest providerManifest;

        /// <summary>
        /// insertIdentity is set for INSERT commands.
        /// </summary>
        protected ModificationCommandTranslator(RenderContext context, StringBuilder commandText, DbModificationCommandTree commandTree, bool insertIdentity, ProviderManifest providerManifest)
            : base(commandText, commandTree)
        {
            this.context = context;
            this.providerManifest = providerManifest;
        }

        /// <summary>
        /// Written before and after a parameter name in the text.
        /// </summary>
        protected virtual string ParameterMarker { get { return "@"; } }

        internal string FormatParameter(string name)
        {
            return ParameterMarker + name + ParameterMarker;
        }

        /// <summary>
        /// A new input parameter p0, p1, ... of the value and its type.
        /// </summary>
        internal DbParameter CreateParameter(object value, TypeUsage type)
        {
            // The name comes from the count before adding: with two parameters already made, this
            // one is p2.
            string name = "p" + Parameters.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
            EntityColumn storeType = providerManifest.GetPrimitiveStoreType(type);
            if (storeType == null)
            {
                PrimitiveTypeKind kind;
                // The kind only feeds the exception; the result of its lookup is not checked.
                SqlTypeHelper.TryGetPrimitiveTypeKind(type, out kind);
                throw EntityExceptionFactory.CreateStoreTypeNotFoundException(type, kind);
            }
            // A null constant is bound as DBNull.Value, and the store type is narrowed to the
            // facets of this usage before the typed parameter is built.
            DbParameter parameter = providerManifest.CreateTypedParameter(name, storeType.CreateForUsage(type), ParameterMode.In, value ?? DBNull.Value);
            Parameters.Add(parameter);
            return parameter;
        }

        public override void Visit(DbExpression expression)
        {
            // This fallback catches any expression type without a more specific overload here, so
            // translation stops with that expression's type name.
            throw EntityExceptionFactory.CreateUnsupportedExpressionException(expression.GetType().FullName);
        }

        public override void Visit(DbAndExpression expression)
        {
            VisitBinary(expression, " AND ");
        }

        public override void Visit(DbOrExpression expression)
        {
            VisitBinary(expression, " OR ");
        }

        public override void Visit(DbComparisonExpression expression)
        {
            // Only equality is written; any other comparison kind, such as less than, stops
            // translation.
            if (expression.ExpressionKind != DbExpressionKind.Equals)
                throw EntityExceptionFactory.CreateOperatorNotSupportedException(expression.ExpressionKind.ToString());
            VisitBinary(expression, " = ");
        }

        public override void Visit(DbIsNullExpression expression)
        {
            // The operand is written first, giving text of the form column IS NULL.
            expression.Argument.Accept(this);
            commandText.Append(" IS NULL");
        }

        public override void Visit(DbNotExpression expression)
        {
            commandText.Append("NOT (");
            expression.Argument.Accept(this);
            commandText.Append(")");
        }

        public override void Visit(DbConstantExpression expression)
        {
            DbParameter parameter = CreateParameter(expression.Value, expression.ResultType);
            commandText.Append(FormatParameter(parameter.ParameterName));
        }

        public override void Visit(DbNullExpression expression)
        {
            commandText.Append("NULL");
        }

        public override void Visit(DbScanExpression expression)
        {
            commandText.Append(context.GetTargetSql(expression.Target));
        }

        public override void Visit(DbPropertyExpression expression)
        {
            // Columns inside values and predicates get their names from the render context, while
            // the column lists in GenerateSql use FormatColumnName, so overriding one does not
            // change the other.
            commandText.Append(context.GetColumnName(expression.Property));
        }

        public override void Visit(DbNewInstanceExpression expression)
        {
            // Arguments are joined with a comma and a space, with nothing before the first; an
            // empty argument list writes nothing.
            string separator = "";
            foreach (DbExpression argument in expression.Arguments)
            {
                commandText.Append(separator);
                argument.Accept(this);
                separator = ", ";
            }
        }

        private void VisitBinary(DbBinaryExpression expression, string separator)
        {
            // Every operand pair is wrapped in parentheses, so nesting survives without precedence
            // rules: A = 1 AND B = 2 comes out as ((A = @p0@) AND (B = @p1@)).
            commandText.Append("(");
            expression.Left.Accept(this);
            commandText.Append(separator);
            expression.Right.Accept(this);
            commandText.Append(")");
        }
    }

    /// <summary>
    /// Generates INSERT, UPDATE and DELETE commands from modification command trees.
    /// </summary>
    internal abstract class ModificationCommandBuilder : SqlIdentifierWriter
    {
        protected virtual string ParameterMarker { get { return "@"; } }

        /// <summary>
        /// Adds what the command returns of the store-generated values; nothing by default.
        /// </summary>
        protected virtual void AppendStoreGeneratedList(StringBuilder commandText, DbModificationCommandTree dmlCommandTree, ModificationCommandTranslator command, DbExpression returning, ProviderManifest providerManifest)
        {
        }

        protected virtual string FormatColumnName(EdmMember member)
        {
            return Quote(member.Name);
        }

        protected string Quote(string name)
        {
            return QuoteIdentifier(name);
        }

        /// <summary>
        /// The command text of the tree; parameters receives the values it takes.
        /// </summary>
        internal string GenerateSql(DbModificationCommandTree tree, ProviderManifest providerManifest, out List<DbParameter> parameters)
        {
            // A fresh render context is made for each command and handed to the translator.
            RenderContext context = providerManifest.CreateSqlGenerator();
            var commandText = new StringBuilder(DefaultCapacity);
            ModificationCommandTranslator translator;

            // At most one of these casts succeeds; the first non-null one picks the branch, and
            // any other tree type reaches the final exception.
            var insertTree = tree as DbInsertCommandTree;
            var updateTree = tree as DbUpdateCommandTree;
            var deleteTree = tree as DbDeleteCommandTree;
            if (insertTree != null)
            {
                // The translator writes into the same builder, and true marks the insert case.
                translator = (ModificationCommandTranslator)providerManifest.GenerateModificationCommand(context, commandText, tree, true);
                commandText.Append("INSERT INTO ");
                tree.Target.Expression.Accept(translator);
                // With no set clauses there are no columns to list, so the default-values form is
                // written instead.
                if (insertTree.SetClauses.Count > 0)
                {
                    commandText.Append("(");
                    string separator = "";
                    // Columns and values are walked in the same set clause order, so the n-th name
                    // lines up with the n-th value; for Name = 'x', Age = 3 the text is the quoted
                    // (Name, Age), then VALUES (@p0@, @p1@).
                    foreach (DbSetClause setClause in insertTree.SetClauses)
                    {
                        commandText.Append(separator);
                        commandText.Append(FormatColumnName(((DbPropertyExpression)setClause.Property).Property));
                        separator = ", ";
                    }
                    commandText.AppendLine(")");
                    commandText.Append("VALUES (");
                    separator = "";
                    foreach (DbSetClause setClause in insertTree.SetClauses)
                    {
                        commandText.Append(separator);
                        setClause.Value.Accept(translator);
                        separator = ", ";
                    }
                    commandText.AppendLine(")");
                }
                else
                {
                    AppendDefaultValues(insertTree, commandText);
                }
                // This runs after the VALUES list, so any returning text follows the insert in the
                // same command.
                AppendStoreGeneratedList(commandText, tree, translator, insertTree.Returning, providerManifest);
            }
            else if (updateTree != null)
            {
                translator = (ModificationCommandTranslator)providerManifest.GenerateModificationCommand(context, commandText, tree, false);
                commandText.Append("UPDATE ");
                tree.Target.Expression.Accept(translator);
                commandText.AppendLine();
                commandText.Append("SET ");
                string separator = "";
                foreach (DbSetClause setClause in updateTree.SetClauses)
                {
                    commandText.Append(separator);
                    commandText.Append(FormatColumnName(((DbPropertyExpression)setClause.Property).Property));
                    commandText.Append(" = ");
                    setClause.Value.Accept(translator);
                    separator = ", ";
                }
                if (updateTree.SetClauses.Count == 0)
                {
                    // Nothing to set (only server-generated values are read back): a key column
                    // is set to itself, so the statement still checks the row.
                    EntitySetBase extent = ((DbScanExpression)tree.Target.Expression).Target;
                    // Only the first key member is used, so an entity set with a compound key
                    // still gets a single self-assignment.
                    string key = FormatColumnName(extent.ElementType.KeyMembers[0]);
                    commandText.Append(key).Append(" = ").Append(key);
                }
                commandText.AppendLine();
                commandText.Append("WHERE ");
                // The predicate's constants become parameters after those of the SET list, so
                // their numbers continue where the values left off.
                updateTree.Predicate.Accept(translator);
                commandText.AppendLine();
                AppendStoreGeneratedList(commandText, tree, translator, updateTree.Returning, providerManifest);
            }
            else if (deleteTree != null)
            {
                translator = (ModificationCommandTranslator)providerManifest.GenerateModificationCommand(context, commandText, tree, false);
                commandText.Append("DELETE FROM ");
                tree.Target.Expression.Accept(translator);
                commandText.AppendLine();
                commandText.Append("WHERE ");
                // A delete writes no returning list.
                deleteTree.Predicate.Accept(translator);
            }
            else
            {
                throw EntityExceptionFactory.CreateUnsupportedExpressionException(tree.GetType().FullName);
            }

            // This is the translator's own list in creation order, so index n holds the parameter
            // named pn.
            parameters = translator.Parameters;
            return commandText.ToString();
        }
    }
}
