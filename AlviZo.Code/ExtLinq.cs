using System;
using System.Linq.Expressions;

namespace AlviZo.Code
{
    /// <summary>
    /// Builds LINQ filters piece by piece.
    /// </summary>
    public static class ExtLinq
    {
        public static Expression<Func<T, bool>> True<T>()
        {
            return t => true;
        }

        /// <summary>both filters, on one parameter</summary>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            Expression body = new ParameterRebinder(second.Parameters[0], first.Parameters[0]).Visit(second.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(first.Body, body), first.Parameters);
        }

        private class ParameterRebinder : ExpressionVisitor
        {
            private readonly ParameterExpression from;
            private readonly ParameterExpression to;

            public ParameterRebinder(ParameterExpression from, ParameterExpression to)
            {
                this.from = from;
                this.to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == from ? to : base.VisitParameter(node);
            }
        }
    }
}
