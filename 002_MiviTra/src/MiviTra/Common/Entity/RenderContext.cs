/*
 * Translates an Entity Framework query command tree into SQL text by visiting it node by node. A
 * relational node produces an EntityBase statement: it merges into its input's statement when
 * IsCompatible allows, or else nests that statement as a derived table through
 * CreateNewSelectStatement. Scalar nodes produce CompositeNode fragments that are appended into
 * statement clauses. Two stacks track the statement whose scope is being filled and whether the
 * current child is a join input, and a ScopeStack maps binding variable names to SchemaNode
 * symbols. GenerateSql resets this state on each call, builds the fragment tree and renders it
 * through a ScriptWriter that is handed this context; subclasses supply CreateWriter and may
 * override function translators, quoting and type names.
 */
using System;
using System.Collections.Generic;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.Globalization;
using System.Text;

namespace MiviTra.Common.Entity
{
    /// <summary>
    /// Writes the SQL of one canonical function call.
    /// </summary>
    internal delegate EntityOptions FunctionTranslator(RenderContext context, DbFunctionExpression function);

    /// <summary>
    /// Turns a query command tree into SQL text. Each relational node becomes a SELECT statement
    /// (EntityBase) or is merged into the statement of its input when the clauses allow it;
    /// scalar nodes become fragment lists (CompositeNode). Names are SchemaNode objects, so
    /// aliases can still be renamed when the text is written.
    /// </summary>
    internal abstract class RenderContext : DbExpressionVisitor<EntityOptions>
    {
        /// <summary>
        /// Source of store type names for CAST; set once by the constructor.
        /// </summary>
        private readonly ProviderManifest manifest;
        /// <summary>
        /// Statements currently being filled, innermost on top. Project, Filter, Sort, GroupBy and
        /// a top-level join push one while they visit their bodies, so a variable reference can
        /// check that statement's FROM symbols.
        /// </summary>
        private Stack<EntityBase> selectStatementStack;
        /// <summary>
        /// One entry per join input being visited: true when the input should write itself into the
        /// enclosing join statement (a scan, or a leftmost nested join) instead of building its own
        /// SELECT. The ON condition pushes false.
        /// </summary>
        private Stack<bool> isParentAJoinStack;
        /// <summary>
        /// Case-insensitive set of every extent alias added to a FROM clause during the current
        /// translation; the int values are always 0.
        /// </summary>
        private Dictionary<string, int> allExtentNames;
        /// <summary>
        /// Case-insensitive set of every column name that AddColumns writes during the current
        /// translation; the values are always 0.
        /// </summary>
        private Dictionary<string, int> allColumnNames;
        /// <summary>
        /// Maps binding variable names to their FROM symbols; each statement-building visit pushes
        /// a scope and pops it when it is done.
        /// </summary>
        private ScopeStack symbolTable;
        /// <summary>
        /// Set by each variable reference and cleared by a property access whose instance is a
        /// variable. It is therefore still set when the last variable reference visited was used on
        /// its own, and InitializeCommand then throws.
        /// </summary>
        private bool isVarRefSingle;
        /// <summary>
        /// Built on the first translation and reused by later ones; keyed by Edm function name with
        /// ordinal comparison.
        /// </summary>
        private Dictionary<string, FunctionTranslator> functionTranslators;
        /// <summary>
        /// Store spellings of Edm aggregate functions, loaded together with functionTranslators.
        /// </summary>
        private Dictionary<string, string> aggregateNames;

        protected RenderContext(ProviderManifest manifest)
        {
            this.manifest = manifest;
        }

        /// <summary>
        /// Alias set of the current translation; null until the first call to GenerateSql.
        /// </summary>
        internal Dictionary<string, int> AllExtentNames { get { return allExtentNames; } }

        /// <summary>
        /// Column name set of the current translation; null until the first call to GenerateSql.
        /// </summary>
        internal Dictionary<string, int> AllColumnNames { get { return allColumnNames; } }

        /// <summary>
        /// Stack.Peek throws InvalidOperationException when no statement is pushed, so this is only
        /// valid inside a visit that pushed one.
        /// </summary>
        private EntityBase CurrentSelectStatement { get { return selectStatementStack.Peek(); } }

        /// <summary>
        /// False at the top level, where the stack is empty, so a scan or a join outside any join
        /// builds its own statement.
        /// </summary>
        private bool IsParentAJoin { get { return isParentAJoinStack.Count != 0 && isParentAJoinStack.Peek(); } }

        #region overridable parts

        /// <summary>
        /// The default is an empty map, so every Edm function goes through the generic name(args)
        /// path in Visit(DbFunctionExpression).
        /// </summary>
        protected virtual Dictionary<string, FunctionTranslator> GetFunctionTranslators()
        {
            return new Dictionary<string, FunctionTranslator>(StringComparer.Ordinal);
        }

        /// <summary>
        /// The default is empty, so an Edm aggregate is written by its upper-cased name; for
        /// example, Count becomes COUNT(...).
        /// </summary>
        protected virtual Dictionary<string, string> GetAggregateNames()
        {
            return new Dictionary<string, string>(StringComparer.Ordinal);
        }

        /// <summary>
        /// Supplies every new SELECT statement: scans, joins, wrapped inputs and nested statements
        /// all start from it, so a subclass decides the statement type and how it is written.
        /// </summary>
        protected abstract EntityBase CreateWriter();

        /// <summary>
        /// The store type name of a type usage, as written in CAST.
        /// </summary>
        internal virtual string GetStoreTypeName(ProviderManifest provider, TypeUsage type, bool withFacets)
        {
            // Resolves the EDM type to a store type through the manifest and writes that store
            // type's name.
            return provider.GetStoreType(type).EdmType.Name;
        }

