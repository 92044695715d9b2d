/*
 * Extension methods on LiteDB collections. The Delete overloads forward to DeleteMany or
 * DeleteAll, and an Update overload turns carts into CuponCarrito records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LiteDB;
using Velnobex.Models.Carrito;

namespace Velnobex
{
    public static class LiteCollectionExtensions
    {
        public static int Delete<T>(this ILiteCollection<T> collection, Expression<Func<T, bool>> predicate)
        {
            return collection.DeleteMany(predicate);
        }

        public static int Delete<T>(this ILiteCollection<T> collection, Query query)
        {
            // A Query with no Where clauses deletes every document in the collection.
            if (query.Where.Count == 0)
                return collection.DeleteAll();

            // Each clause is parenthesised and joined with AND, so clauses a and b become "(a) AND
            // (b)" and each keeps its own precedence.
            return collection.DeleteMany(BsonExpression.Create(string.Join(" AND ", query.Where.Select(w => $"({w.Source})"))));
        }

        public static int Update(this ILiteCollection<CuponCarrito> collection, IEnumerable<Carrito> carritos)
        {
            // Builds one record per cart from its branch, ID and coupon, and returns the count
            // LiteDB reports updated. Records not already stored are not inserted.
            return collection.Update(carritos.Select(c => new CuponCarrito
            {
                id_sucursal = c.id_sucursal,
                id_carrito = c.ID,
                Cupon = c.Cupon
            }));
        }
    }
}
