/*
 * Cart record for each branch, keyed in LiteDB by the branch GUID through BsonId, holding that
 * branch's CuponHelper.
 */
using System;
using LiteDB;
using Velnobex.ViewModels;

namespace Velnobex.Models.Carrito
{
    public class SucursalCarrito
    {
        [BsonId]
        public Guid IdSucursal { get; set; }
        public ShoppingCarViewModelV1_1.CuponHelper CuponHelper { get; set; }
    }
}