        protected virtual string QuoteString(string value, bool unicode)
        {
            // Doubles each single quote and adds an N prefix for Unicode. For example, O'Brien
            // becomes 'O''Brien', or N'O''Brien' when unicode is set.
            return (unicode ? "N'" : "'") + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Writes a constant; a cast is added only where isCastOptional is false.
        /// </summary>
        protected virtual EntityOptions VisitConstant(DbConstantExpression e, bool isCastOptional)
        {
            // String constants are always quoted as non-Unicode here. Other values go through the
            // invariant culture, so 1.5 is written as 1.5 and never as 1,5.
            var result = new CompositeNode();
            if (e.Value is string)
                result.Append(QuoteString((string)e.Value, false));
            else
                result.Append(Convert.ToString(e.Value, CultureInfo.InvariantCulture));
            return result;
        }

        /// <summary>
        /// A binary operator between two operands; a constant operand is written without a cast
        /// when both sides have the same type.
        /// </summary>
        protected virtual CompositeNode TranslateBinary(string operatorValue, DbExpression left, DbExpression right)
        {
            var result = new CompositeNode();
            // The flag is true when both operands' EdmType compare equal, for example an Int32
            // column compared with an Int32 constant.
            bool isCastOptional = left.ResultType.EdmType == right.ResultType.EdmType;
            // Constants go to VisitConstant with the flag. Every other operand goes through
            // AppendOperand, which puts operator expressions in parentheses.
            if (left.ExpressionKind == DbExpressionKind.Constant)
                result.Append(VisitConstant((DbConstantExpression)left, isCastOptional));
            else
                AppendOperand(left, result);
            result.Append(operatorValue);
            if (right.ExpressionKind == DbExpressionKind.Constant)
                result.Append(VisitConstant((DbConstantExpression)right, isCastOptional));
            else
                AppendOperand(right, result);
            return result;
        }

        /// <summary>
        /// EXISTS over the argument; NOT EXISTS unless negate is set.
        /// </summary>
        protected virtual CompositeNode TranslateIsEmpty(DbIsEmptyExpression e, bool negate)
        {
            var result = new CompositeNode();
            // negate false gives NOT EXISTS, which is the IsEmpty meaning. Visit(DbNotExpression)
            // passes true for NOT IsEmpty, which gives plain EXISTS.
            if (!negate) result.Append(" NOT");
            result.Append(" EXISTS (");
            // The argument is always forced into a full SELECT with a select list, so it can stand
            // inside EXISTS.
            result.Append(this.VisitAsStatement(e.Argument));
            result.AppendLine();
            result.Append(")");
            return result;
        }

        /// <summary>
        /// The table name of an entity set: its Table property, else its name.
        /// </summary>
        protected virtual string GetEntitySetName(EntitySetBase entitySet)
        {
            // An empty or missing Table value falls back to the entity set name.
            string table = GetMetadataValue(entitySet, "Table");
            return String.IsNullOrEmpty(table) ? entitySet.Name : table;
        }

        internal virtual string GetColumnName(EdmMember member)
        {
            // Quotes the member name as it stands, with no other mapping.
            return QuoteIdentifier(member.Name);
        }

        #endregion

        #region entry

        /// <summary>
        /// The SQL text of a query tree; parameters receives the tree's parameters and types.
        /// </summary>
        internal string GenerateSql(DbQueryCommandTree tree, out Dictionary<string, TypeUsage> parameters)
        {
            // Delegates to the overridable InitializeCommand.
            return InitializeCommand(tree, out parameters);
        }

        protected virtual string InitializeCommand(DbQueryCommandTree tree, out Dictionary<string, TypeUsage> parameters)
        {
            // All per-translation state is rebuilt here, so one instance can translate several
            // trees one after another.
            selectStatementStack = new Stack<EntityBase>();
            isParentAJoinStack = new Stack<bool>();
            allExtentNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            allColumnNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            symbolTable = new ScopeStack();
            isVarRefSingle = false;
            // The translator maps are fetched only on the first call and kept for later ones.
            if (functionTranslators == null)
            {
                functionTranslators = GetFunctionTranslators();
                aggregateNames = GetAggregateNames();
            }

            parameters = new Dictionary<string, TypeUsage>();
            // Copies every parameter name and type into a new dictionary for the caller.
            foreach (KeyValuePair<string, TypeUsage> parameter in tree.Parameters)
                parameters[parameter.Key] = parameter.Value;

            EntityOptions result;
            // A collection-valued query becomes a complete SELECT statement, marked through
            // IsMarked. A scalar query becomes SELECT followed by the scalar expression, with no
            // FROM.
            if (tree.Query.ResultType.EdmType is CollectionType)
            {
                EntityBase statement = VisitAsStatement(tree.Query);
                statement.IsMarked = true;
                result = statement;
            }
            else
            {
                var builder = new CompositeNode();
                builder.Append("SELECT ");
                builder.Append(tree.Query.Accept(this));
                result = builder;
            }

            // A variable reference that no property access qualifies makes the tree
            // untranslatable; see isVarRefSingle.
            if (isVarRefSingle)
                throw EntityExceptionFactory.CreateImproperVariableReferenceException();

            return WriteSql(result);
        }

        internal string WriteSql(EntityOptions fragment)
        {
            // Each fragment renders itself into the ScriptWriter and receives this context as the
            // second argument; 1024 is only the initial capacity.
            var builder = new StringBuilder(1024);
            using (var writer = new ScriptWriter(builder))
            {
                fragment.Accept(writer, this);
            }
            return builder.ToString();
        }

        #endregion

        #region helpers used by the store-specific generator

        /// <summary>
        /// Writes value, wrapped in CAST(value AS typeName) when cast is set.
        /// </summary>
        internal void AppendValue(bool cast, string value, string typeName, CompositeNode result)
        {
            // Example: cast true with value 5 and type int gives CAST(5 AS int), while cast false
            // gives 5.
            if (!cast)
            {
                result.Append(value);
            }
            else
            {
                result.Append("CAST(");
                result.Append(value);
                result.Append(" AS ");
                result.Append(typeName);
                result.Append(")");
            }
        }

        /// <summary>
        /// Writes the expression, in parentheses when it is an operator expression.
        /// </summary>
        internal void AppendOperand(DbExpression e, CompositeNode result)
        {
            // Example: for a * (b + c) the right operand is a Plus expression, so it is written in
            // parentheses; a column or a constant is not.
            if (IsComplexExpression(e))
            {
                result.Append("(");
                result.Append(e.Accept(this));
                result.Append(")");
            }
            else
            {
                result.Append(e.Accept(this));
            }
        }

        /// <summary>
        /// A set operation (UNION ALL, EXCEPT, INTERSECT) of two statements.
        /// </summary>
        internal EntityOptions VisitSetOperation(DbExpression left, DbExpression right, string separator)
        {
            // Both sides become full SELECT statements with select lists and are joined by the
            // separator on its own line.
            EntityBase leftStatement = VisitAsStatement(left);
            EntityBase rightStatement = VisitAsStatement(right);
            var result = new CompositeNode();
            result.Append(leftStatement);
            result.AppendLine();
            result.Append(separator);
            result.AppendLine();
            result.Append(rightStatement);
            return result;
        }

        /// <summary>
        /// name(arg, arg, ...).
        /// </summary>
        internal EntityOptions RenderFunction(DbFunctionExpression e, string functionName)
        {
            // Writes the given name followed by the argument list from WriteArguments.
            var result = new CompositeNode();
            result.Append(functionName);
            WriteArguments(e, result);
            return result;
        }

        /// <summary>
        /// Visits a relational expression so that the result is one SELECT statement.
        /// </summary>
        internal EntityBase VisitAsStatement(DbExpression e)
        {
            EntityBase result;
            // Project, Filter, GroupBy and Sort already return a statement. Every other relational
            // node is read as the input of a new statement, under a fresh scope and with the fixed
            // alias c.
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Project:
                case DbExpressionKind.Filter:
                case DbExpressionKind.GroupBy:
                case DbExpressionKind.Sort:
                    result = e.Accept(this) as EntityBase;
                    break;
                default:
                    SchemaNode fromSymbol;
                    string inputVarName = "c";
                    symbolTable.Push();
                    result = VisitInputExpression(e, inputVarName, GetElementTypeUsage(e.ResultType), out fromSymbol);
                    AddFromSymbol(result, inputVarName, fromSymbol);
                    symbolTable.Pop();
                    break;
            }
            // A statement with no select list gets every column of its FROM extents, so the result
            // is always a complete SELECT.
            if (result.SelectPart.IsEmpty)
                AddDefaultColumns(result);
            return result;
        }

