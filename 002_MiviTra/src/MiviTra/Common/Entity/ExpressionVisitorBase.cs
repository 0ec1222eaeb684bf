/*
 * Walks an Entity Framework DbExpression tree depth-first, visiting each node's child expressions
 * in a fixed order, so subclasses override only the nodes or hooks they need. Every child visit
 * goes through VisitSubExpression, whose Accept call dispatches back to the Visit overload for the
 * child's runtime type. Node lists go through VisitAggregateList. Binding nodes call
 * VisitBindingChildren on their input before the expressions that use the bound variable, and
 * AfterBindingChildren after them. Group-by adds its own EnterGroupBinding and ExitGroupBinding
 * pair. Leaf nodes only check for null, and an expression type with no specific overload reaches
 * the generic Visit, which throws.
 */
using System;
using System.Collections.Generic;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;

namespace MiviTra.Common.Entity
{
    /// <summary>
    /// Implements generic traversal of a DbExpressionTree
    /// </summary>
    internal abstract class ExpressionVisitorBase : DbExpressionVisitor
    {
        /// <summary>
        /// This is the fallback for expression types that have no overload below. It throws a
        /// NotSupportedException naming the full CLR type, built through EntityExceptionFactory so
        /// it is logged before the throw.
        /// </summary>
        public override void Visit(DbExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            throw EntityExceptionFactory.CreateUnsupportedExpressionException(expression.GetType().FullName);
        }
        /// <summary>
        /// Constant, null, variable-reference and parameter-reference nodes are leaves, so each
        /// only checks for null.
        /// </summary>
        public override void Visit(DbConstantExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");
        }
        public override void Visit(DbNullExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");
        }
        public override void Visit(DbVariableReferenceExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");
        }
        public override void Visit(DbParameterReferenceExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");
        }

        public override void Visit(DbFunctionExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");
            // Only the argument list is descended into, left to right.
            VisitAggregateList(expression.Arguments);
        }
        public override void Visit(DbPropertyExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            // Instance can be null, so it is checked here. Passing null on would make
            // VisitSubExpression's null check throw.
            if (expression.Instance != null)
            {
                VisitSubExpression(expression.Instance);
            }
        }

        // Subclasses of DbBinaryExpression
        public override void Visit(DbComparisonExpression expression) { VisitBinaryChildren(expression); }
        public override void Visit(DbLikeExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            // Children are visited in the order argument, pattern, escape. Each goes through
            // VisitSubExpression, so any of them being null throws ArgumentNullException-style
            // errors from ArgumentCheck.
            VisitSubExpression(expression.Argument);
            VisitSubExpression(expression.Pattern);
            VisitSubExpression(expression.Escape);
        }

        public override void Visit(DbLimitExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            // The limited input is visited first, then the limit count.
            VisitSubExpression(expression.Argument);
            VisitSubExpression(expression.Limit);
        }

        // Subclasses of DbUnaryExpression
        public override void Visit(DbIsNullExpression expression) { VisitUnaryChildren(expression); }

        // Subclasses of DbArithmeticExpression
        public override void Visit(DbArithmeticExpression expression) { VisitAggregateList(ArgumentCheck.NotNull(expression, "expression").Arguments); }

        // more subclasses of DbBinaryExpression
        public override void Visit(DbAndExpression expression) { VisitBinaryChildren(expression); }
        public override void Visit(DbOrExpression expression) { VisitBinaryChildren(expression); }

        // more subclasses of DbUnaryExpression
        public override void Visit(DbNotExpression expression) { VisitUnaryChildren(expression); }
        public override void Visit(DbDistinctExpression expression) { VisitUnaryChildren(expression); }
        public override void Visit(DbElementExpression expression) { VisitUnaryChildren(expression); }
        public override void Visit(DbIsEmptyExpression expression) { VisitUnaryChildren(expression); }

        // more subclasses of DbBinaryExpression
        public override void Visit(DbUnionAllExpression expression) { VisitBinaryChildren(expression); }
        public override void Visit(DbIntersectExpression expression) { VisitBinaryChildren(expression); }
        public override void Visit(DbExceptExpression expression) { VisitBinaryChildren(expression); }

