// Stand-in for the Realm object database's queries: LINQ to objects over the rows read at each run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Realms
{
    /// <summary>
    /// Realm translates a query into its own engine and throws NotSupportedException for LINQ it
    /// cannot translate, such as Select or GroupBy; this stub hands every query to LINQ to objects,
    /// so such queries run here without error.
    /// </summary>
    internal class RealmQuery<T> : IOrderedQueryable<T>
    {
        private readonly RealmQueryProvider _provider;

        public RealmQuery(RealmQueryProvider provider, Expression expression)
        {
            _provider = provider;
            Expression = expression;
        }

        public static IQueryable<T> Create(IEnumerable<T> rows)
        {
            var root = new EnumerableQuery<T>(rows);
            return new RealmQuery<T>(new RealmQueryProvider(root), ((IQueryable)root).Expression);
        }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public Expression Expression { get; }

        public IQueryProvider Provider
        {
            get { return _provider; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _provider.Inner.CreateQuery<T>(NullSafeStrings.Rewrite(Expression)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal class RealmQueryProvider : IQueryProvider
    {
        public RealmQueryProvider(IQueryProvider inner)
        {
            Inner = inner;
        }

        public IQueryProvider Inner { get; }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new RealmQuery<TElement>(this, expression);
        }

        public IQueryable CreateQuery(Expression expression)
        {
            var sequence = new[] { expression.Type }.Concat(expression.Type.GetInterfaces())
                .First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            var queryType = typeof(RealmQuery<>).MakeGenericType(sequence.GetGenericArguments()[0]);
            return (IQueryable)Activator.CreateInstance(queryType, this, expression);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return Inner.Execute<TResult>(NullSafeStrings.Rewrite(expression));
        }

        public object Execute(Expression expression)
        {
            return Inner.Execute(NullSafeStrings.Rewrite(expression));
        }
    }

    /// <summary>
    /// A stored query compares a null string as not matching; in plain LINQ `s.Equals(x)` or
    /// `s.StartsWith(x)` would throw on a null s, so such calls are made null-safe.
    /// </summary>
    internal class NullSafeStrings : ExpressionVisitor
    {
        private static readonly System.Reflection.MethodInfo StaticEquals =
            typeof(string).GetMethod("Equals", new[] { typeof(string), typeof(string) });

        public static Expression Rewrite(Expression expression)
        {
            return new NullSafeStrings().Visit(expression);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            node = (MethodCallExpression)base.VisitMethodCall(node);
            if (node.Object == null || node.Object.Type != typeof(string) || node.Method.ReturnType != typeof(bool))
                return node;
            if (node.Method.Name == "Equals" && node.Arguments.Count == 1 && node.Arguments[0].Type == typeof(string))
                return Expression.Call(StaticEquals, node.Object, node.Arguments[0]);
            return Expression.AndAlso(Expression.NotEqual(node.Object, Expression.Constant(null, typeof(string))), node);
        }
    }
}
