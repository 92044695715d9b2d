/*
 * Plain record linking a client to a favourite product at a branch.
 */
using System;

namespace Velnobex.Models
{
    public class ProductoFavorito
    {
		public int ID { get; set; }
		public int id_cliente { get; set; }
		public Guid id_sucursal { get; set; }
		public int id_producto { get; set; }
	}
}