        /// <summary>
        /// Quotes an identifier.
        /// </summary>
        internal string QuoteIdentifier(string name)
        {
            // Doubles embedded double quotes; for example, the name a"b becomes "a""b".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Hex digits of a binary value.
        /// </summary>
        internal static string ToHex(byte[] bytes)
        {
            // Writes two uppercase hex digits per byte: bytes 0x0A, 0xFF give 0AFF, and an empty
            // array gives an empty string.
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        #endregion

        #region visits

        public override EntityOptions Visit(DbExpression e)
        {
            // Fallback for any expression type without its own override; it always throws with the
            // type's full name.
            throw EntityExceptionFactory.CreateUnsupportedExpressionException(e.GetType().FullName);
        }

        public override EntityOptions Visit(DbAndExpression e)
        {
            // AND operands are written flat through VisitBinaryExpression.
            return VisitBinaryExpression(" AND ", DbExpressionKind.And, e.Left, e.Right);
        }

        public override EntityOptions Visit(DbOrExpression e)
        {
            return VisitBinaryExpression(" OR ", DbExpressionKind.Or, e.Left, e.Right);
        }

        public override EntityOptions Visit(DbApplyExpression e)
        {
            // APPLY is always rejected.
            throw EntityExceptionFactory.CreateOperatorNotSupportedException("APPLY");
        }

        public override EntityOptions Visit(DbArithmeticExpression e)
        {
            switch (e.ExpressionKind)
            {
                // Binary arithmetic goes through TranslateBinary, unary minus wraps its operand as
                // -(x), and any other kind throws.
                case DbExpressionKind.Divide:
                    return TranslateBinary(" / ", e.Arguments[0], e.Arguments[1]);
                case DbExpressionKind.Minus:
                    return TranslateBinary(" - ", e.Arguments[0], e.Arguments[1]);
                case DbExpressionKind.Modulo:
                    return TranslateBinary(" % ", e.Arguments[0], e.Arguments[1]);
                case DbExpressionKind.Multiply:
                    return TranslateBinary(" * ", e.Arguments[0], e.Arguments[1]);
                case DbExpressionKind.Plus:
                    return TranslateBinary(" + ", e.Arguments[0], e.Arguments[1]);
                case DbExpressionKind.UnaryMinus:
                    var result = new CompositeNode();
                    result.Append(" -(");
                    result.Append(e.Arguments[0].Accept(this));
                    result.Append(")");
                    return result;
                default:
                    throw EntityExceptionFactory.CreateOperatorNotSupportedException(e.ExpressionKind.ToString());
            }
        }

        public override EntityOptions Visit(DbCaseExpression e)
        {
            var result = new CompositeNode();
            result.Append("CASE");
            // When and Then are parallel lists, so index i pairs each condition with its result.
            for (int i = 0; i < e.When.Count; ++i)
            {
                result.Append(" WHEN (");
                result.Append(e.When[i].Accept(this));
                result.Append(") THEN ");
                result.Append(e.Then[i].Accept(this));
            }
            // The ELSE branch is left out when it is absent or NULL, since a CASE without ELSE
            // already yields NULL in SQL.
            if (e.Else != null && !(e.Else is DbNullExpression))
            {
                result.Append(" ELSE ");
                result.Append(e.Else.Accept(this));
            }
            result.Append(" END");
            return result;
        }

        public override EntityOptions Visit(DbCastExpression e)
        {
            var result = new CompositeNode();
            result.Append(" CAST( ");
            result.Append(e.Argument.Accept(this));
            result.Append(" AS ");
            // Passes withFacets true when asking for the target type name.
            result.Append(GetStoreTypeName(manifest, e.ResultType, true));
            result.Append(")");
            return result;
        }

        public override EntityOptions Visit(DbComparisonExpression e)
        {
            switch (e.ExpressionKind)
            {
                // Each comparison kind maps to one SQL operator; any other kind throws.
                case DbExpressionKind.Equals: return TranslateBinary(" = ", e.Left, e.Right);
                case DbExpressionKind.LessThan: return TranslateBinary(" < ", e.Left, e.Right);
                case DbExpressionKind.LessThanOrEquals: return TranslateBinary(" <= ", e.Left, e.Right);
                case DbExpressionKind.GreaterThan: return TranslateBinary(" > ", e.Left, e.Right);
                case DbExpressionKind.GreaterThanOrEquals: return TranslateBinary(" >= ", e.Left, e.Right);
                case DbExpressionKind.NotEquals: return TranslateBinary(" <> ", e.Left, e.Right);
                default: throw EntityExceptionFactory.CreateOperatorNotSupportedException(e.ExpressionKind.ToString());
            }
        }

        public override EntityOptions Visit(DbConstantExpression e)
        {
            // A constant visited on its own always gets isCastOptional false.
            return VisitConstant(e, false);
        }

        public override EntityOptions Visit(DbCrossJoinExpression e)
        {
            // A cross join has no condition, so null is passed.
            return VisitJoinExpression(e.Inputs, e.ExpressionKind, "CROSS JOIN", null);
        }

        public override EntityOptions Visit(DbJoinExpression e)
        {
            string joinString;
            // Only full outer, inner and left outer joins are accepted; any other kind throws.
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.FullOuterJoin: joinString = "FULL OUTER JOIN"; break;
                case DbExpressionKind.InnerJoin: joinString = "INNER JOIN"; break;
                case DbExpressionKind.LeftOuterJoin: joinString = "LEFT OUTER JOIN"; break;
                default: throw EntityExceptionFactory.CreateOperatorNotSupportedException(e.ExpressionKind.ToString());
            }
            // The inputs are listed left then right, so the left input is the leftmost one and is
            // merged if it is itself a join.
            var inputs = new List<DbExpressionBinding>(2) { e.Left, e.Right };
            return VisitJoinExpression(inputs, e.ExpressionKind, joinString, e.JoinCondition);
        }

        /// <summary>
        /// These expression kinds always throw through NotSupported, which reports the kind's name.
        /// </summary>
        public override EntityOptions Visit(DbDerefExpression e) { throw NotSupported(e); }
        public override EntityOptions Visit(DbEntityRefExpression e) { throw NotSupported(e); }
        public override EntityOptions Visit(DbRefExpression e) { throw NotSupported(e); }
        public override EntityOptions Visit(DbRefKeyExpression e) { throw NotSupported(e); }
        public override EntityOptions Visit(DbRelationshipNavigationExpression e) { throw NotSupported(e); }
        public override EntityOptions Visit(DbIsOfExpression e) { throw NotSupported(e); }
        public override EntityOptions Visit(DbOfTypeExpression e) { throw NotSupported(e); }
        public override EntityOptions Visit(DbTreatExpression e) { throw NotSupported(e); }
        public override EntityOptions Visit(DbSkipExpression e) { throw NotSupported(e); }

        public override EntityOptions Visit(DbDistinctExpression e)
        {
            // DISTINCT goes on the argument's statement unless that statement has a LIMIT or an
            // ORDER BY. Otherwise the statement is nested under the alias distinct, which is not
            // added to the symbol table.
            EntityBase result = this.VisitAsStatement(e.Argument);
            if (!IsCompatible(result, e.ExpressionKind))
            {
                SchemaNode fromSymbol;
                TypeUsage inputType = GetElementTypeUsage(e.Argument.ResultType);
                result = CreateNewSelectStatement(result, "distinct", inputType, true, out fromSymbol);
                AddFromSymbol(result, "distinct", fromSymbol, false);
            }
            result.IsDistinct = true;
            return result;
        }

        public override EntityOptions Visit(DbElementExpression e)
        {
            // An element of a collection becomes a scalar subquery in parentheses.
            var result = new CompositeNode();
            result.Append("(");
            result.Append(this.VisitAsStatement(e.Argument));
            result.Append(")");
            return result;
        }

        public override EntityOptions Visit(DbExceptExpression e)
        {
            return VisitSetOperation(e.Left, e.Right, "EXCEPT");
        }

        public override EntityOptions Visit(DbIntersectExpression e)
        {
            return VisitSetOperation(e.Left, e.Right, "INTERSECT");
        }

        public override EntityOptions Visit(DbUnionAllExpression e)
        {
            return VisitSetOperation(e.Left, e.Right, "UNION ALL");
        }

        public override EntityOptions Visit(DbFilterExpression e)
        {
            // A plain filter keeps its predicate as it is; quantifiers reuse the same path with
            // negation.
            return VisitFilterExpression(e.Input, e.Predicate, false);
        }

        public override EntityOptions Visit(DbFunctionExpression e)
        {
            FunctionTranslator translator;
            // Only Edm-namespace functions with a registered translator are delegated. Store
            // functions and untranslated Edm functions are written as name(args).
            if (e.Function.NamespaceName == "Edm" && functionTranslators.TryGetValue(e.Function.Name, out translator))
                return translator(this, e);

            var result = new CompositeNode();
            WriteFunctionName(result, e.Function);
            WriteArguments(e, result);
            return result;
        }

        public override EntityOptions Visit(DbGroupByExpression e)
        {
            SchemaNode fromSymbol;
            // The input is visited first. A statement that already has a select list, GROUP BY,
            // ORDER BY or LIMIT is nested, so the grouping applies to its rows.
            EntityBase result = VisitInputExpression(e.Input.Expression, e.Input.VariableName, e.Input.VariableType, out fromSymbol);
            if (!IsCompatible(result, e.ExpressionKind))
                result = CreateNewSelectStatement(result, e.Input.VariableName, e.Input.VariableType, true, out fromSymbol);

            selectStatementStack.Push(result);
            symbolTable.Push();
            AddFromSymbol(result, e.Input.VariableName, fromSymbol);
            // The group variable maps to the same FROM symbol as the input variable, so aggregate
            // arguments resolve against the input's columns.
            symbolTable.Set(e.Input.GroupVariableName, fromSymbol);

            // The result row type's properties are consumed in order: one per key first, then one
            // per aggregate. Their order must therefore follow the keys and then the aggregates.
            var groupByType = (RowType)GetElementTypeUsage(e.ResultType).EdmType;
            using (IEnumerator<EdmProperty> members = groupByType.Properties.GetEnumerator())
            {
                // Positions the enumerator on the first property before the loops start.
                members.MoveNext();
                string separator = "";
                foreach (DbExpression key in e.Keys)
                {
                    string alias = QuoteIdentifier(members.Current.Name);
                    // Each key is visited once, and the same fragment is appended both to GROUP BY
                    // and to the select list.
                    EntityOptions keySql = key.Accept(this);
                    result.GroupByPart.Append(separator);
                    result.GroupByPart.Append(keySql);
                    result.SelectPart.Append(separator);
                    result.SelectPart.AppendLine();
                    result.SelectPart.Append(keySql);
                    result.SelectPart.Append(" AS ");
                    result.SelectPart.Append(alias);
                    separator = ", ";
                    members.MoveNext();
                }
                foreach (DbAggregate aggregate in e.Aggregates)
                {
                    string alias = QuoteIdentifier(members.Current.Name);
                    result.SelectPart.Append(separator);
                    result.SelectPart.AppendLine();
                    // Only the first argument of each aggregate is visited and passed to
                    // VisitAggregate.
                    result.SelectPart.Append(VisitAggregate(aggregate, aggregate.Arguments[0].Accept(this)));
                    result.SelectPart.Append(" AS ");
                    result.SelectPart.Append(alias);
                    separator = ", ";
                    members.MoveNext();
                }
            }

            // Pops the scope and the statement in reverse order of the pushes above.
            symbolTable.Pop();
            selectStatementStack.Pop();
            return result;
        }

        public override EntityOptions Visit(DbIsEmptyExpression e)
        {
            return TranslateIsEmpty(e, false);
        }

        public override EntityOptions Visit(DbIsNullExpression e)
        {
            return VisitIsNullExpression(e, false);
        }

        public override EntityOptions Visit(DbLikeExpression e)
        {
            var result = new CompositeNode();
            result.Append(e.Argument.Accept(this));
            result.Append(" LIKE ");
            result.Append(e.Pattern.Accept(this));
            // ESCAPE is written only when the escape expression is not a null constant.
            if (e.Escape.ExpressionKind != DbExpressionKind.Null)
            {
                result.Append(" ESCAPE ");
                result.Append(e.Escape.Accept(this));
            }
            return result;
        }

        public override EntityOptions Visit(DbLimitExpression e)
        {
            // LIMIT goes on the argument's statement unless that statement already has one;
            // otherwise the statement is nested under the alias top.
            EntityBase result = this.VisitAsStatement(e.Argument);
            if (!IsCompatible(result, e.ExpressionKind))
            {
                SchemaNode fromSymbol;
                TypeUsage inputType = GetElementTypeUsage(e.Argument.ResultType);
                result = CreateNewSelectStatement(result, "top", inputType, true, out fromSymbol);
                AddFromSymbol(result, "top", fromSymbol, false);
            }
            // A constant count is converted to Int32 with the invariant culture, so a value
            // outside Int32 range throws OverflowException. A non-constant count is visited and
            // handed to the manifest as a fragment.
            var count = e.Limit as DbConstantExpression;
            result.Limit = count != null
                ? manifest.CreateTypeUsageFromSize(Convert.ToInt32(count.Value, CultureInfo.InvariantCulture), e.WithTies)
                : manifest.CreateTypeUsageFromType(e.Limit.Accept(this), e.WithTies);
            return result;
        }

        public override EntityOptions Visit(DbNewInstanceExpression e)
        {
            var rowType = e.ResultType.EdmType as RowType;
            // Any result type other than a row type throws.
            if (rowType == null)
                throw NotSupported(e);

            var result = new CompositeNode();
            string separator = "";
            for (int i = 0; i < e.Arguments.Count; ++i)
            {
                DbExpression argument = e.Arguments[i];
                // A nested row argument also throws, since each argument must be a single column.
                if (argument.ResultType.EdmType is RowType)
                    throw NotSupported(argument);
                result.Append(separator);
                result.AppendLine();
                result.Append(argument.Accept(this));
                result.Append(" AS ");
                // Arguments and row properties are paired by index; for example, the second
                // argument is aliased with the second property's name.
                result.Append(QuoteIdentifier(rowType.Properties[i].Name));
                separator = ", ";
            }
            return result;
        }

        public override EntityOptions Visit(DbNotExpression e)
        {
            var notExpression = e.Argument as DbNotExpression;
            // NOT NOT x is written as x.
            if (notExpression != null)
                return notExpression.Argument.Accept(this);

            var isEmpty = e.Argument as DbIsEmptyExpression;
            if (isEmpty != null)
                return TranslateIsEmpty(isEmpty, true);

            var isNull = e.Argument as DbIsNullExpression;
            if (isNull != null)
                return VisitIsNullExpression(isNull, true);

            var comparison = e.Argument as DbComparisonExpression;
            // NOT (a = b) becomes a <> b; other comparisons keep the general NOT (...) form.
            if (comparison != null && comparison.ExpressionKind == DbExpressionKind.Equals)
                return TranslateBinary(" <> ", comparison.Left, comparison.Right);

            var result = new CompositeNode();
            result.Append(" NOT (");
            result.Append(e.Argument.Accept(this));
            result.Append(")");
            return result;
        }

        public override EntityOptions Visit(DbNullExpression e)
        {
            var result = new CompositeNode();
            result.Append("NULL");
            return result;
        }

        public override EntityOptions Visit(DbParameterReferenceExpression e)
        {
            var result = new CompositeNode();
            // Parameters are written with a colon prefix; for example, parameter p0 becomes :p0.
            result.Append(":" + e.ParameterName);
            return result;
        }

        public override EntityOptions Visit(DbProjectExpression e)
        {
            SchemaNode fromSymbol;
            // Projection merges into its input only when that statement has an empty select list,
            // no GROUP BY and no DISTINCT; otherwise the input is nested.
            EntityBase result = VisitInputExpression(e.Input.Expression, e.Input.VariableName, e.Input.VariableType, out fromSymbol);
            if (!IsCompatible(result, e.ExpressionKind))
                result = CreateNewSelectStatement(result, e.Input.VariableName, e.Input.VariableType, true, out fromSymbol);

            selectStatementStack.Push(result);
            symbolTable.Push();
            AddFromSymbol(result, e.Input.VariableName, fromSymbol);
            // The visited projection becomes the whole select list.
            result.SelectPart.Append(e.Projection.Accept(this));
            symbolTable.Pop();
            selectStatementStack.Pop();
            return result;
        }

        public override EntityOptions Visit(DbPropertyExpression e)
        {
            // The instance is visited first, and the kind of its result decides the form of the
            // column reference.
            EntityOptions instanceSql = e.Instance.Accept(this);
            // Clears the flag that the variable reference just visited set, since the variable is
            // now qualified by a property.
            if (e.Instance is DbVariableReferenceExpression)
                isVarRefSingle = false;

            var joinSymbol = instanceSql as SchemaContainerNode;
            // A join symbol maps property names to its member extents. A complete one yields a
            // pair (join, member) so that a later property can write join.column; an incomplete
            // one yields the member extent itself.
            if (joinSymbol != null)
            {
                if (joinSymbol.IsComplete)
                    return new EntityPair(joinSymbol, joinSymbol.ItemsByName[e.Property.Name]);
                return joinSymbol.ItemsByName[e.Property.Name];
            }

            CompositeNode result;
            var symbolPair = instanceSql as EntityPair;
            // On a pair, a nested join moves the second half forward. A known child column is
            // written as join.column, using the first half's alias.
            if (symbolPair != null)
            {
                var columnJoinSymbol = symbolPair.Second as SchemaContainerNode;
                if (columnJoinSymbol != null)
                {
                    symbolPair.Second = columnJoinSymbol.ItemsByName[e.Property.Name];
                    return symbolPair;
                }
                if (symbolPair.Second.Children.ContainsKey(e.Property.Name))
                {
                    result = new CompositeNode();
                    result.Append(symbolPair.First);
                    result.Append(".");
                    result.Append(symbolPair.Second.Children[e.Property.Name]);
                    return result;
                }
            }

            // Fallback: alias.column, with the column name taken from GetColumnName.
            result = new CompositeNode();
            result.Append(instanceSql);
            result.Append(".");
            result.Append(GetColumnName(e.Property));
            return result;
        }

        public override EntityOptions Visit(DbQuantifierExpression e)
        {
            var result = new CompositeNode();
            // Any becomes EXISTS over the filter. All becomes NOT EXISTS over the filter with its
            // predicate negated, because every row matches p exactly when no row matches NOT p.
            bool negatePredicate = e.ExpressionKind == DbExpressionKind.All;
            result.Append(e.ExpressionKind == DbExpressionKind.Any ? "EXISTS (" : "NOT EXISTS (");
            EntityBase filter = VisitFilterExpression(e.Input, e.Predicate, negatePredicate);
            // The filter statement needs a select list to stand inside EXISTS.
            if (filter.SelectPart.IsEmpty)
                AddDefaultColumns(filter);
            result.Append(filter);
            result.Append(")");
            return result;
        }

        public override EntityOptions Visit(DbScanExpression e)
        {
            // Inside a join, the scan is only the table text, written into the join's FROM clause;
            // elsewhere it becomes a new statement whose FROM is that table.
            if (IsParentAJoin)
            {
                var result = new CompositeNode();
                result.Append(GetTargetSql(e.Target));
                return result;
            }
            EntityBase statement = CreateWriter();
            statement.FromPart.Append(GetTargetSql(e.Target));
            return statement;
        }

        public override EntityOptions Visit(DbSortExpression e)
        {
            SchemaNode fromSymbol;
            EntityBase result = VisitInputExpression(e.Input.Expression, e.Input.VariableName, e.Input.VariableType, out fromSymbol);
            // ORDER BY joins the input statement only if that statement has no select list, GROUP
            // BY, ORDER BY or DISTINCT; a LIMIT does not block it.
            if (!IsCompatible(result, e.ExpressionKind))
                result = CreateNewSelectStatement(result, e.Input.VariableName, e.Input.VariableType, true, out fromSymbol);

            selectStatementStack.Push(result);
            symbolTable.Push();
            AddFromSymbol(result, e.Input.VariableName, fromSymbol);
            string separator = "";
            foreach (DbSortClause sortClause in e.SortOrder)
            {
                result.OrderByPart.Append(separator);
                result.OrderByPart.Append(sortClause.Expression.Accept(this));
                // Sort keys are written in the given order, comma separated, each with ASC or
                // DESC.
                result.OrderByPart.Append(sortClause.Ascending ? " ASC" : " DESC");
                separator = ", ";
            }
            symbolTable.Pop();
            selectStatementStack.Pop();
            return result;
        }

        public override EntityOptions Visit(DbVariableReferenceExpression e)
        {
            isVarRefSingle = true;
            SchemaNode result = symbolTable.Lookup(e.VariableName);
            // A symbol that is not among the current statement's FROM symbols belongs to another
            // statement and is recorded in the current one's OuterNodes.
            if (!CurrentSelectStatement.FromNodes.Contains(result))
                CurrentSelectStatement.OuterNodes[result] = true;
            return result;
        }

        #endregion

        #region statement building

        private EntityOptions VisitBinaryExpression(string op, DbExpressionKind kind, DbExpression left, DbExpression right)
        {
            var result = new CompositeNode();
            bool isFirst = true;
            // Each operand returned by ExpressionFlattener.Flatten is written through
            // AppendOperand and joined by op, so operator operands get parentheses.
            foreach (DbExpression argument in ExpressionFlattener.Flatten(kind, left, right))
            {
                if (!isFirst) result.Append(op);
                isFirst = false;
                AppendOperand(argument, result);
            }
            return result;
        }

        private EntityOptions VisitIsNullExpression(DbIsNullExpression e, bool negate)
        {
            var result = new CompositeNode();
            result.Append(e.Argument.Accept(this));
            // negate selects IS NOT NULL; Visit(DbNotExpression) uses it for NOT IsNull.
            result.Append(negate ? " IS NOT NULL" : " IS NULL");
            return result;
        }

        private EntityOptions VisitAggregate(DbAggregate aggregate, EntityOptions argument)
        {
            var functionAggregate = aggregate as DbFunctionAggregate;
            // Only function aggregates are supported; any other DbAggregate throws.
            if (functionAggregate == null)
                throw EntityExceptionFactory.CreateOperatorNotSupportedException(aggregate.GetType().Name);

            var result = new CompositeNode();
            string name;
            // An Edm aggregate uses its store spelling from aggregateNames when there is one;
            // everything else goes through WriteFunctionName.
            if (functionAggregate.Function.NamespaceName == "Edm" && aggregateNames.TryGetValue(functionAggregate.Function.Name, out name))
                result.Append(name);
            else
                WriteFunctionName(result, functionAggregate.Function);
            result.Append("(");
            // DISTINCT goes inside the call, as in COUNT(DISTINCT x).
            if (functionAggregate.Distinct)
                result.Append("DISTINCT ");
            result.Append(argument);
            result.Append(")");
            return result;
        }

        private EntityBase VisitFilterExpression(DbExpressionBinding input, DbExpression predicate, bool negatePredicate)
        {
            SchemaNode fromSymbol;
            EntityBase result = VisitInputExpression(input.Expression, input.VariableName, input.VariableType, out fromSymbol);
            // A filter merges into its input only when that statement has no select list, WHERE,
            // GROUP BY or LIMIT. For example, filtering a projection yields SELECT ... FROM (
            // SELECT ... ) AS x WHERE ..., where x is the input variable.
            if (!IsCompatible(result, DbExpressionKind.Filter))
                result = CreateNewSelectStatement(result, input.VariableName, input.VariableType, true, out fromSymbol);

            selectStatementStack.Push(result);
            symbolTable.Push();
            AddFromSymbol(result, input.VariableName, fromSymbol);
            // For All quantifiers the predicate is wrapped as NOT (p).
            if (negatePredicate) result.WherePart.Append("NOT (");
            result.WherePart.Append(predicate.Accept(this));
            if (negatePredicate) result.WherePart.Append(")");
            symbolTable.Pop();
            selectStatementStack.Pop();
            return result;
        }

        private EntityOptions VisitJoinExpression(IList<DbExpressionBinding> inputs, DbExpressionKind joinKind, string joinString, DbExpression joinCondition)
        {
            EntityBase result;
            // A join visited as the leftmost input of another join writes into the outer
            // statement. Otherwise it starts its own statement with a JoinNodes list and pushes
            // that statement.
            if (!IsParentAJoin)
            {
                result = CreateWriter();
                result.JoinNodes = new List<SchemaNode>();
                selectStatementStack.Push(result);
            }
            else
            {
                result = CurrentSelectStatement;
            }

            symbolTable.Push();
            string separator = "";
            bool isLeftMostInput = true;
            foreach (DbExpressionBinding input in inputs)
            {
                // Each input after the first starts on a new line after the join keyword; the
                // first input gets only a space.
                if (separator.Length != 0)
                    result.FromPart.AppendLine();
                result.FromPart.Append(separator + " ");
                // Scans and a leftmost nested join are written straight into this FROM clause;
                // other inputs build their own statement, which is then nested.
                bool needsJoinContext = input.Expression.ExpressionKind == DbExpressionKind.Scan
                    || (isLeftMostInput && IsJoinExpression(input.Expression));
                isParentAJoinStack.Push(needsJoinContext);
                // Marks where this input's FROM symbols begin, so that the symbols of a merged
                // nested join can be gathered afterwards.
                int fromSymbolStart = result.FromNodes.Count;
                EntityOptions fromExtentFragment = input.Expression.Accept(this);
                isParentAJoinStack.Pop();
                ProcessJoinInputResult(fromExtentFragment, result, input, fromSymbolStart);
                separator = joinString;
                isLeftMostInput = false;
            }

            if (joinCondition != null)
            {
                result.FromPart.Append(" ON ");
                // The ON condition is not a join input, so a scan inside it builds its own
                // statement.
                isParentAJoinStack.Push(false);
                result.FromPart.Append(joinCondition.Accept(this));
                isParentAJoinStack.Pop();
            }

            symbolTable.Pop();
            // The join stack is back to its state on entry here, so this pops the statement only
            // if this call pushed it.
            if (!IsParentAJoin)
                selectStatementStack.Pop();
            return result;
        }

        private void ProcessJoinInputResult(EntityOptions fromExtentFragment, EntityBase result, DbExpressionBinding input, int fromSymbolStart)
        {
            SchemaNode fromSymbol = null;
            // A different fragment means the input was not merged: it is a nested statement, a
            // bare table or another extent.
            if (result != fromExtentFragment)
            {
                var statement = fromExtentFragment as EntityBase;
                if (statement != null)
                {
                    // A nested statement without a select list gets default columns. Its column
                    // list is kept on a complete join symbol when the input is a join, or when the
                    // statement's first FROM symbol is a join symbol.
                    if (statement.SelectPart.IsEmpty)
                    {
                        List<SchemaNode> columns = AddDefaultColumns(statement);
                        if (IsJoinExpression(input.Expression))
                        {
                            var newJoinSymbol = new SchemaContainerNode(input.VariableName, input.VariableType, statement.FromNodes);
                            newJoinSymbol.IsComplete = true;
                            newJoinSymbol.ColumnList = columns;
                            fromSymbol = newJoinSymbol;
                        }
                        else
                        {
                            var oldJoinSymbol = statement.FromNodes[0] as SchemaContainerNode;
                            if (oldJoinSymbol != null)
                            {
                                var newJoinSymbol = new SchemaContainerNode(input.VariableName, input.VariableType, oldJoinSymbol.Items);
                                newJoinSymbol.IsComplete = true;
                                newJoinSymbol.ColumnList = columns;
                                newJoinSymbol.FlattenedItems = oldJoinSymbol.FlattenedItems;
                                fromSymbol = newJoinSymbol;
                            }
                        }
                    }
                    result.FromPart.Append(" (");
                    result.FromPart.Append(statement);
                    result.FromPart.Append(" )");
                }
                else if (input.Expression is DbScanExpression)
                {
                    // A scan in join context returned only the table text, which is written as it
                    // is.
                    result.FromPart.Append(fromExtentFragment);
                }
                else
                {
                    WrapNonQueryExtent(result, fromExtentFragment, input.Expression.ExpressionKind);
                }

                // Any input that was not given a join symbol is named by a plain symbol for its
                // variable.
                if (fromSymbol == null)
                    fromSymbol = new SchemaNode(input.VariableName, input.VariableType);
                AddFromSymbol(result, input.VariableName, fromSymbol);
                // JoinNodes keeps each input's symbol in order; VisitInputExpression later uses
                // that list as FlattenedItems.
                result.JoinNodes.Add(fromSymbol);
            }
            else
            {
                // The input was a join written into this statement: its extents become one
                // join symbol.
                var extents = new List<SchemaNode>();
                // Example: if FromNodes held 2 symbols before a nested join added 2 more, entries
                // 2 and 3 are removed and replaced by one join symbol for the input variable.
                for (int i = fromSymbolStart; i < result.FromNodes.Count; ++i)
                    extents.Add(result.FromNodes[i]);
                result.FromNodes.RemoveRange(fromSymbolStart, result.FromNodes.Count - fromSymbolStart);
                fromSymbol = new SchemaContainerNode(input.VariableName, input.VariableType, extents);
                result.FromNodes.Add(fromSymbol);
                // The variable is bound directly here, because AddFromSymbol is not called on this
                // path.
                symbolTable.Set(input.VariableName, fromSymbol);
            }
        }

        private EntityBase VisitInputExpression(DbExpression inputExpression, string inputVarName, TypeUsage inputVarType, out SchemaNode fromSymbol)
        {
            // A fragment that is not a statement is wrapped into a new statement's FROM.
            EntityOptions fragment = inputExpression.Accept(this);
            EntityBase result = fragment as EntityBase;
            if (result == null)
            {
                result = CreateWriter();
                WrapNonQueryExtent(result, fragment, inputExpression.ExpressionKind);
            }

            // With 0 FROM symbols a new symbol is made for the variable, with 1 that symbol is
            // reused, and with more they are collapsed into one join symbol that replaces them.
            // The caller therefore always sees at most one FROM symbol.
            if (result.FromNodes.Count == 0)
            {
                fromSymbol = new SchemaNode(inputVarName, inputVarType);
            }
            else if (result.FromNodes.Count == 1)
            {
                fromSymbol = result.FromNodes[0];
            }
            else
            {
                var joinSymbol = new SchemaContainerNode(inputVarName, inputVarType, result.FromNodes);
                joinSymbol.FlattenedItems = result.JoinNodes;
                fromSymbol = joinSymbol;
                result.FromNodes.Clear();
                result.FromNodes.Add(fromSymbol);
            }
            return result;
        }

        private static void WrapNonQueryExtent(EntityBase result, EntityOptions fragment, DbExpressionKind expressionKind)
        {
            // Function extents are written as they are; anything else is put in parentheses.
            if (expressionKind == DbExpressionKind.Function)
            {
                result.FromPart.Append(fragment);
            }
            else
            {
                result.FromPart.Append(" (");
                result.FromPart.Append(fragment);
                result.FromPart.Append(")");
            }
        }

        private EntityBase CreateNewSelectStatement(EntityBase oldStatement, string inputVarName, TypeUsage inputVarType, bool finalizeOldStatement, out SchemaNode fromSymbol)
        {
            fromSymbol = null;
            // Before nesting, an empty select list on the old statement is filled with default
            // columns. If its first FROM symbol is a join symbol, the new symbol keeps that join's
            // members, flattened items and column list.
            if (finalizeOldStatement && oldStatement.SelectPart.IsEmpty)
            {
                List<SchemaNode> columns = AddDefaultColumns(oldStatement);
                var oldJoinSymbol = oldStatement.FromNodes[0] as SchemaContainerNode;
                if (oldJoinSymbol != null)
                {
                    var newJoinSymbol = new SchemaContainerNode(inputVarName, inputVarType, oldJoinSymbol.Items);
                    newJoinSymbol.IsComplete = true;
                    newJoinSymbol.ColumnList = columns;
                    newJoinSymbol.FlattenedItems = oldJoinSymbol.FlattenedItems;
                    fromSymbol = newJoinSymbol;
                }
            }
            if (fromSymbol == null)
                fromSymbol = new SchemaNode(inputVarName, inputVarType);

            // The old statement becomes the derived table ( old ); the caller adds the AS alias
            // through AddFromSymbol.
            EntityBase statement = CreateWriter();
            statement.FromPart.Append("( ");
            statement.FromPart.Append(oldStatement);
            statement.FromPart.AppendLine();
            statement.FromPart.Append(") ");
            return statement;
        }

        private void AddFromSymbol(EntityBase statement, string inputVarName, SchemaNode fromSymbol)
        {
            // Also binds the variable in the symbol table.
            AddFromSymbol(statement, inputVarName, fromSymbol, true);
        }

        private void AddFromSymbol(EntityBase statement, string inputVarName, SchemaNode fromSymbol, bool addToSymbolTable)
        {
            // The symbol is added to FROM with an AS alias only when it is not already the first
            // FROM symbol, which is the case when VisitInputExpression reused the merged
            // statement's symbol. The name is bound either way unless addToSymbolTable is false.
            if (statement.FromNodes.Count == 0 || fromSymbol != statement.FromNodes[0])
            {
                statement.FromNodes.Add(fromSymbol);
                statement.FromPart.Append(" AS ");
                statement.FromPart.Append(fromSymbol);
                // Records the alias name in the case-insensitive set AllExtentNames.
                allExtentNames[fromSymbol.Name] = 0;
            }
            if (addToSymbolTable)
                symbolTable.Set(inputVarName, fromSymbol);
        }

        /// <summary>
        /// Writes every column of the FROM extents as the select list, renaming columns whose
        /// names repeat.
        /// </summary>
        private List<SchemaNode> AddDefaultColumns(EntityBase statement)
        {
            // Shared across all FROM symbols, so a name repeated between extents is found
            // regardless of case.
            var columnList = new List<SchemaNode>();
            var columnDictionary = new Dictionary<string, SchemaNode>(StringComparer.OrdinalIgnoreCase);
            string separator = "";
            foreach (SchemaNode symbol in statement.FromNodes)
                AddColumns(statement, symbol, columnList, columnDictionary, ref separator);
            return columnList;
        }

        private void AddColumns(EntityBase statement, SchemaNode symbol, List<SchemaNode> columnList, Dictionary<string, SchemaNode> columnDictionary, ref string separator)
        {
            var joinSymbol = symbol as SchemaContainerNode;
            if (joinSymbol != null)
            {
                // An incomplete join symbol recurses into its member extents, skipping members
                // with no type or with a primitive type. A complete one writes the columns already
                // chosen for it.
                if (!joinSymbol.IsComplete)
                {
                    foreach (SchemaNode extent in joinSymbol.Items)
                    {
                        if (extent.TypeUsage == null || extent.TypeUsage.EdmType is PrimitiveType)
                            continue;
                        AddColumns(statement, extent, columnList, columnDictionary, ref separator);
                    }
                }
                else
                {
                    foreach (SchemaNode joinColumn in joinSymbol.ColumnList)
                    {
                        // Written as join.column with no AS, reusing the column symbols of the
                        // nested statement.
                        statement.SelectPart.Append(separator);
                        statement.SelectPart.Append(symbol);
                        statement.SelectPart.Append(".");
                        statement.SelectPart.Append(joinColumn);
                        AddColumnName(joinColumn.Name, joinColumn, columnDictionary);
                        columnList.Add(joinColumn);
                        separator = ", ";
                    }
                }
                return;
            }

            // A plain extent writes one alias.column AS name entry per EdmProperty of its type; a
            // non-structural type yields none.
            foreach (EdmProperty property in GetProperties(symbol.TypeUsage))
            {
                string name = property.Name;
                // Every column name seen is recorded in AllColumnNames.
                allColumnNames[name] = 0;
                SchemaNode columnSymbol;
                // A column symbol is created once per extent and name and reused on later calls,
                // so repeated default selects share it.
                if (!symbol.Children.TryGetValue(name, out columnSymbol))
                {
                    columnSymbol = new SchemaNode(name, null);
                    symbol.Children.Add(name, columnSymbol);
                }
                statement.SelectPart.Append(separator);
                statement.SelectPart.Append(symbol);
                statement.SelectPart.Append(".");
                statement.SelectPart.Append(GetColumnName(property));
                statement.SelectPart.Append(" AS ");
                statement.SelectPart.Append(columnSymbol);
                AddColumnName(name, columnSymbol, columnDictionary);
                columnList.Add(columnSymbol);
                separator = ", ";
            }
        }

        private static void AddColumnName(string name, SchemaNode column, Dictionary<string, SchemaNode> columnDictionary)
        {
            SchemaNode existing;
            // Example: if extents A and B both have Id (or one has ID, since case is ignored), the
            // second lookup finds the first, and both column symbols are flagged IsResolved; the
            // first one seen stays in the dictionary.
            if (columnDictionary.TryGetValue(name, out existing))
            {
                existing.IsResolved = true;
                column.IsResolved = true;
            }
            else
            {
                columnDictionary[name] = column;
            }
        }

        private static bool IsCompatible(EntityBase result, DbExpressionKind expressionKind)
        {
            // Lists, for each operator, which clauses of the input statement must still be empty
            // for the operator to merge into it instead of nesting it; any other kind throws.
            switch (expressionKind)
            {
                case DbExpressionKind.Distinct:
                    return result.Limit == null && result.OrderByPart.IsEmpty;
                case DbExpressionKind.Filter:
                    return result.SelectPart.IsEmpty && result.WherePart.IsEmpty && result.GroupByPart.IsEmpty && result.Limit == null;
                case DbExpressionKind.GroupBy:
                    return result.SelectPart.IsEmpty && result.GroupByPart.IsEmpty && result.OrderByPart.IsEmpty && result.Limit == null;
                case DbExpressionKind.Limit:
                // Limit and Element only need the statement to have no LIMIT yet.
                case DbExpressionKind.Element:
                    return result.Limit == null;
                case DbExpressionKind.Project:
                    return result.SelectPart.IsEmpty && result.GroupByPart.IsEmpty && !result.IsDistinct;
                case DbExpressionKind.Sort:
                    return result.SelectPart.IsEmpty && result.GroupByPart.IsEmpty && result.OrderByPart.IsEmpty && !result.IsDistinct;
                default:
                    throw EntityExceptionFactory.CreateOperatorNotSupportedException(expressionKind.ToString());
            }
        }

        private static bool IsJoinExpression(DbExpression e)
        {
            // Only these four join kinds count as joins.
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.CrossJoin:
                case DbExpressionKind.FullOuterJoin:
                case DbExpressionKind.InnerJoin:
                case DbExpressionKind.LeftOuterJoin:
                    return true;
                default:
                    return false;
            }
        }

