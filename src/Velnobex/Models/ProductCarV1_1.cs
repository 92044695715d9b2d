/*
 * Groups products for one branch, with the branch name, photo, product counts and the list of
 * products in that branch.
 */
using System;
using System.Collections.Generic;

namespace Velnobex.Models
{
    public class ProductCarV1_1
    {
        public string NombreSucursal { get; set; }
        public string FotoSucursal { get; set; }
        public int NumeroProductos { get; set; }
        public int TotalProductos { get; set; }
        public Guid id_sucursal { get; set; }
        public List<Producto> Producto { get; set; }
    }
}
