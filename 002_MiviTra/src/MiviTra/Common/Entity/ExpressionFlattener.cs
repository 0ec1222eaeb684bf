/*
 * Flattens nested Or, And, Plus or Multiply trees into their operands in left-to-right order, so
 * (a + b) + c yields a, b, c; other kinds pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data.Common.CommandTrees;

namespace MiviTra.Common.Entity
{
	internal class ExpressionFlattener
	{
		#region static ctor

		// expression kinds whose nested operands of the same kind are flattened
		private static readonly HashSet<DbExpressionKind> _kindsToCheck =
			new HashSet<DbExpressionKind>(new[]
         {
            DbExpressionKind.Or,
            DbExpressionKind.And,
			DbExpressionKind.Plus,
			DbExpressionKind.Multiply
         });

		#endregion

		internal static IEnumerable<DbExpression> Flatten(DbExpression d)
		{
			return Flatten(d.ExpressionKind, d);
		}

		internal static IEnumerable<DbExpression> Flatten(DbExpressionKind kind, params DbExpression[] exprs)
		{
			// Other kinds return the given array itself, so Flatten(d) then yields just d.
			if (!_kindsToCheck.Contains(kind))
			{
				return exprs;
			}

			var result = new List<DbExpression>();
			foreach (var expression in exprs)
			{
				ExpressionCheck(kind, result, expression);
			}
			return result;
		}
		
		private static void ExpressionCheck(DbExpressionKind kind, List<DbExpression> result, DbExpression expression)
		{
			// A node of another kind stays whole: flattening (a Or b) And c by And gives a Or b,
			// then c.
			if (expression.ExpressionKind != kind)
			{
				result.Add(expression);
			}
			else
			{
				var b = expression as DbBinaryExpression;
				if (b != null)
				{
					ExpressionCheck(kind, result, b.Left);
					ExpressionCheck(kind, result, b.Right);
				}
				else
				{
					// Plus and Multiply nodes are arithmetic, with their operands in the first two
					// arguments.
					var a = (DbArithmeticExpression)expression;

					ExpressionCheck(kind, result, a.Arguments[0]);
					ExpressionCheck(kind, result, a.Arguments[1]);
				}
			}
		}
	
   }
}
