using System;
using System.Linq.Expressions;

namespace Briteria.Storage.Helpers
{
    // Joins Where predicates with OR (sqlite-net translates the joined body).
    public static class PredicateBuilder
    {
        /// <summary>
        /// Starting value for a chain of Or calls; if no clause is added, the filter matches
        /// nothing.
        /// </summary>
        public static Expression<Func<T, bool>> False<T>()
        {
            return f => false;
        }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> expr1, Expression<Func<T, bool>> expr2)
        {
            // Rebinds expr2's parameter to expr1's so the joined body uses one parameter.
            // Otherwise the lambda would refer to an unbound parameter and could not be compiled
            // or translated.
            var body2 = new ReplaceParameter(expr2.Parameters[0], expr1.Parameters[0]).Visit(expr2.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(expr1.Body, body2), expr1.Parameters);
        }

        private class ReplaceParameter : ExpressionVisitor
        {
            private readonly ParameterExpression _from, _to;

            public ReplaceParameter(ParameterExpression from, ParameterExpression to)
            {
                _from = from;
                _to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == _from ? _to : base.VisitParameter(node);
            }
        }
    }
}