        // more subclasses of DbUnaryExpression
        public override void Visit(DbOfTypeExpression expression) { VisitUnaryChildren(expression); }
        public override void Visit(DbTreatExpression expression) { VisitUnaryChildren(expression); }
        public override void Visit(DbCastExpression expression) { VisitUnaryChildren(expression); }
        public override void Visit(DbIsOfExpression expression) { VisitUnaryChildren(expression); }

        // DbCaseExpression
        public override void Visit(DbCaseExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            // Every When condition is visited first, then every Then result, then Else; the pairs
            // are not interleaved. For example, CASE WHEN a THEN x WHEN b THEN y ELSE z visits a,
            // b, x, y, z.
            VisitAggregateList(expression.When);
            VisitAggregateList(expression.Then);
            VisitSubExpression(expression.Else);
        }

        // subclasses of DbUnaryExpression
        public override void Visit(DbRefExpression expression) { VisitUnaryChildren(expression); }
        public override void Visit(DbRelationshipNavigationExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            // Only the navigation source is an expression child, so it is the only node visited.
            VisitSubExpression(expression.NavigationSource);
        }

        public override void Visit(DbDerefExpression expression) { VisitUnaryChildren(expression); }
        public override void Visit(DbRefKeyExpression expression) { VisitUnaryChildren(expression); }
        public override void Visit(DbEntityRefExpression expression) { VisitUnaryChildren(expression); }

        public override void Visit(DbScanExpression expression)
        {
            // A scan names an entity set and has no child expressions.
            ArgumentCheck.NotNull(expression, "expression");
            // leaf node
        }

        // some binding expressions which get binding method overrides
        public override void Visit(DbFilterExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            // visit binding
            VisitBindingChildren(expression.Input);
            // The predicate is visited between the two binding hooks, so overrides see it while
            // the input variable is in scope.
            VisitSubExpression(expression.Predicate);
            AfterBindingChildren(expression.Input);
        }

        public override void Visit(DbProjectExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            // visit input
            VisitBindingChildren(expression.Input);
            VisitSubExpression(expression.Projection);
            AfterBindingChildren(expression.Input);
        }

        // Special bindings
        public override void Visit(DbCrossJoinExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            // visit binding
            foreach (var input in expression.Inputs)
            {
                VisitBindingChildren(input);
            }

            // visit binding end.
            foreach (var input in expression.Inputs)
            {
                AfterBindingChildren(input);
            }
        }

        public override void Visit(DbJoinExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            // visit inputs
            VisitBindingChildren(expression.Left);
            VisitBindingChildren(expression.Right);
            // The join condition refers to both inputs, so it is visited after both are bound and
            // before either after-hook runs.
            VisitSubExpression(expression.JoinCondition);

            // visit inputs ends.
            AfterBindingChildren(expression.Left);
            AfterBindingChildren(expression.Right);
        }

        public override void Visit(DbApplyExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            // visit inputs
            VisitBindingChildren(expression.Input);
            // The apply side is visited as a plain expression inside the input's scope. No binding
            // hooks fire for it.
            if (expression.Apply != null)
            {
                VisitSubExpression(expression.Apply.Expression);
            }
            AfterBindingChildren(expression.Input);
        }

        public override void Visit(DbGroupByExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            // visit group binding
            VisitGroupBindingChildren(expression.Input);
            VisitAggregateList(expression.Keys);
            EnterGroupBinding(expression.Input);
            VisitAggregateList(expression.Aggregates);
            ExitGroupBinding(expression.Input);
        }

        public override void Visit(DbSkipExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            // visit input
            VisitBindingChildren(expression.Input);
            foreach (DbSortClause clause in expression.SortOrder)
            {
                VisitSubExpression(clause.Expression);
            }
            AfterBindingChildren(expression.Input);
            // Count is visited after AfterBindingChildren, outside the input's scope, since it
            // does not depend on the bound variable.
            VisitSubExpression(expression.Count);

        }

        public override void Visit(DbSortExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            // visit input
            VisitBindingChildren(expression.Input);
            // Sort keys are visited in list order while the input is bound.
            for (var i = 0; i < expression.SortOrder.Count; i++)
            {
                VisitSubExpression(expression.SortOrder[i].Expression);
            }
            AfterBindingChildren(expression.Input);
        }

