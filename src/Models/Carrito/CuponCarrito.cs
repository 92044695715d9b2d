/*
 * Links a cart and branch to a coupon, which starts as a new CuponHelper rather than null.
 */
using System;
using Velnobex.ViewModels;

namespace Velnobex.Models.Carrito
{
    public class CuponCarrito
    {
        public Int64? id_carrito { get; set; }
        public Guid id_sucursal { get; set; }
        public ShoppingCarViewModelV1_1.CuponHelper Cupon { get; set; } = new ShoppingCarViewModelV1_1.CuponHelper();
    }
}