        private static bool IsComplexExpression(DbExpression e)
        {
            // Constants, parameters, properties, function calls and NULL need no parentheses as
            // operands; everything else, including comparisons and CASE, does.
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Constant:
                case DbExpressionKind.ParameterReference:
                case DbExpressionKind.Property:
                case DbExpressionKind.Function:
                case DbExpressionKind.Null:
                    return false;
                default:
                    return true;
            }
        }

        private static TypeUsage GetElementTypeUsage(TypeUsage type)
        {
            // A collection yields its element type; any other type comes back unchanged.
            var collection = type.EdmType as CollectionType;
            return collection != null ? collection.TypeUsage : type;
        }

        private static IEnumerable<EdmProperty> GetProperties(TypeUsage type)
        {
            // Yields nothing for non-structural types and skips members that are not EdmProperty,
            // such as navigation properties.
            var structural = type.EdmType as StructuralType;
            if (structural == null)
                yield break;
            foreach (EdmMember member in structural.Members)
            {
                var property = member as EdmProperty;
                if (property != null)
                    yield return property;
            }
        }

        /// <summary>
        /// The quoted table name of an entity set, or its defining query in parentheses.
        /// </summary>
        internal string GetTargetSql(EntitySetBase entitySet)
        {
            // A DefiningQuery on the set replaces the table, and its text is used in parentheses
            // as a derived table.
            string definingQuery = GetMetadataValue(entitySet, "DefiningQuery");
            if (!String.IsNullOrEmpty(definingQuery))
                return "(" + definingQuery + ")";
            return QuoteIdentifier(GetEntitySetName(entitySet));
        }