        public override void Visit(DbQuantifierExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");

            // visit input
            VisitBindingChildren(expression.Input);
            // The quantifier predicate is visited inside the input's scope, in the same shape as a
            // filter.
            VisitSubExpression(expression.Predicate);
            AfterBindingChildren(expression.Input);
        }

        #region Type-specific bindings.

        /// <summary>
        /// Type-specific binding visit.
        /// </summary>
        /// <param name="expressionBinding"></param>
        protected virtual void VisitBindingChildren(DbExpressionBinding expressionBinding)
        {
            // By default only the bound expression is visited. Overrides can also record the
            // binding's variable before calling base.
            ArgumentCheck.NotNull(expressionBinding, "binding");
            VisitSubExpression(expressionBinding.Expression);
        }

        /// <summary>
        /// A no-op hook that runs after every expression depending on the binding, giving overrides
        /// a place to undo what VisitBindingChildren set up.
        /// </summary>
        protected virtual void AfterBindingChildren(DbExpressionBinding expressionBinding)
        {
        }
        protected virtual void VisitGroupBindingChildren(DbGroupExpressionBinding groupExpressionBinding)
        {
            ArgumentCheck.NotNull(groupExpressionBinding, "binding");
            // Like VisitBindingChildren, this visits only the group input's expression.
            VisitSubExpression(groupExpressionBinding.Expression);
        }


        /// <summary>
        /// A no-op hook that runs just before the aggregates of a group-by.
        /// </summary>
        protected virtual void EnterGroupBinding(DbGroupExpressionBinding groupExpressionBinding)
        {
        }


        /// <summary>
        /// A no-op hook that runs just after the aggregates of a group-by.
        /// </summary>
        protected virtual void ExitGroupBinding(DbGroupExpressionBinding groupExpressionBinding)
        {
        }

        #endregion

        #region Overridable functions so that we can override pre- and post-traversal behavior for node lists.

        /// <summary>
        /// This is the single dispatch point for every child. Accept calls back into the Visit
        /// overload for the node's runtime type, so overriding here wraps pre- and post-actions
        /// around each node. A null expression throws.
        /// </summary>
        public virtual void VisitSubExpression( DbExpression expression )
        {
            ArgumentCheck.NotNull(expression, "expression");
            expression.Accept(this);
        }

        public virtual void VisitAggregateList( IList<DbExpression> expressionList )
        {
            ArgumentCheck.NotNull(expressionList, "expressionList");
            // Children are visited by index in list order. An empty list visits nothing, while a
            // null list throws.
            for (var i = 0; i < expressionList.Count; i++)
            {
                VisitSubExpression(expressionList[i]);
            }
        }

        public virtual void VisitAggregateList( IList<DbAggregate> aggregates )
        {
            ArgumentCheck.NotNull(aggregates, "aggregates");
            for (var i = 0; i < aggregates.Count; i++)
            {
                // Each aggregate goes through VisitAggregate, which visits that aggregate's
                // argument expressions.
                VisitAggregate(aggregates[i]);
            }
        }

        public virtual void VisitAggregate( DbAggregate aggregate )
        {
            // Only the aggregate's arguments are expressions, so they are what gets visited.
            VisitAggregateList(ArgumentCheck.NotNull(aggregate, "aggregate").Arguments);
        }

        protected virtual void EnterFunctionBody(EdmFunction function, DbExpression body)
        {
            // The base implementation only rejects a null function or body. Overrides supply any
            // real behavior.
            ArgumentCheck.NotNull(function, "function");
            ArgumentCheck.NotNull(body, "body");
        }

        /// <summary>
        /// A no-op counterpart to EnterFunctionBody.
        /// </summary>
        protected virtual void ExitFunctionBody(EdmFunction function, DbExpression body)
        {
        }

        #endregion

        // subclasses of DbBinaryExpression
        protected virtual void VisitBinaryChildren(DbBinaryExpression expression)
        {
            ArgumentCheck.NotNull(expression, "expression");
            // The left operand is visited before the right.
            VisitSubExpression(expression.Left);
            VisitSubExpression(expression.Right);
        }

        // subclasses of DbUnaryExpression
        protected virtual void VisitUnaryChildren(DbUnaryExpression expression)
        {
            // The single argument is visited after the null check on the node itself.
            VisitSubExpression(ArgumentCheck.NotNull(expression, "expression").Argument);
        }

    }
}
