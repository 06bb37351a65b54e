/*
 * Lets callers sort any IQueryable by a property named in a string. OrderBy and OrderByDescending
 * only choose the Queryable method name. Ordenar builds x => x.Property as an expression tree and
 * hands the call to the source's own provider, so the sort stays part of the query.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Data
{
    /// <summary>
    /// Ordering of entity lists by the name of a property (ABMDataSet orders by its order field).
    /// </summary>
    public static class QueryableExtensions
    {
        public static IOrderedQueryable<T> OrderBy<T>(this IQueryable<T> pOrigen, string pPropiedad)
        {
            return Ordenar(pOrigen, pPropiedad, "OrderBy");
        }

        public static IOrderedQueryable<T> OrderByDescending<T>(this IQueryable<T> pOrigen, string pPropiedad)
        {
            return Ordenar(pOrigen, pPropiedad, "OrderByDescending");
        }

        private static IOrderedQueryable<T> Ordenar<T>(IQueryable<T> pOrigen, string pPropiedad, string pMetodo)
        {
            ParameterExpression x = Expression.Parameter(typeof(T), "x");
            // Throws ArgumentException when T has no property with this name.
            MemberExpression propiedad = Expression.Property(x, pPropiedad);
            MethodCallExpression llamada = Expression.Call(typeof(Queryable), pMetodo, new[] { typeof(T), propiedad.Type },
                pOrigen.Expression, Expression.Quote(Expression.Lambda(propiedad, x)));
            return (IOrderedQueryable<T>)pOrigen.Provider.CreateQuery<T>(llamada);
        }
    }
}