        private static string GetMetadataValue(MetadataItem item, string name)
        {
            MetadataProperty property;
            // The lookup is case-sensitive; a missing property, a null value or a non-string value
            // all give null.
            if (item.MetadataProperties.TryGetValue(name, false, out property) && property.Value != null)
                return property.Value as string;
            return null;
        }

        private void WriteFunctionName(CompositeNode result, EdmFunction function)
        {
            // Edm functions are written upper-cased, so Concat becomes CONCAT. Store functions use
            // StoreFunctionNameAttribute when it is set and are quoted unless marked built-in.
            if (function.NamespaceName == "Edm")
            {
                result.Append(function.Name.ToUpperInvariant());
                return;
            }
            string storeName = GetMetadataValue(function, "StoreFunctionNameAttribute");
            string name = String.IsNullOrEmpty(storeName) ? function.Name : storeName;
            MetadataProperty builtIn;
            // true.Equals matches only a boxed bool true; any other value, including the string
            // "true", counts as not built-in.
            if (function.MetadataProperties.TryGetValue("BuiltInAttribute", false, out builtIn) && true.Equals(builtIn.Value))
                result.Append(name);
            else
                result.Append(QuoteIdentifier(name));
        }

        private void WriteArguments(DbFunctionExpression e, CompositeNode result)
        {
            // Arguments are written comma separated in order; no arguments gives ().
            result.Append("(");
            string separator = "";
            foreach (DbExpression argument in e.Arguments)
            {
                result.Append(separator);
                result.Append(argument.Accept(this));
                separator = ", ";
            }
            result.Append(")");
        }

        private static NotSupportedException NotSupported(DbExpression e)
        {
            // Reports the expression kind, while Visit(DbExpression) reports the CLR type name.
            return EntityExceptionFactory.CreateUnsupportedExpressionException(e.ExpressionKind.ToString());
        }

        #endregion
    }
}
